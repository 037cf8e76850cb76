/*
 * Models a tapered capsule collider for dynamic bone chains: a world-space segment from PointA to
 * PointB whose radius blends from HeadRadius at PointA to TailRadius at PointB. Reset caches the
 * scaled radii and the extra rotation from the serialized settings, then calls RefreshBounds.
 * RefreshBounds rebuilds the segment from the transform, Center, that rotation and Height along
 * the chosen axis. ColliderByPoint pushes a sphere out of the capsule, and the two ColliderByFace
 * overloads test the segment against a triangle. Queries read only cached values, so Reset must
 * run after settings change and RefreshBounds after the transform moves.
 */
using UnityEngine;

public class DyBoneCapsuleCollision : DyBoneCollisionBase
{
    [SerializeField][Header("旋转角度:")]
    private Vector3          _Rotation = Vector3.zero;

    [SerializeField][Range(0.0f, 5.0f)][Header("半径缩放系数1:")]
    private float            _HeadRadiusScale = 1.0f;

    [SerializeField][Range(0.0f, 5.0f)][Header("半径缩放系数2:")]
    private float            _TailRadiusScale = 1.0f;

    [SerializeField][Range(0.0f, 5.0f)][Header("长度:")]
    private float            _Height = 0.2f;

    [SerializeField][Header("轴向:")]
    private CollisionDirection  _Direction = CollisionDirection.Y;

    private float           mHeadRadius;
    private float           mTailRadius;
    private Quaternion      mLocalRotation;
    private Vector3         mPointA;
    private Vector3         mPointB;
    private Vector3         mLineDir;
    private Vector3         mCapsuleLine;
    /// <summary>
    /// Blended radius from the most recent ColliderByFace call; each call overwrites it.
    /// </summary>
    private float           mInflatedRadius;
    /// <summary>
    /// TailRadius minus HeadRadius; HeadRadius plus this times a segment parameter in 0..1 gives
    /// the radius at that point.
    /// </summary>
    private float           mOffsetRadius;

    public float HeadRadius
    {
        get { return mHeadRadius; }
    }

    public float TailRadius
    {
        get { return mTailRadius; }
    }

    public float Height
    {
        get { return _Height; }
        set { _Height = value; }
    }

    /// <summary>
    /// Returns the rotation cached by Reset, so a new EulerAngles value has no effect here until
    /// Reset runs again.
    /// </summary>
    public Quaternion Rotation
    {
        get { return mLocalRotation; }
    }

    public Vector3 EulerAngles
    {
        get => _Rotation;
        set => _Rotation = value;
    }

    public float HeadRadiusScale
    {
        get => _HeadRadiusScale;
        set => _HeadRadiusScale = value;
    }

    public float TailRadiusScale
    {
        get => _TailRadiusScale;
        set => _TailRadiusScale = value;
    }

    public CollisionDirection GetDirection()
    {
        return _Direction;
    }

    public void SetDirection( CollisionDirection value )
    {
        _Direction = value;
    }

    public Vector3 PointA
    {
        get { return mPointA; }
    }

    public Vector3 PointB
    {
        get { return mPointB; }
    }

    public Vector3 LineDir
    {
        get { return mLineDir; }
    }

    private void OnEnable()
    {
        // Type is set in OnEnable, OnValidate and Awake, so it reads CAPSULE whichever of these
        // callbacks runs first.
        Type = CollisionType.CAPSULE;
    }

    private void OnValidate()
    {
        Type = CollisionType.CAPSULE;
    }

    private void Awake()
    {
        Type        = CollisionType.CAPSULE;
        RefTransform=transform;
        Reset();
    }

    public override void Reset()
    {
        RefTransform = transform;
        // Only lossyScale.x scales the radius, and Abs keeps a mirrored transform from making it
        // negative. For example, Radius 0.05 with lossyScale.x of -2 gives 0.1, and scale factors
        // 1 and 0.5 then give HeadRadius 0.1 and TailRadius 0.05.
        float scaleRadius = Mathf.Abs(RefTransform.lossyScale.x) * base.Radius;
        mHeadRadius = scaleRadius * _HeadRadiusScale;
        mTailRadius = scaleRadius * _TailRadiusScale;
        mLocalRotation = Quaternion.Euler(_Rotation);
        mOffsetRadius   = mTailRadius - mHeadRadius;
        RefreshBounds();
    }

