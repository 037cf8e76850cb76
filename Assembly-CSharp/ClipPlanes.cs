/*
 * Holds clip and scissor settings, with one plane and one max distance per clip plane in two
 * equal-length arrays.
 */
using UnityEngine;

public struct ClipPlanes
{
    public Plane[] clipPlanes;
    public float[] maxDistance;
    public bool twoSideClipping;
    public int scissorPlaneCount;
    /// <summary>
    /// This throws until SetClipPlaneNum has run, because clipPlanes starts null.
    /// </summary>
    public int clipPlaneCount { get { return clipPlanes.Length; } }
    public void SetClipPlaneNum(int clipPlaneNum, int scissorePlaneNum, bool twoSideClip)
    {
        if (clipPlanes == null || clipPlanes.Length != clipPlaneNum)
        {
            clipPlanes = new Plane[clipPlaneNum];
            maxDistance = new float[clipPlaneNum];
        }
        this.scissorPlaneCount = scissorePlaneNum;
        this.twoSideClipping = twoSideClip;
    }
}
