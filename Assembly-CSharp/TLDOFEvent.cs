/*
 * Drives depth of field on the HDRHelper of a Camera under rootObject. Play enables it with the
 * clip's focal length and aperture and a starting focus distance of 10. Each frame sets the focus
 * distance from the curve, and pause or destroy disables it.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TLDOFEvent : PlayableBehaviour
{
    HDRHelper hdr;
    public GameObject rootObject = null;
    float allTime = 0.0f;
    float passTime = 0.0f;

    public AnimationCurve curve;

    public float focalLength = 50.0f;
    public float aperture = 5.6f;

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
        Camera cmr = rootObject.GetComponentInChildren<Camera>();
        if (cmr)
            hdr = cmr.GetComponent<HDRHelper>();
        allTime = (float)playable.GetDuration();
        passTime = 0.0f;
        if (hdr)
        {
            hdr.OpenDOF = true;
            hdr.focalLength = focalLength;
            hdr.aperture = aperture;
            hdr.focusDistance = 10.0f;
        }
    }
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        base.PrepareFrame(playable, info);
        passTime += info.deltaTime;
        if (hdr && passTime < allTime && curve != null)
        {
            // The curve's value is used directly as the focus distance, while its time axis runs
            // from 0 towards 1 over the clip's length.
            hdr.focusDistance = curve.Evaluate(passTime / allTime);
        }
    }
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        base.OnBehaviourPause(playable, info);
        if (hdr)
        {
            hdr.OpenDOF = false;
        }
    }
    public override void OnPlayableDestroy(Playable playable)
    {
        base.OnPlayableDestroy(playable);
        if (hdr)
            hdr.OpenDOF = false;
    }
}
