/*
 * Runs a group of DynamicBone components from one place. It finds or adds a DynamicBone on each
 * root transform, passes quality settings to them, and, while enabled, calls their PreUpdate in
 * Update and their UpdateData in LateUpdate. When triangle collision is on, it joins neighbouring
 * bone chains into triangles built from their particles. Callers can test a triangle by index
 * through CheckFaceCollider. Each triangle keeps its result until ClearFaceColliderData resets it,
 * and faces refer to bones by their position in the bone list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicBoneController : MonoBehaviour
{
    /// <summary>
    /// CreateDyBone gives each non-null entry one DynamicBone and skips null entries, so positions
    /// here can differ from positions in mDybones.
    /// </summary>
    public List<Transform> mRootPointTransforms = new List<Transform>();
    public bool mUseTriangleCollider = false;
    /// <summary>
    /// When true, CreateCollisionFaces also joins the last chain to the first and closes the ring.
    /// </summary>
    public bool mLoopGroup = false;
    public bool mDebug = true;

    /// <summary>
    /// CollisionFace bone indices are positions in this list, so reordering or removing entries
    /// after faces are built makes faces read the wrong bones.
    /// </summary>
    private List<DynamicBone> mDybones = new List<DynamicBone>();
    /// <summary>
    /// A face's mIdx equals its position here, and particles store these positions in
    /// m_CollisionFaceIdxs.
    /// </summary>
    private List<CollisionFace> mCollisionFace = new List<CollisionFace>();
    private bool mEnable = true;
    /// <summary>
    /// The Middle default is only stored; bones get no counts until SetQuality is called.
    /// </summary>
    private DyBoneQuality mQuality = DyBoneQuality.Middle;

    public void SetEnable(bool value)
    {
        mEnable = value;
    }

    public void SetQuality(DyBoneQuality value)
    {
        mQuality = value;
        // Low gives 1 loop and 1 collider pass, Middle gives 3 and 1, High gives 3 and 3, and any
        // other value falls back to 1 and 1. Only bones already in mDybones receive these counts.
        switch (mQuality)
        {
            case DyBoneQuality.Low:
                SetBonesQuality(1, 1);
                break;
            case DyBoneQuality.Middle:
                SetBonesQuality(3, 1);
                break;
            case DyBoneQuality.High:
                SetBonesQuality(3, 3);
                break;
            default:
                SetBonesQuality(1, 1);
                break;
        }
    }

    /// <summary>
    /// 设置物理计算次数
    /// </summary>
    private void SetBonesQuality(int loopCount, int colliderCount)
    {
        for (int i = 0; i < mDybones.Count; i++)
        {
            mDybones[i].SetLoopCount(loopCount);
            mDybones[i].SetColliderCount(colliderCount);
        }
    }

    void Awake()
    {
            CreateDyBone();
    }

    void Start()
    {
        if (mUseTriangleCollider)
        {
            CreateCollisionFaces();
        }
    }

    /// <summary>
    /// 创建DyBone脚本
    /// </summary>
    public void CreateDyBone()
    {
        // Clearing first makes a repeated call rebuild the list instead of appending duplicates,
        // and a DynamicBone already on a root is reused.
        mDybones.Clear();
        int count = mRootPointTransforms.Count;
        for (int i = 0; i < count; i++)
        {
            Transform rootPointTransform = mRootPointTransforms[i];
            if (rootPointTransform != null)
            {
                DynamicBone dynamicBone = rootPointTransform.GetComponent<DynamicBone>();
                if (dynamicBone == null)
                {
                    dynamicBone = rootPointTransform.gameObject.AddComponent<DynamicBone>();
                }
                dynamicBone.m_Root = rootPointTransform;
                dynamicBone.SetControllerRef(this);
                mDybones.Add(dynamicBone);
            }
        }
    }

    public void AddDyBone(DynamicBone dyBone)
    {
        // The root is appended as well, so the two lists stay the same length, but faces that
        // already exist are not rebuilt.
        mDybones.Add(dyBone);
        mRootPointTransforms.Add(dyBone.m_Root);
    }

    public void ClearBoneScript()
    {
        int boneCount = mDybones.Count;
        for (int i = 0; i < boneCount; i++)
        {
            DynamicBone ndBone = mDybones[i];
            if (ndBone != null)
            {
                // The components are destroyed before both lists are cleared.
                UnityEngine.Object.Destroy(ndBone);
            }
        }
        mDybones.Clear();
        mRootPointTransforms.Clear();
    }

    /// <summary>
    /// 创建碰撞平面
    /// </summary>
    public void CreateCollisionFaces()
    {

        // The flag is checked again so that a direct public call does nothing while triangle
        // colliders are off.
        if (!mUseTriangleCollider)
        {
            return;
        }

        int boneCount = mDybones.Count;

        // With 3 bones, loop mode pairs (0,1), (1,2) and (2,0), while the other mode pairs only
        // (0,1) and (1,2). With one bone, loop mode pairs it with itself and the other mode makes
        // no pairs.
        if (mLoopGroup)
        {
            for (int i = 0; i < boneCount; i++)
            {
                // i is always below boneCount, so only idx2 actually wraps.
                int idx1 = i % boneCount;
                int idx2 = (i + 1) % boneCount;
                DynamicBone bone1 = mDybones[idx1];
                DynamicBone bone2 = mDybones[idx2];

                // Each pair starts from particle 0 of each chain.
                CreationCollisionFaces(idx1, bone1.m_Particles[0], idx2, bone2.m_Particles[0], ref mCollisionFace);
            }
        }
        else
        {
            for (int i = 0; i < (boneCount - 1); i++)
            {
                int idx1 = i;
                int idx2 = i + 1;
                DynamicBone bone1 = mDybones[idx1];
                DynamicBone bone2 = mDybones[idx2];

                CreationCollisionFaces(idx1, bone1.m_Particles[0], idx2, bone2.m_Particles[0], ref mCollisionFace);
            }
        }
    }

    /// <summary>
    /// 递归创建CollisionFaces
    /// </summary>
    /// <param name="idx1">bone1索引</param>
    /// <param name="pA">支持链1</param>
    /// <param name="idx2">bone2索引</param>
    /// <param name="pB">支持链2</param>
    private void CreationCollisionFaces(int idx1, Particle pA, int idx2, Particle pB, ref List<CollisionFace> CollisionFaceList)
    {
        // Recursion also stops when both particles have no child, because none of the branches
        // below matches.
        if (pA == null || pB == null)
        {
            return;
        }

        // A child index of -1 marks the end of a chain, and each recursive call moves both chains
        // one particle down.
        int childIdx1 = pA.m_ChildIndex;
        int childIdx2 = pB.m_ChildIndex;

        // Chain A has ended and chain B goes on, so one triangle is made from A, B and B's child.
        if (childIdx1 == -1 && childIdx2 > -1)
        {
            CollisionFace C = new CollisionFace();
            C.mIndexA = pA.m_index;
            C.mIndexB = pB.m_index;
            C.mIndexC = childIdx2;

            C.mBoneIdxA = idx1;
            C.mBoneIdxB = idx2;
            C.mBoneIdxC = idx2;

            int collisionFaceIdx = CollisionFaceList.Count;
            C.mIdx = collisionFaceIdx;

            // A particle whose parent index is -1 records no face indices.
            if (pA.m_ParentIndex > -1)
            {
                pA.m_CollisionFaceIdxs.Add(collisionFaceIdx);
            }

            if (pB.m_ParentIndex > -1)
            {
                pB.m_CollisionFaceIdxs.Add(collisionFaceIdx);
            }

            if (mDybones[idx2].m_Particles[childIdx2].m_ParentIndex > -1)
            {
                mDybones[idx2].m_Particles[childIdx2].m_CollisionFaceIdxs.Add(collisionFaceIdx);
            }

            CollisionFaceList.Add(C);
        }
        else if (childIdx1 > -1 && childIdx2 == -1)
        {
            CollisionFace C = new CollisionFace();
            C.mIndexA = childIdx1;
            C.mIndexB = pA.m_index;
            C.mIndexC = pB.m_index;

            C.mBoneIdxA = idx1;
            C.mBoneIdxB = idx1;
            C.mBoneIdxC = idx2;

            int collisionFaceIdx = CollisionFaceList.Count;
            C.mIdx = collisionFaceIdx;

            if (pA.m_ParentIndex > -1)
            {
                pA.m_CollisionFaceIdxs.Add(collisionFaceIdx);
            }

            if (pB.m_ParentIndex > -1)
            {
                pB.m_CollisionFaceIdxs.Add(collisionFaceIdx);
            }

            if (mDybones[idx1].m_Particles[childIdx1].m_ParentIndex > -1)
            {
                mDybones[idx1].m_Particles[childIdx1].m_CollisionFaceIdxs.Add(collisionFaceIdx);
            }

            CollisionFaceList.Add(C);
        }
        else if (childIdx1 > -1 && childIdx2 > -1)
        {
            CollisionFace c1 = new CollisionFace();
            c1.mIndexA = childIdx1;
            c1.mIndexB = pA.m_index;
            c1.mIndexC = pB.m_index;

            c1.mBoneIdxA = idx1;
            c1.mBoneIdxB = idx1;
            c1.mBoneIdxC = idx2;


            // The index is read before Add, so it equals the face's position once added.
            int cIdx = CollisionFaceList.Count;
            c1.mIdx = cIdx;

            if (pA.m_ParentIndex > -1)
            {
                pA.m_CollisionFaceIdxs.Add(cIdx);
            }

            if (pB.m_ParentIndex > -1)
            {
                pB.m_CollisionFaceIdxs.Add(cIdx);
            }

            if (mDybones[idx1].m_Particles[childIdx1].m_ParentIndex > -1)
            {
                mDybones[idx1].m_Particles[childIdx1].m_CollisionFaceIdxs.Add(cIdx);
            }

            CollisionFaceList.Add(c1);

            CollisionFace c2 = new CollisionFace();
            c2.mIndexA = childIdx1;
            c2.mIndexB = pB.m_index;
            c2.mIndexC = childIdx2;

            c2.mBoneIdxA = idx1;
            c2.mBoneIdxB = idx2;
            c2.mBoneIdxC = idx2;

            cIdx = CollisionFaceList.Count;
            c2.mIdx = cIdx;

            // pA is not a vertex of this second triangle, so it is not given the index.
            if (mDybones[idx2].m_Particles[childIdx2].m_ParentIndex > -1)
            {
                mDybones[idx2].m_Particles[childIdx2].m_CollisionFaceIdxs.Add(cIdx);
            }

            if (pB.m_ParentIndex > -1)
            {
                pB.m_CollisionFaceIdxs.Add(cIdx);
            }

            if (mDybones[idx1].m_Particles[childIdx1].m_ParentIndex > -1)
            {
                mDybones[idx1].m_Particles[childIdx1].m_CollisionFaceIdxs.Add(cIdx);
            }

            CollisionFaceList.Add(c2);

            // The next call starts from the two children, so the recursion ends one step after the
            // shorter chain runs out.
            CreationCollisionFaces(idx1, mDybones[idx1].m_Particles[childIdx1], idx2, mDybones[idx2].m_Particles[childIdx2], ref CollisionFaceList);
        }
    }

    /// <summary>
    /// 碰撞检测
    /// </summary>
    /// <param name="faceIdx">面Idx</param>
    public bool CheckFaceCollider(DyBoneCollisionBase collider, int faceIdx, ref Vector3 normal, ref float dist)
    {
        // An index at or past the end of the list returns false.
        if (faceIdx < mCollisionFace.Count)
        {
            CollisionFace face = mCollisionFace[faceIdx];

            bool isCollider = false;
            // The first query on a face in a cycle runs the test. Later queries reuse Done or
            // Collidered without recording which collider asked, so they get the first test's
            // result.
            switch (face.mState)
            {
                case ColliderState.NotDoing:
                    isCollider = FaceCollider(collider, ref face, ref normal, ref dist);
                    // The updated face is stored back into the list so the cached state lasts
                    // until the next reset.
                    mCollisionFace[faceIdx] = face;
                    break;
                case ColliderState.Done:
                    isCollider = false;
                    break;
                case ColliderState.Collidered:
                    normal = face.mNormal;
                    dist = face.mDist;
                    isCollider = true;
                    break;
            }
            return isCollider;
        }
        return false;
    }

    private bool FaceCollider(DyBoneCollisionBase collider, ref CollisionFace face, ref Vector3 normal, ref float dist)
    {
        // The vertices are read from the particles' current positions at the moment of the first
        // query.
        Vector3 pA = mDybones[face.mBoneIdxA].m_Particles[face.mIndexA].m_Position;
        Vector3 pB = mDybones[face.mBoneIdxB].m_Particles[face.mIndexB].m_Position;
        Vector3 pC = mDybones[face.mBoneIdxC].m_Particles[face.mIndexC].m_Position;

        Vector3 pointOut1 = Vector3.zero;
        Vector3 pointOut2 = Vector3.zero;

        if (collider.ColliderByFace(pA, pB, pC, ref pointOut1, ref pointOut2, ref dist, ref normal))
        {
            face.mState = ColliderState.Collidered;
            face.mNormal = normal;
            face.mDist = dist;
            return true;
        }
        else
        {
            // Done records a miss so that later queries skip the test.
            face.mState = ColliderState.Done;
            return false;
        }
    }

    /// <summary>
    /// 新的一帧来时清理标记数据
    /// </summary>
    public void ClearFaceColliderData()
    {
        int count = mCollisionFace.Count;
        for (int i = 0; i < count; i++)
        {
            CollisionFace face = mCollisionFace[i];
            // mNormal is left as it is, since it is read only when the state is Collidered.
            face.mState = ColliderState.NotDoing;
            face.mDist = 0;
            mCollisionFace[i] = face;
        }
    }

    public List<DynamicBone> GetDyBones()
    {
        // This returns the live list, so changes made by callers also shift the bone indices that
        // faces use.
        return mDybones;
    }

    /// <summary>
    /// 顺序执行1
    /// </summary>
    void Update()
    {
        if (!mEnable)
        {
            return;
        }

        int dyBonesCount = mDybones.Count;
        // PreUpdate runs on every bone here, before any bone's UpdateData runs in LateUpdate.
        for (int i = 0; i < dyBonesCount; i++)
        {
            mDybones[i].PreUpdate();
        }
    }

    /// <summary>
    /// 顺序执行2
    /// </summary>
    void LateUpdate()
    {
        if (!mEnable)
        {
            return;
        }

        float time = Time.realtimeSinceStartup;
        int dyBonesCount = mDybones.Count;
        for (int i = 0; i < dyBonesCount; i++)
        {
            mDybones[i].UpdateData();
        }
        // The wall-clock cost of the bone updates is added to ShowTime.mUpdateTotalTime, and
        // nothing here resets it.
        ShowTime.mUpdateTotalTime += Time.realtimeSinceStartup - time;
    }
}
