// Stand-in for the dynamic bone plug-in that DynamicBoneController drives, written from the
// controller's calls: a verlet spring chain built from m_Root's hierarchy when it starts or the
// controller sets its reference, pushed out of its colliders and the controller's faces, and
// written back to the bone transforms.
using System.Collections.Generic;
using UnityEngine;

public class Particle
{
    public Transform m_Transform;
    public int m_index;
    public int m_ParentIndex = -1;
    public int m_ChildIndex = -1;
    public List<int> m_CollisionFaceIdxs = new List<int>();
    public float m_Damping;
    public float m_Elasticity;
    public float m_Stiffness;
    public float m_Inert;
    public float m_Radius;
    public float m_BoneLength;
    public Vector3 m_Position;
    public Vector3 m_PrevPosition;
    public Vector3 m_EndOffset;
    public Vector3 m_InitLocalPosition;
    public Quaternion m_InitLocalRotation;
}

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public DynamicBoneTemplateAsset m_Template;
    public List<DyBoneCollisionBase> m_Colliders = new List<DyBoneCollisionBase>();
    public FreezeAxis m_FreezeAxis = FreezeAxis.None;
    public List<Particle> m_Particles = new List<Particle>();

    private DynamicBoneController mController;
    private int mLoopCount = 1;
    private int mColliderCount = 1;
    private float mBoneTotalLength;
    private Vector3 mObjectPrevPosition;

    void Start()
    {
        if (m_Particles.Count == 0)
        {
            SetupParticles();
        }
    }

    public void SetControllerRef(DynamicBoneController controller)
    {
        mController = controller;
        SetupParticles();
    }

    public void SetLoopCount(int count)
    {
        mLoopCount = Mathf.Max(1, count);
    }

    public void SetColliderCount(int count)
    {
        mColliderCount = Mathf.Max(1, count);
    }

    public void SetupParticles()
    {
        m_Particles.Clear();
        if (m_Root == null)
        {
            return;
        }
        if (m_Template == null)
        {
            m_Template = ScriptableObject.CreateInstance<DynamicBoneTemplateAsset>();
        }
        mBoneTotalLength = 0;
        AppendParticles(m_Root, -1, 0);
        for (int i = 0; i < m_Particles.Count; i++)
        {
            Particle p = m_Particles[i];
            float t = mBoneTotalLength > 0 ? p.m_BoneLength / mBoneTotalLength : 0;
            p.m_Damping = Mathf.Clamp01(m_Template._Damping * m_Template._DampingCurve.Evaluate(t));
            p.m_Elasticity = Mathf.Clamp01(m_Template._Elasticity * m_Template._ElasticityCurve.Evaluate(t));
            p.m_Stiffness = Mathf.Clamp01(m_Template._Stiffness * m_Template._StiffnessCurve.Evaluate(t));
            p.m_Inert = Mathf.Clamp01(m_Template._Inert * m_Template._InertCurve.Evaluate(t));
            p.m_Radius = Mathf.Max(m_Template._Radius * m_Template._RadiusCurve.Evaluate(t), 0);
        }
        mObjectPrevPosition = transform.position;
    }

    private void AppendParticles(Transform b, int parentIndex, float boneLength)
    {
        Particle p = new Particle();
        p.m_Transform = b;
        p.m_index = m_Particles.Count;
        p.m_ParentIndex = parentIndex;
        if (b != null)
        {
            p.m_Position = p.m_PrevPosition = b.position;
            p.m_InitLocalPosition = b.localPosition;
            p.m_InitLocalRotation = b.localRotation;
        }
        else
        {
            Transform pb = m_Particles[parentIndex].m_Transform;
            if (m_Template._EndLength > 0)
            {
                Transform ppb = pb.parent;
                p.m_EndOffset = ppb != null
                    ? pb.InverseTransformPoint(pb.position * 2 - ppb.position) * m_Template._EndLength
                    : new Vector3(m_Template._EndLength, 0, 0);
            }
            else
            {
                p.m_EndOffset = pb.InverseTransformPoint(transform.TransformDirection(m_Template._EndOffset) + pb.position);
            }
            p.m_Position = p.m_PrevPosition = pb.TransformPoint(p.m_EndOffset);
        }
        if (parentIndex >= 0)
        {
            Particle parent = m_Particles[parentIndex];
            boneLength += (parent.m_Position - p.m_Position).magnitude;
            if (parent.m_ChildIndex == -1)
            {
                parent.m_ChildIndex = p.m_index;
            }
        }
        p.m_BoneLength = boneLength;
        mBoneTotalLength = Mathf.Max(mBoneTotalLength, boneLength);
        m_Particles.Add(p);

        if (b == null)
        {
            return;
        }
        for (int i = 0; i < b.childCount; i++)
        {
            AppendParticles(b.GetChild(i), p.m_index, boneLength);
        }
        if (b.childCount == 0 && (m_Template._EndLength > 0 || m_Template._EndOffset != Vector3.zero))
        {
            AppendParticles(null, p.m_index, boneLength);
        }
    }

    public void PreUpdate()
    {
        for (int i = 0; i < m_Particles.Count; i++)
        {
            Particle p = m_Particles[i];
            if (p.m_Transform != null && p.m_ParentIndex >= 0)
            {
                p.m_Transform.localPosition = p.m_InitLocalPosition;
                p.m_Transform.localRotation = p.m_InitLocalRotation;
            }
        }
    }

    public void UpdateData()
    {
        if (m_Particles.Count == 0)
        {
            return;
        }
        if (mController != null && mController.GetDyBones().Count > 0 && mController.GetDyBones()[0] == this)
        {
            mController.ClearFaceColliderData();
        }
        for (int i = 0; i < m_Colliders.Count; i++)
        {
            if (m_Colliders[i] != null)
            {
                m_Colliders[i].RefreshBounds();
            }
        }

        float dt = Time.deltaTime / mLoopCount;
        Vector3 objectMove = transform.position - mObjectPrevPosition;
        mObjectPrevPosition = transform.position;
        for (int loop = 0; loop < mLoopCount; loop++)
        {
            MoveParticles(dt, loop == 0 ? objectMove : Vector3.zero);
            ConstrainParticles();
        }
        ApplyParticlesToTransforms();
    }

    private void MoveParticles(float dt, Vector3 objectMove)
    {
        Vector3 force = (m_Template._Gravity + m_Template._Force) * (dt * dt);
        for (int i = 0; i < m_Particles.Count; i++)
        {
            Particle p = m_Particles[i];
            if (p.m_ParentIndex >= 0)
            {
                Vector3 v = p.m_Position - p.m_PrevPosition;
                Vector3 rmove = objectMove * p.m_Inert;
                p.m_PrevPosition = p.m_Position + rmove;
                p.m_Position += v * (1 - p.m_Damping) + force + rmove;
            }
            else
            {
                p.m_PrevPosition = p.m_Position;
                p.m_Position = p.m_Transform.position;
            }
        }
    }

    private void ConstrainParticles()
    {
        for (int i = 1; i < m_Particles.Count; i++)
        {
            Particle p = m_Particles[i];
            Particle p0 = m_Particles[p.m_ParentIndex];
            Vector3 localPos = p.m_Transform != null ? p.m_Transform.localPosition : p.m_EndOffset;
            Matrix4x4 m0 = p0.m_Transform.localToWorldMatrix;
            m0.SetColumn(3, new Vector4(p0.m_Position.x, p0.m_Position.y, p0.m_Position.z, 1));
            Vector3 restPos = m0.MultiplyPoint3x4(localPos);
            float restLen = (p0.m_Transform.position - p0.m_Transform.TransformPoint(localPos)).magnitude;

            p.m_Position += (restPos - p.m_Position) * p.m_Elasticity;
            if (p.m_Stiffness > 0)
            {
                Vector3 d = restPos - p.m_Position;
                float len = d.magnitude;
                float maxlen = restLen * (1 - p.m_Stiffness) * 2;
                if (len > maxlen)
                {
                    p.m_Position += d * ((len - maxlen) / len);
                }
            }

            for (int c = 0; c < mColliderCount; c++)
            {
                PushOutOfColliders(p);
            }

            if (m_FreezeAxis != FreezeAxis.None)
            {
                Vector3 axis = m_FreezeAxis == FreezeAxis.X ? p0.m_Transform.right
                    : m_FreezeAxis == FreezeAxis.Y ? p0.m_Transform.up : p0.m_Transform.forward;
                p.m_Position -= axis * Vector3.Dot(p.m_Position - p0.m_Position, axis);
            }

            Vector3 dd = p0.m_Position - p.m_Position;
            float leng = dd.magnitude;
            if (leng > 0)
            {
                p.m_Position += dd * ((leng - restLen) / leng);
            }
        }
    }

    private void PushOutOfColliders(Particle p)
    {
        for (int j = 0; j < m_Colliders.Count; j++)
        {
            DyBoneCollisionBase collider = m_Colliders[j];
            if (collider == null || !collider.enabled)
            {
                continue;
            }
            collider.ColliderByPoint(ref p.m_Position, p.m_Radius);
            if (mController == null)
            {
                continue;
            }
            for (int k = 0; k < p.m_CollisionFaceIdxs.Count; k++)
            {
                Vector3 normal = Vector3.zero;
                float dist = 0;
                if (mController.CheckFaceCollider(collider, p.m_CollisionFaceIdxs[k], ref normal, ref dist))
                {
                    normal = normal.normalized;
                    if (Vector3.Dot(normal, p.m_Position - collider.transform.TransformPoint(collider.Center)) < 0)
                    {
                        normal = -normal;
                    }
                    p.m_Position += normal * dist;
                }
            }
        }
    }

    private void ApplyParticlesToTransforms()
    {
        for (int i = 1; i < m_Particles.Count; i++)
        {
            Particle p = m_Particles[i];
            Particle p0 = m_Particles[p.m_ParentIndex];
            if (p0.m_ParentIndex >= 0 && p0.m_Transform.childCount <= 1)
            {
                Vector3 localPos = p.m_Transform != null ? p.m_Transform.localPosition : p.m_EndOffset;
                Vector3 v0 = p0.m_Transform.TransformDirection(Vector3.Scale(localPos, p0.m_Transform.lossyScale));
                Quaternion rot = Quaternion.FromToRotation(v0, p.m_Position - p0.m_Position);
                p0.m_Transform.rotation = rot * p0.m_Transform.rotation;
            }
            if (p.m_Transform != null)
            {
                p.m_Transform.position = p.m_Position;
            }
        }
    }
}