    public override void RefreshBounds()
    {
        // If _Direction matches none of these cases, the points from the previous refresh are
        // kept.
        switch ( _Direction )
        {
            case CollisionDirection.Y:
                RefreshBoundsByDy();
                break;
            case CollisionDirection.X:
                RefreshBoundsByDx();
                break;
            case CollisionDirection.Z:
                RefreshBoundsByDz();
                break;
        }  
    }

    private void RefreshBoundsByDy()
    {
        // Center passes through TransformPoint, so it follows the transform's scale, but Height
        // below is used only after rotation and is never scaled. For example, center (0,1,0), no
        // rotation and Height 0.2 give PointA (0,1.1,0) and PointB (0,0.9,0).
        Vector3 center  = base.transform.TransformPoint( Center ); 
        Quaternion rotation  = base.transform.rotation * Rotation; 
        mLineDir        = rotation * Vector3.up * Height; 
        Vector3 halfLine  = mLineDir * 0.5f; 
        mPointA         = center + halfLine;
        mPointB         = center - halfLine;
        // mCapsuleLine always runs from PointA to PointB; on this axis that is opposite to
        // mLineDir.
        mCapsuleLine    = mPointB - mPointA;
    }

    private void RefreshBoundsByDx()
    {
        Vector3 center  = base.transform.TransformPoint( Center ); 
        Quaternion rotation  = base.transform.rotation * Rotation; 
        mLineDir        = rotation * Vector3.right * Height;
        Vector3 halfLine  = mLineDir * 0.5f; 
        // Unlike the Y and Z axes, PointA sits on the negative side here, so the head radius is at
        // the -X end and mCapsuleLine equals mLineDir.
        mPointA         = center - halfLine;
        mPointB         = center + halfLine;
        mCapsuleLine    = mPointB - mPointA;
    }

    private void RefreshBoundsByDz()
    {
        Vector3 center  = base.transform.TransformPoint( Center ); 
        Quaternion rotation  = base.transform.rotation * Rotation; 
        mLineDir        = rotation * Vector3.forward * Height;
        Vector3 halfLine  = mLineDir * 0.5f; 
        mPointA         = center + halfLine;
        mPointB         = center - halfLine;
        mCapsuleLine    = mPointB - mPointA;
    }

    /// <summary>
    /// Projects p onto the segment and, if it lies within the larger of the two radii plus the
    /// sphere radius, moves p to exactly that distance from the nearest point on the segment. It
    /// returns whether p was inside.
    /// </summary>
    public override bool ColliderByPoint( ref Vector3 p, float radius )
    {
        float totalR  = Mathf.Max(HeadRadius, TailRadius) + radius;
        float sqrR          = totalR * totalR;

        Vector3 lineDir   = mCapsuleLine;
        Vector3 localP  = p - mPointA;
        // d is the projection of p onto the segment scaled by its squared length: d ≤ 0 means p
        // lies before PointA, and d ≥ |line|² means it lies past PointB. A zero-length segment
        // gives d = 0 and is handled as the PointA case.
        float d         = Vector3.Dot( localP, lineDir );
        bool hit        = false;
        if ( d <= 0.0f )
        {// 小球靠近端点PointA
            float lenSq = localP.sqrMagnitude;
            hit = lenSq < sqrR;
            // A point exactly on the end point still reports a hit but is not moved, since it has
            // no direction to push along.
            if ( lenSq > 0.0f && hit )
            {
                float len = Mathf.Sqrt( lenSq );
                p = mPointA + localP * ( totalR / len );
            }
        }
        else
        {
            float lenSq = lineDir.sqrMagnitude;
            if ( d >= lenSq )
            {// 小球靠近端点PointB
                localP = p - mPointB;
                lenSq = localP.sqrMagnitude;
                hit = lenSq < sqrR;
                if ( lenSq > 0.0f && hit )
                {
                    float len = Mathf.Sqrt( lenSq );
                    p = mPointB + localP * ( totalR / len );
                }
            }
            else
            {
                if ( lenSq > 0.0f )
                {
                    // Worked case: A=(0,1.1,0), B=(0,0.9,0), totalR 0.15, p=(0.1,1,0). Then d=0.02
                    // and lenSq=0.04, so t=0.5 and the perpendicular is (0.1,0,0). Its length 0.1
                    // is a hit, and p becomes (0.15,1,0).
                    d /= lenSq;
                    localP -= lineDir * d;
                    lenSq = localP.sqrMagnitude;
                    hit = lenSq < sqrR;
                    if ( lenSq > 0.0f && hit )
                    {
                        float len = Mathf.Sqrt( lenSq );
                        p = p + localP * ( ( totalR - len ) / len );
                    }
                }
            }
        }
        return hit;
    }

