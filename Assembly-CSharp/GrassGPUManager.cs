/*
 * Draws instanced grass for a scene, driven by Unity's CullingGroup. InitGrass hands the manager
 * to ResCommon.instance.loadGrassRes. InitData then builds one render entry (mesh and material)
 * per child of a prefab root, and one bounding sphere per GrassGroup, registered with a
 * CullingGroup tied to the camera. Culling callbacks sort group indices into a near list and a
 * second-band list. Each Update redraws those lists, or every group when bRenderAll is set, using
 * DrawMeshInstanced or per-instance DrawMesh. It also pushes the role's position to the global
 * _RolePosition shader vector whenever that position changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GrassGPUManager : MonoBehaviour
{
    #region private variable
    private bool InitFinish = false;
    /// <summary>
    /// Multiplied by the ShowLevel value to cap instances drawn per group: low 128, mid 256, High
    /// 512.
    /// </summary>
    private const int LEVEL_BASE_COUNT = 128;  //基础拓展级别
    private const int MAX_INSTANCING_COUNT = 512;     //Unity Instancing Length
    private const float MAX_INSTANCING_COUNT_FLOAT = 512f;   //Unity Instancing Length
    private int RolePositionId = Shader.PropertyToID("_RolePosition");

    /// <summary>
    /// Normal means distance band 0 (nearest), Detail means band 1, and Hide means a farther band
    /// or not visible.
    /// </summary>
    private enum CullingState
    {
        Normal = 0,
        Detail = 1,
        Hide = 2,
    }
    #endregion
    #region public
    public enum ShowLevel
    {
        low = 1,
        mid = 2,
        High = 4,
    }
    /// <summary>
    /// These two inspector values are copied into the culling band limits by InitData. After that,
    /// only SetCullingDistance changes the limits.
    /// </summary>
    public float mNormalGrassDistance = 15;   //1
    public float mDetailGrassDistance = 30;    //2


    public ShowLevel showLevel = ShowLevel.High;   //级别暂定3档
    public Camera MainCamera;
    public bool bRenderAll = false;
    #endregion
    #region public
    // 定义数据
    private CullingGroup mCullingGroup;     //culling Group
    private BoundingSphere[] mCullingBounds;  //sphere
    /// <summary>
    /// Holds two entries: the outer edge of band 0 and the outer edge of band 1.
    /// </summary>
    private float[] mCullingDistance;       //distance

    // 绘制Grass的tranform
    private Transform[] mGrassGroupArray;

    /// <summary>
    /// Keys are positions in mGrassData.mGrassGroupList, matching bounding sphere and culling event
    /// indices.
    /// </summary>
    private Dictionary<int, GrassGroup> mGrassGroupDic;
    private Dictionary<int, CullingState> mGrassGroupStateDic;

    //根据状态进行动态设置GPU绘制规则
    private List<int> mNormalGrassGroupList;      //普通Grass集合
    /// <summary>
    /// Hold group indices. RefreshRenderData keeps each index in at most one of the two lists.
    /// </summary>
    private List<int> mDetailGrassGroupList;      //Detail Grass集合
    #endregion
    private bool bInitFinish = false;
    // 角色数据
    public Transform mRoleTrans;
    private Vector3 mRolePos;
    private Vector3 mLastRolePos;

    public  GrassData mGrassData = null;

    /// <summary>
    /// Instance cap per group. InitData sets it, and RenderGrass overwrites it on every call.
    /// </summary>
    private int showCount = 0;


    public bool supportInstancing = false;
    private string mSceneName;
    /// <summary>
    /// Keyed by the child index under the root passed to InitData. GrassGroup.assetIndex selects an
    /// entry here.
    /// </summary>
    private Dictionary<int, RenderInstanceData> rdDataDic;

    private void Start()
    {
    }
    void Awake()
    {
    }
    /// <summary>
    /// Only stores the scene, camera and role, then starts resource loading. Drawing stays off
    /// until InitData succeeds.
    /// </summary>
    public void InitGrass(string sceneName, Camera camera, Transform roleTrans)
    {
        mSceneName = sceneName;
        MainCamera = camera;
        mRoleTrans = roleTrans;
        LoadRes(mSceneName);
    }

    private void LoadRes(string sceneName)
    {
        ResCommon.instance.loadGrassRes(sceneName, this);
    }


    //初始化数据操作
    [DoNotToLua]
    public void InitData(Transform root, GrassData grassData)
    {
        // An early return leaves bInitFinish false, so Update draws nothing.
        if (root == null || grassData == null || root.childCount == 0)
            return;
        if (root.childCount > 0)
        {
            rdDataDic = new Dictionary<int, RenderInstanceData>();
            for (int i = 0; i < root.childCount; i++)
            {
                RenderInstanceData realRenderData = new RenderInstanceData(root.GetChild(i).gameObject);
                rdDataDic.Add(i, realRenderData);
            }
        }
        mGrassData = grassData;
        // 隐藏grass草根素材
        root.gameObject.SetActive(false);

        // 获取设备是否支持instancing
        supportInstancing = SystemInfo.supportsInstancing;
        // Without instancing support, materials are switched to plain draws, and
        // UpdateRenderBuffer takes the RenderGrassDefault path.
        if (!supportInstancing)
        {
            for (int i = 0; i < rdDataDic.Count; i++)
            {
                rdDataDic[i].material.enableInstancing = false;
            }
        }

        // 创建剪裁盒
        var grassCount = mGrassData.mGrassGroupList.Count;
        // One sphere per group, at the same index as its dictionary key.
        mCullingBounds = new BoundingSphere[grassCount];
        mCullingDistance = new float[2];
        mCullingDistance[0] = mNormalGrassDistance;
        mCullingDistance[1] = mDetailGrassDistance;

        mGrassGroupStateDic = new Dictionary<int, CullingState>(grassCount);
        mGrassGroupDic = new Dictionary<int, GrassGroup>(grassCount);
        // 拉平操作，方便使用
        for (int i = 0; i < mGrassData.mGrassGroupList.Count; i++)
        {
            GrassGroup grassGroup = mGrassData.mGrassGroupList[i];
            mGrassGroupDic.Add(i, grassGroup);
            AddCullingBounds(grassGroup.position, grassGroup.boundRadius, i);
            // Every group starts hidden and is drawn only after a culling callback reports it
            // visible in band 0 or 1.
            mGrassGroupStateDic.Add(i, CullingState.Hide);    //default
        }

        // 创建
        mNormalGrassGroupList = new List<int>(grassCount);
        mDetailGrassGroupList = new List<int>(grassCount);

        // 角色数据
        mRolePos = mRoleTrans != null ? mRoleTrans.position : Vector3.zero;
        //拓展级级设置
        showCount = LEVEL_BASE_COUNT * (int)showLevel;
        // MainCamera must be set before this point; AddCullingBounds also reads
        // MainCamera.transform.
        bInitFinish = (MainCamera != null && mGrassData != null);
    }
    //修改配置
    public void SetCullingDistance(float normalDistance, float detailDistance)
    {
        //存储数值
        if (mCullingDistance != null && mCullingDistance.Length > 0)
        {
            // Writes into the array the CullingGroup already holds, then re-submits it below so
            // the new bands take effect.
            mCullingDistance[0] = normalDistance;
            mCullingDistance[1] = detailDistance;
        }
        //刷新CullingGroup
        if (mCullingGroup != null)
        {
            //修改CullingGroup里的数值
            mCullingGroup.SetBoundingDistances(mCullingDistance);
        }
        else
        {
            //inspector里修改数值
            mNormalGrassDistance = normalDistance;
            // No culling group exists yet, so only the inspector fields change. InitData copies
            // them later.
            mDetailGrassDistance = detailDistance;
        }
    }



    void OnDestroy()
    {
        // The CullingGroup must be disposed to release its native data.
        if (mCullingGroup != null)
        {
            mCullingGroup.Dispose();
            mCullingGroup = null;
        }
    }

    //可见性判定
    private void UpdateRenderBuffer()
    {
        if (MainCamera != null)
        {
            //计算可见性 
            //MeshInstancing 
            for (int i = 0; i < mNormalGrassGroupList.Count; i++)
            {
                // Near-band groups draw at the full cap. The second-band groups below draw at half
                // the cap when instancing.
                if (supportInstancing)
                    RenderGrass(mGrassGroupDic[mNormalGrassGroupList[i]]);
                else
                    RenderGrassDefault(mGrassGroupDic[mNormalGrassGroupList[i]]);
            }
            for (int i = 0; i < mDetailGrassGroupList.Count; i++)
            {
                if (supportInstancing)
                    RenderGrass(mGrassGroupDic[mDetailGrassGroupList[i]], true);
                else
                    RenderGrassDefault(mGrassGroupDic[mDetailGrassGroupList[i]]);
            }
        }
    }
    //显示全部内容
    private void UpdateAllRenderBuffer()
    {
        // Ignores culling state and draws every group. Keys run 0..Count-1, so indexing by i
        // works.
        for (int i = 0; i < mGrassGroupDic.Count; i++)
        {
            if (supportInstancing)
                RenderGrass(mGrassGroupDic[i]);
            else
                RenderGrassDefault(mGrassGroupDic[i]);
        }
    }
    //实际绘制数据
    private void RenderGrass(GrassGroup group, bool isDetail = false)
    {
        // For example, High gives 128*4=512 for a near group and 512/2=256 for a Detail group. A
        // Detail group with count 300 then draws 256 instances.
        showCount = LEVEL_BASE_COUNT * (int)showLevel / (isDetail ? 2 : 1);
        // Clamps to the group's own instance count, so a group of 40 draws 40.
        int count = showCount > group.count ? group.count : showCount;
        RenderInstanceData realRenderData = rdDataDic[group.assetIndex];
        Graphics.DrawMeshInstanced(realRenderData.mesh, 0, realRenderData.material, group.matrixArray, count, null, UnityEngine.Rendering.ShadowCastingMode.On, true);
    }
    private void RenderGrassDefault(GrassGroup group)
    {
        // On this path RenderGrass never runs, so showCount keeps the value set in InitData.
        int count = showCount > group.count ? group.count : showCount;
        RenderInstanceData realRenderData = rdDataDic[group.assetIndex];
        for (int i = 0; i < count; i++)
            Graphics.DrawMesh(realRenderData.mesh, group.matrixArray[i], realRenderData.material, 0);
    }

    //剪裁组测试
    private void AddCullingBounds(Vector3 center, float radius, int index)
    {
        // The group is created lazily on the first sphere. It measures distance from the camera
        // transform against mCullingDistance.
        if (mCullingGroup == null)
        {
            //create
            mCullingGroup = new CullingGroup();
            mCullingGroup.targetCamera = MainCamera;        //cameraManier-> maincamera
            mCullingGroup.SetBoundingDistances(mCullingDistance);
            mCullingGroup.SetDistanceReferencePoint(MainCamera.transform);
            mCullingGroup.onStateChanged += OnCullingGroupStateChanged;
        }

        mCullingBounds[index] = new BoundingSphere(center, radius);
        // The same array is re-submitted after each sphere, with the count set to its full length.
        mCullingGroup.SetBoundingSpheres(mCullingBounds);
        mCullingGroup.SetBoundingSphereCount(mCullingBounds.Length);
    }

    //剪裁状态更改测试
    private void OnCullingGroupStateChanged(CullingGroupEvent evt)
    {
        // currentDistance is the band index. Band 0 is inside mCullingDistance[0], band 1 is up to
        // mCullingDistance[1], and band 2 is beyond.
        if (evt.hasBecomeVisible || evt.isVisible)
        {
            if (evt.currentDistance == 0)
            {
                mGrassGroupStateDic[evt.index] = CullingState.Normal;
            }
            else if (evt.currentDistance == 1)
            {
                mGrassGroupStateDic[evt.index] = CullingState.Detail;
            }
            else
            {
                mGrassGroupStateDic[evt.index] = CullingState.Hide;
            }
        }
        else if (evt.hasBecomeInvisible)
        {
            // An event that is neither visible nor newly invisible leaves the state unchanged, but
            // the lists are still re-synced.
            mGrassGroupStateDic[evt.index] = CullingState.Hide;
        }

        RefreshRenderData(evt.index);
    }

    /// <summary>
    /// 通过动态改变集合列表里的Renderer，动态显示模式
    /// </summary>
    /// <param name="index"></param>
    private void RefreshRenderData(int index)
    {
        // Moves the index into the list for its state and out of the other. Hide removes it from
        // both. Contains and Remove scan linearly.
        CullingState state = mGrassGroupStateDic[index];
        switch (state)
        {
            case CullingState.Normal:
                if (!mNormalGrassGroupList.Contains(index))
                    mNormalGrassGroupList.Add(index);
                if (mDetailGrassGroupList.Contains(index))
                    mDetailGrassGroupList.Remove(index);
                break;

            case CullingState.Detail:
                if (mNormalGrassGroupList.Contains(index))
                    mNormalGrassGroupList.Remove(index);
                if (!mDetailGrassGroupList.Contains(index))
                    mDetailGrassGroupList.Add(index);
                break;

            default:
                if (mNormalGrassGroupList.Contains(index))
                    mNormalGrassGroupList.Remove(index);
                if (mDetailGrassGroupList.Contains(index))
                    mDetailGrassGroupList.Remove(index);
                break;
        }
    }

    /// <summary>
    /// 每一帧都对角色位置进行刷新操作,存在一个矩阵
    /// </summary>
    private void UpdateRolePosition()
    {
        if (mRoleTrans != null)
        {
            mRolePos = mRoleTrans.position;
            // Pushes the value only when the role moves. mLastRolePos starts at zero, so a role
            // standing at the origin is not pushed until it moves.
            if (mRolePos != mLastRolePos)
            {
                // The Vector3 to Vector4 conversion sets w to 0.
                Vector4 mTempV4 = mRolePos;
                //vec3与vec4的区别会影响对齐方式
                mLastRolePos = mRolePos;
                Shader.SetGlobalVector(RolePositionId, mTempV4);
            }
        }
    }

    void Update()
    {
        // Role position and drawing both run only after a successful InitData.
        if (bInitFinish)
        {
            //设置角色位置
            UpdateRolePosition();
            if (bRenderAll)
            {
                //渲染全部内容
                UpdateAllRenderBuffer();
            }
            else
            {
                //先计算出Grass的状态
                UpdateRenderBuffer();
            }
        }

    }
}
