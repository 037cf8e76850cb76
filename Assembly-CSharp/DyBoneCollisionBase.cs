/*
 * Base type for dynamic bone colliders. It holds the shared radius, center, type and bounds
 * fields, and its virtual query methods do nothing or return false until a subclass such as the
 * capsule overrides them.
 */
using UnityEngine;

public class DyBoneCollisionBase : MonoBehaviour
{
    /// <summary>
    /// Subclasses set this to their own transform in Reset or Awake before computing world-space
    /// geometry.
    /// </summary>
    public Transform RefTransform { get; set; }
    public CollisionType Type { get; set; }

    [SerializeField][Range(0.0f, 5.0f)][Header("半径:")]
    private float _Radius = 0.05f;
    public float Radius
    {
        get => _Radius;
        set => _Radius = value;
    }

    [SerializeField][Header("中心点:")]
    private Vector3 _Center = Vector3.zero;
    public Vector3 Center
    {
        get => _Center;
        set => _Center = value;
    }

    /// <summary>
    /// Exposed through Min and Max; no shown code writes them.
    /// </summary>
    protected Vector3 mMin = new Vector3();
    public Vector3  Min
    {
        get { return mMin; }
    }

    protected Vector3 mMax = new Vector3();
    public Vector3 Max
    {
        get { return mMax; }
    }

    public virtual void Reset()
    {
    }

    public virtual void RefreshBounds()
    {
    }

    /// <summary>
    /// Overrides move p out of the collider and return true on contact; this default reports no
    /// contact.
    /// </summary>
    public virtual bool ColliderByPoint( ref Vector3 p, float radius )
    {
        return false;
    }

    public virtual bool ColliderByFace( Vector3 v1, Vector3 v2, Vector3 v3, ref Vector3 pushOutDist )
    {
        return false;
    }

    public virtual bool ColliderByFace( Vector3 v1, Vector3 v2, Vector3 v3, ref Vector3 hitPoint, ref Vector3 linePoint, ref float minDist, ref Vector3 triNormal )
    {
        return false;
    }
}
