/*
 * Keeps one orthographic camera aimed along the scene light direction from a point behind the main
 * role. It fills the camera's render texture by drawing the skinned renderers of registered
 * objects with a replacement material through a command buffer. The texture is published as the
 * global _ShadowMapTex, together with a matrix from world position to shadow-map UV. Objects enter
 * through AddGameObject. Each Update moves the camera, eases its orthographic size toward a target
 * set by the main camera's distance to the role, then lets UpdateVisible rebuild the buffer only
 * when some object crosses the footprint or forceChange is set. Update does nothing until
 * MainCameraTrans is set.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System;

/// <summary>
/// 法二光源看过去(通过渲染深度图的方式,原深度图的使用,应该是读取一次,在之后的时间进行判断,以达到节省渲染效率的要求)
/// </summary>
public class ProjectionShadowMap : MonoBehaviour
{
    /// <summary>
    /// 渲染贴图
    /// </summary>
    public RenderTexture renderTexture;
    /// <summary>
    /// 矩阵
    /// </summary>
    Matrix4x4 m_matrixPosToUV;
    /// <summary>
    /// 阴影朝向
    /// </summary>
    Vector3 m_sceneLightDirection = new Vector3(1, -0.5f, 1);
    /// <summary>
    /// 是否使用和灯光一样的朝向
    /// </summary>
    public static bool SceneShadowWithLight = false;

    /// <summary>
    /// The camera is placed behind this transform each frame; while it is null, Update leaves the
    /// camera where it is and only republishes the matrix.
    /// </summary>
    public Transform mainRoleTrans;                                                         //以角色位置为基点

    /// <summary>
    /// 摄像机
    /// </summary>
    Camera m_shadowMapCamera;
    /// <summary>
    /// 阴影摄像机y比角色高(太低了会和地面重叠,影响效果.)
    /// </summary>
    float m_shadowHeight = 10f;
    /// <summary>
    /// 账户attenuation
    /// </summary>
    float m_mapLevel = 1f;
    /// <summary>
    /// 指令列表
    /// </summary>
    CommandBuffer m_commandBuffer;
    /// <summary>
    /// 主相机
    /// </summary>
    Transform m_mainCameraTrans;
    /// <summary>
    /// 物体数组
    /// </summary>
    public List<GameObject> objList = new List<GameObject>();
    /// <summary>
    /// Scratch list reused by AddGameObject to collect the renderers that hold non-particle
    /// materials.
    /// </summary>
    List<Renderer> tmpRender = new List<Renderer>();
    /// <summary>
    /// 体格object的transform 和 必要信息
    /// </summary>
    class CullingObjectInfo
    {
        public Transform transform;
        public float radius;
        /// <summary>
        /// True while the object is inside the camera footprint; only such objects are drawn, and
        /// entry and exit use different thresholds in UpdateVisible.
        /// </summary>
        public bool isIn;
        /// <summary>
        /// When non-empty, a material is drawn only if its name is a substring of one of these
        /// entries; null or empty means every material is drawn.
        /// </summary>
        public string[] renderMats;
        /// <summary>
        /// Material names gathered by SetShadowObjHide; a match here suppresses a material even
        /// when renderMats allowed it.
        /// </summary>
        public string[] notShowMats;
        public Renderer[] renders;
    }
    /// <summary>
    /// Registered objects keyed by GameObject; keys whose objects Unity has destroyed compare equal
    /// to null and are purged in UpdateVisible.
    /// </summary>
    Dictionary<GameObject, CullingObjectInfo> obj2Render = new Dictionary<GameObject, CullingObjectInfo>();
    Transform m_cacheTramsform;
    /// <summary>
    /// Backing field for instance; the getter creates a persistent GameObject when this is null.
    /// </summary>
    static ProjectionShadowMap s_instance;

    /// <summary>
    /// When greater than zero, this replaces the distance-derived orthographic size in Update.
    /// </summary>
    public int CameraSize = -1;

    /// <summary>
    /// 获得设置阴影朝向
    /// </summary>
    public Vector3 sceneLightDirection
    {
        get
        {
            return m_sceneLightDirection;
        }
        set
        {
            //saveer x z轴归一化(diffuse主要依据法线的z)
            Vector3 v = value.normalized;
            // With a positive shadow length, the horizontal part is rescaled to that length and y
            // is forced to -1 before normalizing, so a smaller length gives a steeper direction.
            // Example: (1,-0.5,1) with length 0.66 becomes (0.467,-1,0.467), which normalizes to
            // about (0.39,-0.83,0.39).
            if (m_shadowLength > 0f && !SceneShadowWithLight)
            {
                //只有y轴得到缩减
                v.y = 0;
                v.Normalize();
                v *= m_shadowLength;
                v.y = -1;
                m_sceneLightDirection = v.normalized;
            }
            else
            {
                m_sceneLightDirection = v;
            }
        }
    }

    public Transform MainCameraTrans
    {
        set
        {
            m_mainCameraTrans = value;
        }
    }

    public float shadowHeight
    {
        get
        {
            return m_shadowHeight;
        }
        set
        {
            // Writes to the camera directly, so InitSetting must have run first; a far plane at
            // twice the height reaches as far past the role as the camera sits in front of it.
            m_shadowHeight = value;
            //这个可以猜出角色摄像机的farclip应该是25左右,如果double了近都裁掉了呢
            m_shadowMapCamera.farClipPlane = value * 2f;//保证:扔靠近角色的那部分物体(可以这么理解不?)to 阴影摄像机图
        }
    }

    public float shadowLength
    {
        get
        {
            return m_shadowLength;
        }
        set
        {
            m_shadowLength = value;
            // Self-assignment re-runs the setter so the stored direction is rebuilt with the new
            // length; the horizontal heading is kept because the setter zeroes y again.
            sceneLightDirection = sceneLightDirection;
        }
    }
    /// <summary>
    /// (比如场景变换)账户levle
    /// </summary>
    public float mapLevel
    {
        get { return m_mapLevel; }
        set
        {
            // Ignored while disabled; a value below 1 is stored, but ChangeShadowMapQuality then
            // leaves the current texture in place.
            if (!enabled)
                return;

            m_mapLevel = value;
            //动态修改阴影质量
            ChangeShadowMapQuality(value);
        }
    }



    /// <summary>
    /// 断开阴影摄像机和dest图的连接
    /// (只能断开连接吗,不能销毁renderTexture附带销毁texuture2也销毁掉吗)
    /// </summary>
    private void TryDestroyRenderTexture()
    {
        if (null != renderTexture)
        {
            if (null != m_shadowMapCamera)
            {
                // The texture is detached before it is destroyed so the camera no longer targets
                // it.
                m_shadowMapCamera.targetTexture = null;
            }
            UnityEngine.Object.Destroy(renderTexture); 
            renderTexture = null;
        }
    }

    /// <summary>
    /// s是1左右,倍数的概念.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    private int GetNearSize(float s)
    {
        // Returns the smallest power of two, at least 2, that is not below 1024*s: s=1.5 gives
        // 1536 and then 2048, while s<=0 gives 2.
        int size = (int)(1024 * s);
        int v = 2;
        while (v < size)
        {
            v *= 2;
        }
        return v;
    }
    /// <summary>
    /// 动态修改阴影质量
    /// </summary>
    /// <param name="q"></param>
    public void ChangeShadowMapQuality(float q)
    {
        // Quality below 1 returns before anything is destroyed. The side is 1024 times the floor
        // of q, so 1.7 gives 1024 and 2.5 gives 2048. Without a camera, the old texture is still
        // destroyed and renderTexture stays null.
        if (q < 1f)
            return;
        //销毁已有的绑定在摄像机上的阴影图
        TryDestroyRenderTexture();
        //新建阴影摄像机,并把阴影摄像机的渲染目标设置为renderTxture
        if (null != m_shadowMapCamera)
        {
            // R8 is used where supported and ARGB32 otherwise; either way the texture has no depth
            // buffer.
            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8))
            {
                renderTexture = new RenderTexture(1024 * Mathf.FloorToInt(q), 1024 * Mathf.FloorToInt(q), 0, RenderTextureFormat.R8);
            }
            else
            {
                renderTexture = new RenderTexture(1024 * Mathf.FloorToInt(q), 1024 * Mathf.FloorToInt(q), 0, RenderTextureFormat.ARGB32);
            }
            renderTexture.name = "SceneShadowMap";
            renderTexture.filterMode = FilterMode.Point;
            m_shadowMapCamera.targetTexture = renderTexture;
            // Shaders read the map through this global; OnDisable binds a black texture under the
            // same name.
            Shader.SetGlobalTexture("_ShadowMapTex", renderTexture);
        }
    }


    Texture2D m_blackTex;

    public static ProjectionShadowMap instance
    {
        get
        {
            // The first access creates a GameObject kept across scene loads; AddComponent runs
            // OnEnable at once on that active object, so the camera and texture exist when the
            // getter returns.
            if (null == s_instance)
            {
                //$debug 手动创建
                GameObject go = new GameObject("ProjcectionShadowMap");
                DontDestroyOnLoad(go);
                //这是脚本动态绑定,脚本挂object的例子
                s_instance = go.AddComponent<ProjectionShadowMap>();
            }
            return s_instance;
        }
    }

    static bool enableShadow = false;
    /// <summary>
    /// 通过是否enable控制阴影
    /// </summary>
    /// <param name="t"></param>
    public static void EnableShadow(bool t)
    {
        enableShadow = t;
        // Setting enabled triggers OnEnable or OnDisable, which build or tear down the camera and
        // texture; the static flag only records the last request.
        ProjectionShadowMap.instance.enabled = t;
    }

    public static bool GetEnableShadow()
    {
        return enableShadow;
    }
    /// <summary>
    /// object enable 自动被调用
    /// </summary>
    public void OnEnable()
    {
        // InitSetting must come before ChangeShadowMapQuality, which needs the camera to attach
        // the new texture.
        InitSetting();
        ChangeShadowMapQuality(m_mapLevel);
        m_matrixShaderID = Shader.PropertyToID("_shadowMapProjectionMatrix");
    }

    public void OnDisable()
    {
        //clearup
        Shader.SetGlobalTexture("_ShadowMapTex", m_blackTex);
        // The camera component is destroyed as well, so the next OnEnable sets one up again from
        // scratch.
        TryDestroyRenderTexture();

        if (m_shadowMapCamera != null)
        {
            Destroy(m_shadowMapCamera);
        }
    }
    /// <summary>
    /// 设置阴影摄像机的参数(属性),构建命令刘表
    /// </summary>
    private void InitSetting()
    {
        m_cacheTramsform = transform;

        m_shadowMapCamera = this.gameObject.GetComponent<Camera>();
        if (null == m_shadowMapCamera)
        {
            m_shadowMapCamera = this.gameObject.AddComponent<Camera>();
        }
        m_shadowMapCamera.clearFlags = CameraClearFlags.SolidColor;
        m_shadowMapCamera.backgroundColor = Color.black;
        m_shadowMapCamera.orthographic = true;
        m_shadowMapCamera.nearClipPlane = 1f;
        m_shadowMapCamera.farClipPlane = 15f;
        // A culling mask of 0 makes the camera draw no scene layers, so everything in the map
        // comes from the command buffer over the black clear.
        m_shadowMapCamera.cullingMask = 0;
        // Depth -1 orders this camera before cameras with a higher depth.
        m_shadowMapCamera.depth = -1;
        m_shadowMapCamera.orthographicSize = 8;
        m_shadowMapCamera.enabled = true;
        m_shadowMapCamera.allowHDR = false;
        m_shadowMapCamera.allowMSAA = false;

        m_shadowMapCamera.useOcclusionCulling = false;

        // An earlier buffer is released before it is replaced, so repeated enables do not keep old
        // buffers alive.
        if (m_commandBuffer != null)
            m_commandBuffer.Release();
        m_commandBuffer = new CommandBuffer();
        m_commandBuffer.name = "SceneShadowMapCommandBuffer";

        m_matrixPosToUV = new Matrix4x4();
        // Rows 0 and 1 map clip x and y from -1..1 to 0..1, using w=1 from the orthographic
        // projection (x=-1 gives 0, x=1 gives 1); z passes through unchanged.
        m_matrixPosToUV.SetRow(0, new Vector4(0.5f, 0, 0, 0.5f));
        m_matrixPosToUV.SetRow(1, new Vector4(0, 0.5f, 0, 0.5f));
        m_matrixPosToUV.SetRow(2, new Vector4(0, 0, 1, 0f));
        m_matrixPosToUV.SetRow(3, new Vector4(0, 0, 0, 1));

        if (m_blackTex != null)
            Destroy(m_blackTex);
        // A 1x1 black texture bound to _ShadowMapTex on disable; Apply with makeNoLongerReadable
        // frees its CPU copy.
        m_blackTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        m_blackTex.SetPixel(0, 0, Color.black);
        m_blackTex.Apply(false, true);
    }

    Material m_ShadowMaterial;

    private Material ShadowMaterial
    {
        get
        {
            // Created on first use and kept afterwards; UpdateVisible draws every shadow submesh
            // with it.
            if (null == m_ShadowMaterial)
            {
                //常用材质链接一下要查找的pass.
                m_ShadowMaterial = new Material(ResCommon.instance.findShader("Hidden/Q/Scene/ShadowReplace"));
            }
            return m_ShadowMaterial;
        }
    }
    /// <summary>
    /// 添加graphic
    /// </summary>
    /// <param name="obj"></param>
    public void AddGameObject(GameObject obj)
    {
        // A null material list means every material of the object is drawn.
        AddGameObject(obj, null);
    }
    /// <summary>
    /// 添加graphic 以及特定材质
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="renderMats"></param>
    public void AddGameObject(GameObject obj, params string[] renderMats)
    {
        // Ignored while disabled, and an object that is already registered is left unchanged.
        if (!enabled)
            return;
        //known the file, only shpere render
        if (!obj2Render.ContainsKey(obj))
        {
            CullingObjectInfo data = new CullingObjectInfo();
            data.transform = obj.transform;
            // Only active skinned mesh renderers under the object are collected.
            Renderer[] r = obj.GetComponentsInChildren<SkinnedMeshRenderer>();//For OPTIM not v s
            //deal with weapons.(1st mat = particle 2nd no),so we can't use previous simple render.
            if (r.Length > 1)
            {
                // With more than one renderer, renderers are re-collected through their materials
                // whose shader name lacks "Particles/". The filtered list replaces r only when
                // some particle material was seen; a single renderer is kept as it is.
                tmpRender.Clear();
                bool particle = false;
                for (int i = 0, max = r.Length; i < max; i++)
                {
                    var tmpR = r[i];
                    if (tmpR == null)
                        continue;

                    if (tmpR.sharedMaterials != null && tmpR.sharedMaterials.Length > 0)
                    {
                        for (int j = 0, count = tmpR.sharedMaterials.Length; j < count; j++)
                        {
                            if (tmpR.sharedMaterials[j] == null)
                                continue;
                            if ((tmpR.sharedMaterials[j].shader).name.Contains("Particles/"))
                            {
                                particle = true;
                            }
                            else
                            {
                                tmpRender.Add(tmpR);
                            }
                        }
                    }
                }

                if (particle)
                {
                    r = tmpRender.ToArray();
                }
            }
            data.renders = r;
            // isIn starts false, so the object is not drawn until UpdateVisible first finds it
            // inside the footprint.
            data.radius = 3f;
            data.isIn = false;
            data.renderMats = renderMats;
            obj2Render.Add(obj, data);
        }
    }


    public void SetShadowObjHide(GameObject obj, params string[] hide)
    {
        if (!enabled)
            return;
        if (obj == null)
        {
            QLog.Log("SetShadowObjHide obj is null!");
            return;
        }
        // Only registered objects are affected, and each call replaces the previous hidden list
        // rather than adding to it.
        if (!obj2Render.ContainsKey(obj))
            return;
        Transform findT = obj.transform;
        List<string> notShowMats = new List<string>();
        for (int i = 0; i < hide.Length; i++)
        {
            // Each entry is a child path for Transform.Find; the names of all materials on active
            // renderers under that child are gathered, each name once.
            Transform t = findT.Find(hide[i]);
            if (t != null)
            {
                var r = t.GetComponentsInChildren<Renderer>();
                if (r == null)
                    continue;
                for (int j = 0; j < r.Length; j++)
                {
                    if (r[j] == null)
                        continue;
                    var mats = r[j].sharedMaterials;
                    if (mats == null)
                    {
                        continue;
                    }
                    for (int k = 0; k < mats.Length; k++)
                    {
                        if (mats[k] == null)
                            continue;
                        if (!notShowMats.Contains(mats[k].name))
                            notShowMats.Add(mats[k].name);
                    }
                }
            }
        }
        obj2Render[obj].notShowMats = notShowMats.ToArray();
    }


    /// <summary>
    /// 根据状态更新阴影摄像头渲染物体数组
    /// </summary>
    private void UpdateVisible()
    {
        bool show = false;
        // Unless a rebuild is forced, only a change in some object's isIn state leads to a
        // rebuild.
        if (!forceChange)
        {
            foreach (var data in obj2Render)
            {
                // A destroyed key is removed and the method returns at once, because the
                // dictionary cannot change while it is enumerated; the remaining objects are
                // checked next frame.
                if (data.Key == null)
                {
                    obj2Render.Remove(data.Key);
                    return;
                }

                Vector3 tran = data.Value.transform.position;
                // Distances to planes through the camera, with its right and up vectors as
                // normals, give the object's sideways and vertical offsets from the view axis.
                float lDis = Mathf.Abs(leftPlane.GetDistanceToPoint(tran));
                float tDis = Mathf.Abs(topPlane.GetDistanceToPoint(tran));

                // Exit needs an offset above cameraSize+aoi, while entry needs offsets below
                // cameraSize on both axes, so an object in between keeps its state; with size 8
                // and aoi 1, an offset of 8.5 changes nothing.
                if (lDis > cameraSize + aoi || tDis > cameraSize + aoi)
                {
                    if (data.Value.isIn)
                    {
                        data.Value.isIn = false;
                        show = true;
                    }
                }
                if (lDis < cameraSize && !data.Value.isIn && tDis < cameraSize)
                {
                    data.Value.isIn = true;
                    show = true;
                }
            }

            if (!show)
            {
                return;
            }

        }

        forceChange = false;

        // The buffer is rebuilt from scratch and first clears depth and color to black.
        m_commandBuffer.Clear();
        m_commandBuffer.ClearRenderTarget(true, false, Color.black);
        foreach (var data in obj2Render)
        {
            if (data.Key == null)
            {
                obj2Render.Remove(data.Key);
                // forceChange makes the next frame rebuild with the remaining entries.
                forceChange = true;
                return;
            }
            //only calculated roll and the "hero-nearby",otherwise no render
            if (!data.Value.isIn)
                continue;

            for (int i = 0, max = data.Value.renders.Length; i < max; i++)
            {
                var r = data.Value.renders[i];
                if(r == null)
                    continue;
                if (r.sharedMaterials != null && r.sharedMaterials.Length > 0)
                {
                    for (int j = 0, count = r.sharedMaterials.Length; j < count; j++)
                    {
                        if(r.sharedMaterials[j] == null)
                            continue;
                        bool renderShadow = true;
                        // With a renderMats list, a material is drawn only if its name occurs
                        // inside one of the entries; the hide list is checked afterwards and takes
                        // precedence.
                        if (data.Value.renderMats != null && data.Value.renderMats.Length > 0)
                        {
                            renderShadow = false;
                            for (int n = 0, cunt = data.Value.renderMats.Length; n < cunt; n++)
                            {
                                if (data.Value.renderMats[n].Contains(r.sharedMaterials[j].name))
                                {
                                    renderShadow = true;
                                    break;
                                }
                            }
                        }

                        if (data.Value.notShowMats != null && data.Value.notShowMats.Length > 0)
                        {
                            for (int n = 0, cunt = data.Value.notShowMats.Length; n < cunt; n++)
                            {
                                if (data.Value.notShowMats[n].Contains(r.sharedMaterials[j].name))
                                {
                                    renderShadow = false;
                                    break;
                                }
                            }
                        }

                        if (!renderShadow)
                            continue;

                        // Draws submesh j of the renderer with the replacement material.
                        m_commandBuffer.DrawRenderer(r, ShadowMaterial, j);
                    }
                }
            } 
        }

        // Removing all buffers first keeps the same buffer from being attached twice.
        m_shadowMapCamera.RemoveAllCommandBuffers();
        m_shadowMapCamera.AddCommandBuffer(CameraEvent.BeforeImageEffects, m_commandBuffer);

    }

    int m_matrixShaderID;
    float cameraSize = 0;
    float lastCheckCameraSize = 0;
    bool forceChange = false;
    public float aoi = 1;
    public void RemoveGameObjectFromShadow(GameObject obj)
    {
        if (!enabled)
            return;

        if (obj2Render.ContainsKey(obj))
        {
            obj2Render.Remove(obj);
        }
        // forceChange is set even when the object was not registered, so every call leads to a
        // rebuild.
        forceChange = true;
    }

    public void Clear()
    {
        if (m_commandBuffer != null)
            m_commandBuffer.Clear();
        if (m_shadowMapCamera != null)
            m_shadowMapCamera.RemoveAllCommandBuffers();
        // Only objList is emptied; entries in obj2Render remain and are drawn again on the next
        // rebuild.
        objList.Clear();

    }

    float m_shadowLength = 0.66f;
    Plane leftPlane = new Plane();
    Plane topPlane = new Plane();

    void Update()
    {
        if (m_mainCameraTrans == null)
            return;
        //set the sence sun pos
        if (mainRoleTrans != null)
        {//obj setting
            // The camera sits shadowHeight back along the light direction from the role and looks
            // along it, putting the role on its view axis; the two planes pass through the camera
            // for the footprint tests.
            m_cacheTramsform.position = mainRoleTrans.position - m_sceneLightDirection * shadowHeight;
            m_cacheTramsform.forward = m_sceneLightDirection;
            leftPlane.SetNormalAndPosition(m_cacheTramsform.right, m_cacheTramsform.position);
            topPlane.SetNormalAndPosition(m_cacheTramsform.up, m_cacheTramsform.position);
        }
        //move camera using for moving shadowmap from sun view to object/player view
        Matrix4x4 vpMatrix_Shadow = m_shadowMapCamera.worldToCameraMatrix;
        Matrix4x4 proj = GL.GetGPUProjectionMatrix(m_shadowMapCamera.projectionMatrix, false);
        // World position to shadow-map UV: the view matrix, then the GPU-adjusted projection, then
        // the clip-to-UV remap.
        Shader.SetGlobalMatrix(m_matrixShaderID, m_matrixPosToUV * proj * vpMatrix_Shadow);
        // The target size grows with the main camera's distance to the role, is rounded up to 4
        // decimals and is clamped to 4..14. Distance 4 gives 3.99996, which rounds up to 4;
        // distance 15 gives 14.
        if (mainRoleTrans && Camera.main != null)
        {
            //calculate the dynamic camerasize, with the minimum distance to narrow AREA
            cameraSize = Mathf.Ceil(((m_mainCameraTrans.position - mainRoleTrans.position).magnitude * 0.909090f + 0.3636f) * 10000.0f) / 10000.0f;
            //but it will end in said condition,when narraw to min,also start to leave min distance outside,so the min distance will earn,We just narrow it to min distance
            cameraSize = Mathf.Min(14, Mathf.Max(4, cameraSize));
            if (CameraSize > 0)
            {
                cameraSize = CameraSize;
            }
            // A rebuild is forced only when the target drifts more than 1 from the size last
            // checked, so small zoom changes do not repeat the visibility pass.
            if (Mathf.Abs(lastCheckCameraSize - cameraSize) > 1f)// when zoom out
            {
                lastCheckCameraSize = cameraSize;
                forceChange = true;
            }
            // Moves 10% of the remaining gap each frame and snaps to the target once within 0.005.
            if (Mathf.Abs(m_shadowMapCamera.orthographicSize - cameraSize) >= 0.005f)
            {
                m_shadowMapCamera.orthographicSize = Mathf.Lerp(m_shadowMapCamera.orthographicSize, cameraSize, 0.1f);
            }
            else
            {
                m_shadowMapCamera.orthographicSize = cameraSize;
            }
        }

        // Runs last so the footprint checks use this frame's camera position and target size.
        UpdateVisible();
    }

    /// <summary>
    /// Calls to this method are compiled only when UNITY_EDITOR is defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void UpdateSceneLightDirection()
    {
        if(null!= ShaderGlobalCtrl.Instance)
        {
            // The negated MainLightDir goes through the setter, so shadowLength still applies
            // unless SceneShadowWithLight is set.
            sceneLightDirection = -ShaderGlobalCtrl.Instance.MainLightDir;
        } 
    } 
    /// <summary>
    /// 阴影的开关放在阴影摄像机上,也主动管理object,因为开关的颗粒度在object级而不是管理队列级?
    /// </summary>
    /// <param name="flag"></param>
    public void OpenSceneShadow(bool flag)
    {
        // Ignored while disabled; this toggles only the camera, so registrations and the texture
        // stay as they are.
        if (!enabled)
            return;

        if (m_shadowMapCamera != null)
        {
            m_shadowMapCamera.enabled = flag;
        }
    }
}
