/*
 * Keeps a sphere's world centre, x-scaled radius and enclosing box current, and tests it against
 * simulated points and mesh triangles. Reset must run before RefreshBounds, which must run before
 * the collision tests, because each reads state the earlier one sets.
 */
using System;
using UnityEngine;

public class DyBoneSphereCollision : DyBoneCollisionBase
{
    /// <summary>
    /// 世界坐标中心坐标
    /// </summary>
    private Vector3 mPosition;

    /// <summary>
    /// 碰撞半径
    /// </summary>
    private float mRadius;

    #region 编辑器添加组件响应

    private void Awake()
    {
        Type = CollisionType.SPHERE;
        Reset();
    }

    private void OnEnable()
    {
        Type = CollisionType.SPHERE;
    }

    private void OnValidate()
    {
        Type = CollisionType.SPHERE;
    }

    #endregion

    public Vector3 Position { get { return mPosition; } }

    public float CollisionRadius { get { return mRadius; } }

    public override void Reset()
    {
        RefTransform = transform;
        // The radius is scaled by the x axis alone and only recomputed here, so a later scale
        // change needs another Reset.
        mRadius = Radius * Mathf.Abs(transform.lossyScale.x);
    }

    public override void RefreshBounds()
    {
        // The box is a cube of half-size mRadius around the centre, e.g. centre (0,2,0) with
        // radius 1 gives min (-1,1,-1), max (1,3,1).
        mPosition = transform.TransformPoint(Center);
        var x = mPosition.x;
        var y = mPosition.y;
        var z = mPosition.z;
        mMin.x = x - mRadius;
        mMin.y = y - mRadius;
        mMin.z = z - mRadius;
        mMax.x = x + mRadius;
        mMax.y = y + mRadius;
        mMax.z = z + mRadius;
    }

    /// <summary>
    /// 判断球是否碰撞点
    /// 每个点均为球体
    /// 和点进行碰撞
    /// </summary>
    /// <param name="p">判断点，若碰撞则修正位置</param>
    /// <param name="radius">判断点球体半径</param>
    /// <returns>是否碰撞</returns>
    public override bool ColliderByPoint(ref Vector3 p, float radius)
    {
        float r1 = mRadius + radius;
        float rr1 = r1 * r1;
        var dif = p - mPosition;
        float d = dif.sqrMagnitude;
        // The d > 0 test avoids dividing by zero when p sits exactly on the centre; such a point
        // is left unmoved.
        if (d > 0 && d < rr1)
        {
            var dd = Mathf.Sqrt(d);
            // Moves p out along the centre-to-point line to the combined radius, e.g. radii 1 and
            // 0.5 at distance 1 puts p at 1.5.
            p = mPosition + dif * (r1 / dd);
        }
        return d < rr1;
    }

    public override bool ColliderByFace(Vector3 v1, Vector3 v2, Vector3 v3, ref Vector3 hitPoint, ref Vector3 linePoint, ref float minDist, ref Vector3 triNormal)
    {
        Vector3 lps = mPosition;
        Vector3 v21 = v2 - v1;
        Vector3 v31 = v3 - v1;
        Vector3 cp = MathUtils.ClosestPoint(v1, v2, v3, mPosition);
        float distsq = (cp - lps).sqrMagnitude;
        // A centre within about 0.03 of the triangle reports the full radius as depth.
        if (distsq < 0.001f)
        {
            hitPoint = cp;
            linePoint = lps;
            minDist = mRadius;
            // The normal is an unnormalised cross product, so its length scales with the
            // triangle's area.
            triNormal = Vector3.Cross(v21, v31);
            return true;
        }
        else if (distsq > mRadius * mRadius)
        {
            return false;
        }
        else
        {
            hitPoint = cp;
            linePoint = lps;
            // Depth is radius minus distance, e.g. radius 1 at distance 0.6 gives 0.4.
            minDist = mRadius - Mathf.Sqrt(distsq);
            triNormal = Vector3.Cross(v21, v31);
            return true;
        }
    }
}