    public override bool ColliderByFace( Vector3 v1, Vector3 v2, Vector3 v3, ref Vector3 pushOutDist )
    {
        Vector3 rV12    = v2 - v1;
        Vector3 rV13    = v3 - v1;
        Vector3 n       = Vector3.zero;
        Vector3 nearestT1 = Vector3.zero;
        Vector3 nearestT2 = Vector3.zero;
        float uLine    = 0.0f;
        float uT       = 0.0f;
        float vT       = 0.0f;
        // As used here, dist is a squared distance between segment and triangle, uLine is the
        // position along mCapsuleLine, uT and vT weight the two triangle edges, and n is the
        // direction for pushing out.
        float dist = MathUtils.GetSegment2TriangleSquared(mPointA, mCapsuleLine,
                         v1, rV12, rV13, ref n, ref uLine, ref uT, ref vT);
        // The threshold is on the squared distance, about 0.0316 in length. Within it, the push is
        // a fixed larger radius along the normalized n.
        if ( dist < 0.001f )
        {
            pushOutDist = n.normalized *Mathf.Max(HeadRadius, TailRadius);
            return true;
        }

        nearestT1       = mPointA + mCapsuleLine * uLine;
        nearestT2       = v1 + (rV12 * uT + rV13 * vT);
        float yBlend    = uLine;
        // For example, HeadRadius 0.1, TailRadius 0.05 and uLine 0.5 give 0.075, which the 5%
        // inflation raises to 0.07875.
        mInflatedRadius = HeadRadius + mOffsetRadius * yBlend;
        mInflatedRadius *= 1.05f;
        if ( dist > mInflatedRadius * mInflatedRadius )
        {
            return false;
        }

        Vector3 capToTri = nearestT2 - nearestT1;
        float len = capToTri.magnitude;
        float d   = mInflatedRadius - len;
        // The push is n scaled by the missing gap over the current gap, (radius - len) / len.
        pushOutDist = n * d / len;
        return true;
    }

    /// <summary>
    /// Same test as the other overload, but it reports the nearest triangle and segment points, the
    /// penetration depth and n instead of a push vector.
    /// </summary>
    public override bool ColliderByFace( Vector3 v1, Vector3 v2, Vector3 v3, ref Vector3 hitPoint, ref Vector3 linePoint, ref float minDist, ref Vector3 triNormal )
    {
        Vector3 rV12    = v2 - v1;
        Vector3 rV13    = v3 - v1;
        Vector3 n       = Vector3.zero;
        Vector3 nearestT1 = Vector3.zero;
        Vector3 nearestT2 = Vector3.zero;
        float uLine    = 0.0f;
        float uT       = 0.0f;
        float vT       = 0.0f;
        float dist = MathUtils.GetSegment2TriangleSquared(mPointA, mCapsuleLine,
                            v1, rV12, rV13, ref n, ref uLine, ref uT, ref vT);

        nearestT1       = mPointA + mCapsuleLine * uLine;
        nearestT2       = v1 + (rV12 * uT + rV13 * vT);
        if ( dist < 0.001f )
        {
            hitPoint = nearestT2;
            linePoint = nearestT1;
            float scaleRadius = Mathf.Max(HeadRadius, TailRadius);
            minDist = scaleRadius;
            triNormal = n;
            return true;
        }
        float yBlend    = uLine;
        mInflatedRadius = HeadRadius + mOffsetRadius * yBlend;
        mInflatedRadius *= 1.05f;
        if ( dist > mInflatedRadius * mInflatedRadius )
        {
            return false;
        }

        hitPoint   = nearestT2;
        linePoint   = nearestT1;
        // Penetration depth is the inflated radius minus the actual distance, the square root of
        // the squared dist.
        minDist     = mInflatedRadius - Mathf.Sqrt(dist);
        triNormal   = n;
        return true;
    }
}
