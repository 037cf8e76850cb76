/*
 * Drives a rain effect around one assigned camera, the rain camera. A cone mesh follows that
 * camera and is drawn with a layered rain material. At high quality, two extra cameras render
 * depth into render textures: a straight-down orthographic collision camera and a depth camera
 * attached to the rain camera. Both textures, with their clip ranges and a biased view-projection
 * matrix, are fed to the material every update. A coroutine measures the rain camera's velocity,
 * which OnUpdate uses to change the fall speed and tilt the cone. Camera culling callbacks move
 * occluder renderers onto the ZWrite layer while the depth cameras render and restore them
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace WeatherSystem
{
    public class Rain : Weather
    {
        // low profile params
        public float rainSpeed = HEAVY_RAIN_SPEED;
        public Vector3 rainDir = new Vector3(0, 0, 0);
        [Range(0.0f, 1.0f)]
        public float tiltScale = 0.2f;

        // high profile params
        public bool bFlipUVVertically = false;
        public float depthCamNear = 0.5f;
        public float depthCamFar = 50.0f;
        public float rainCamFixedHeight = 30f;
        public float collisionCamNear = 1f;
        public float collisionCamFar = 60f;
        public Transform movingRef;
        // encapsulated details
        public Camera depthCam = null;
        public Camera rainCam = null;
        public Transform rainConeTrans = null;
        public Camera rainCollisionCam = null;
        public Material rainMat = null;
        public Vector3 rainConeScale = new Vector3(1.0f, 6.0f, 1.0f);
        public Vector2 visibleRange = new Vector2(60, 60);
        public float movingThreshhold = 5;

        /// <summary>
        /// Replaced in InternalInit by the format whose enum value equals RAIN_CAM_DEPTH_BITS when
        /// the platform supports it, otherwise ARGB32.
        /// </summary>
        private RenderTextureFormat rainDepthRTFormat = RenderTextureFormat.R8;

        /// <summary>
        /// Pixel height of the collision render texture; its width is this times the visibleRange
        /// aspect, so the defaults give 256x256.
        /// </summary>
        public float resolutionScale = 256;
        public float startDistnace = 3;
        Transform rainCamTrans = null;
        Transform rainCollisionCamTrans = null;
        private Shader depthCaptureShader = null;
        private RenderTexture mainDepth = null;
        private Matrix4x4 rainCameraProjectionMatrix = Matrix4x4.identity;
        private bool bOnceMoveHorizontally = false;
        private int updateCntDown = UPDATE_INTERVAL;
        const float HEAVY_RAIN_SPEED = 9.0f;
        const float MODERATE_RAIN_SPEED = 5.0f;
        const float LIGHT_RAIN_SPEED = 2.0f;
        const int MAX_FALLING_SPEED = 20;
        const int MAX_INITIAL_TAKEOFF_SPEED = 9;
        const int MAX_DEGREE_DELTA = 360;
        const int MAX_MOVING_SPEED = 20;
        const int RAIN_CAM_DEPTH_BITS = 16;
        const int UPDATE_INTERVAL = 4;
        /// <summary>
        /// Columns are (0.5,0,0,0), (0,0.5,0,0), (0,0,1,0), (0.5,0.5,0,1), so x and y become
        /// 0.5x+0.5w and 0.5y+0.5w. After the divide by w, clip x of -1 maps to 0 and 1 maps to 1:
        /// texture coordinates for the collision depth map.
        /// </summary>
        Matrix4x4 matMul05Add05 = new Matrix4x4(new Vector4(0.5f, 0.0f, 0.0f, 0.0f),
                                      new Vector4(0.0f, 0.5f, 0.0f, 0.0f),
                                      new Vector4(0.0f, 0.0f, 1.0f, 0.0f),
                                      new Vector4(0.5f, 0.5f, 0.0f, 1.0f));
        readonly string DEPTH_CAPTURE_SHADER_TAGS = "RenderType";
        readonly string ZWRITE_LAYER_NAME = "ZWrite";

        public readonly string UNIFORM_COLLISION_DPEHT_MAP = "_RainCameraCollisionDepthMap";
        readonly string UNIFORM_MAIN_DEPTH_MAP = "_MainCameraDepthMap";
        readonly string UNIFORM_RAINTEX = "_MainTex";
        readonly string UNIFORM_RAIN_SPEED = "_RainSpeed";
        readonly string UNIFORM_UV_FLIPPED = "_MainCamUVFlipped";
        readonly string[] UNIFORM_LAYER_ST = { "_Layer1ST", "_Layer2ST", "_Layer3ST", "_Layer4ST" };
        readonly string[] UNIFORM_LAYER_PARAMS = { "_Layer1Params", "_Layer2Params", "_Layer3Params", "_Layer4Params" };
        readonly string UNIFORM_COLOR_CUTOFF = "_ColorCutOff";
        readonly string UNIFORM_RAIN_COLOR = "_Color";
        readonly string UNIFORM_START_DISTNACE = "_StartDistance";
        public readonly string UNIFORM_AUX_CAM_PARAMS = "_AuxCamParams";
        public readonly string UNIFORM_PROJ_MATRIX = "_RainCameraProjectionMatrix";
        Vector3 prevPos = Vector3.zero;
        /// <summary>
        /// Holds (position a frame ago minus current position) / deltaTime for the rain camera,
        /// which is the reverse of its motion; OnUpdate reads it with that sign.
        /// </summary>
        Vector3 curVelocity = Vector3.zero;
        /// <summary>
        /// Original layer of each occluder renderer, saved by PreSwitchLayer and put back by
        /// PostSwitchLayer.
        /// </summary>
        Dictionary<GameObject, int> go2layer = new Dictionary<GameObject, int>();
        List<GameObject> zwriteObjects = null;
        /// <summary>
        /// Base rain rotation from Apply; the cone returns to it whenever the camera is not moving
        /// fast enough horizontally.
        /// </summary>
        private Quaternion cachedRainQuat = Quaternion.identity;
        /// <summary>
        /// When false, OnUpdate leaves the collision camera's position and rotation to other code.
        /// </summary>
        public bool bControlRainCam = true;

        string RAIN_SHADER_NAME = "Weather/Rain";
        string DEPTH_CAPTURE_SHADER_NAME = "Replacement/DepthCapture";

        protected override void InternalInit(out string editorResPath, out KeyValuePair<string, Type>[] assets, out Action<bool, UnityEngine.Object[]> successCallback)
        {
            // The material and both shaders are created together, so an already-assigned rainMat
            // also leaves depthCaptureShader unset here.
            if (!rainMat)
            {
                rainMat = new Material(WeatherSystemGeneralInterface.LoadShader(RAIN_SHADER_NAME));
                rainMat.SetFloat(UNIFORM_START_DISTNACE, startDistnace);
                depthCaptureShader = WeatherSystemGeneralInterface.LoadShader(DEPTH_CAPTURE_SHADER_NAME);
            }
            // The depth render textures are later created with this format; ARGB32 is the fallback
            // where the preferred format is unsupported.
            rainDepthRTFormat = SystemInfo.SupportsRenderTextureFormat((RenderTextureFormat)RAIN_CAM_DEPTH_BITS) ? (RenderTextureFormat)RAIN_CAM_DEPTH_BITS : RenderTextureFormat.ARGB32;

            // Child cone that carries the rain material; its mesh arrives later in
            // successCallback.
            if (null == rainConeTrans)
            {
                GameObject go = new GameObject("RainCone");
                go.name = "RainCone";
                rainConeTrans = go.transform;
                rainConeTrans.localScale = rainConeScale;
                rainConeTrans.rotation = cachedRainQuat;
                rainConeTrans.parent = transform;
                go.AddComponent<MeshFilter>();
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = rainMat;
            }

            if (null == rainCollisionCam)
            {
                GameObject go = new GameObject("RainCollisionCamera");
                rainCollisionCam = go.AddComponent<Camera>();
                rainCollisionCam.allowHDR = false; // fix depth garbage bug on ios renderdoc
                rainCollisionCam.allowMSAA = false;
                rainCollisionCam.useOcclusionCulling = false;
                rainCollisionCam.clearFlags = CameraClearFlags.SolidColor;
                WeatherSystemGeneralInterface.SetDepthCaptureCamClearColor(rainCollisionCam);
                rainCollisionCam.orthographic = true;
                rainCollisionCamTrans = go.transform;
                rainCollisionCamTrans.parent = transform;
                rainCollisionCamTrans.localPosition = Vector3.zero;
                rainCollisionCamTrans.localRotation = Quaternion.identity;
                rainCollisionCamTrans.localScale = Vector3.one;
                rainCollisionCam.orthographicSize = visibleRange.y * 0.5f;
                rainCollisionCam.nearClipPlane = collisionCamNear;
                rainCollisionCam.farClipPlane = collisionCamFar;
                // Everything selects every layer (-1), Nothing selects none (0), and any other
                // name selects only that layer's bit. With ZWrite the collision camera sees only
                // objects that PreSwitchLayer has moved onto that layer.
                rainCollisionCam.cullingMask = ZWRITE_LAYER_NAME.Equals("Everything") ? -1 : (ZWRITE_LAYER_NAME.Equals("Nothing") ? 0 : (1 << LayerMask.NameToLayer(ZWRITE_LAYER_NAME)));
            }
            // The depth camera starts inactive and is switched on only by OnQualityChanged at
            // High; SetRainCam later reparents it under the rain camera.
            if (null == depthCam)
            {
                GameObject go = new GameObject("MainDepthCamera");
                depthCam = go.AddComponent<Camera>();
                WeatherSystemGeneralInterface.SetDepthCaptureCamClearColor(depthCam);
                depthCam.clearFlags = CameraClearFlags.SolidColor;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.parent = transform;
                go.SetActive(false);
                depthCam.allowHDR = false; // fix depth garbage bug on ios renderdoc
                depthCam.allowMSAA = false;
                depthCam.useOcclusionCulling = false;
                depthCam.nearClipPlane = depthCamNear;
                depthCam.farClipPlane = depthCamFar;
                depthCam.cullingMask = 1 << LayerMask.NameToLayer(ZWRITE_LAYER_NAME);
            }

            // collect assets, unity has extension name sensitivity(should use Texture2D*, fail with Object)
            enabled = false;
            editorResPath = "rainy";
            assets = new KeyValuePair<string, Type>[]
            {
                new KeyValuePair<string, Type>("Textures/RainDiffuse.png", typeof(Texture2D)),
                new KeyValuePair<string, Type>("Models/DoubleCone.asset", typeof(Mesh)),
            };
            successCallback = (bool bLoadResSuc, UnityEngine.Object[] objs) =>
            {
                rainMat.SetTexture(UNIFORM_RAINTEX, objs[0] as Texture2D);
                MeshFilter mf = rainConeTrans.GetComponent<MeshFilter>();
                if (mf)
                {
                    mf.sharedMesh = objs[1] as Mesh;
                }
            };
        }
        private IEnumerator calcVelocityCo = null;
        /// <summary>
        /// Each pass samples the position, waits for the end of the frame, then divides the
        /// displacement by deltaTime. A zero deltaTime keeps the old velocity rather than dividing
        /// by zero. Without a rain camera it just waits a frame.
        /// </summary>
        IEnumerator CalcVelocity()
        {
            while (Application.isPlaying)
            {
                if (rainCam)
                {
                    prevPos = rainCam.transform.position;
                    yield return new WaitForEndOfFrame();
                    if (Time.deltaTime > 0f)
                        curVelocity = (prevPos - rainCam.transform.position) / Time.deltaTime;
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Runs each frame once a rain camera is set. It feeds the depth textures and clip ranges
        /// to the material, keeps the cone on the camera, adjusts speed and tilt from velocity,
        /// places the collision camera above the rain camera, and publishes its biased
        /// view-projection matrix.
        /// </summary>
        protected override void OnUpdate()
        {
            if (null == rainCam)
            {
                return;
            }

            if (null != depthCam)
            {
                if (null != rainCam)
                {
                    depthCam.fieldOfView = rainCam.fieldOfView;
                }
                depthCam.SetReplacementShader(depthCaptureShader, DEPTH_CAPTURE_SHADER_TAGS);
            }
            if (null != rainMat)
            {
                float mainNear = 0.0f;
                float mainFar = 0.0f;
                float auxNear = 0.0f;
                float auxFar = 0.0f;
                // A missing target texture, as at Low or Medium quality where OnQualityChanged
                // destroys it, leaves the near and far values at zero in _AuxCamParams.
                if (null != depthCam && null != depthCam.targetTexture)
                {
                    rainMat.SetTexture(UNIFORM_MAIN_DEPTH_MAP, depthCam.targetTexture);
                    mainNear = depthCam.nearClipPlane;
                    mainFar = depthCam.farClipPlane;
                }

                if (null != rainCollisionCam && null != rainCollisionCam.targetTexture)
                {
                    rainMat.SetTexture(UNIFORM_COLLISION_DPEHT_MAP, rainCollisionCam.targetTexture);
                    auxNear = rainCollisionCam.nearClipPlane;
                    auxFar = rainCollisionCam.farClipPlane;
                }
                // Packed as (depth cam near, far, collision cam near, far) so the shader can
                // interpret both depth maps.
                rainMat.SetVector(UNIFORM_AUX_CAM_PARAMS, new Vector4(mainNear, mainFar, auxNear, auxFar));
            }
            if (null != rainConeTrans)
            {
                Vector3 camPos = rainCam.transform.position;
                rainConeTrans.position = camPos;
                // Speed and tilt are adjusted only when movingRef is assigned. Otherwise the cone
                // keeps whatever rotation Apply gave it, and _RainSpeed is not written here.
                if (null != movingRef)
                {
                    Vector3 finalXZDir = cachedRainQuat * Vector3.down;
                    finalXZDir.Normalize();
                    Vector3 camFwd = movingRef.position;
                    Vector3 horDir = new Vector3(curVelocity.x, 0, curVelocity.z);
                    // Because curVelocity is reversed, a camera rising at 10 units/s gives
                    // cosAngle 10. Clamp(10+9, 9-20, 9+9) gives a fall speed of 18. Falling at 10
                    // units/s gives clamp(-1, -11, 18) = -1. Within ±4 the plain rainSpeed is
                    // used.
                    float cosAngle = -curVelocity.y;
                    float horLen = horDir.magnitude;
                    horDir.Normalize();
                    if (Mathf.Abs(cosAngle) > 4f)
                    {
                        float fallSpeedMod = Mathf.Clamp(cosAngle + rainSpeed, rainSpeed - MAX_FALLING_SPEED, rainSpeed + MAX_INITIAL_TAKEOFF_SPEED);
                        rainMat.SetFloat(UNIFORM_RAIN_SPEED, fallSpeedMod);
                    }
                    else
                    {
                        rainMat.SetFloat(UNIFORM_RAIN_SPEED, rainSpeed);
                    }
                    // Example: with tiltScale 0.2, a horizontal speed of 30 is clamped to 20,
                    // giving a 4-unit sideways part against 9 units along the base rain direction.
                    // The normalized sum becomes the cone's new down axis.
                    if (horLen > movingThreshhold)
                    {
                        Vector3 v = tiltScale * Mathf.Clamp(horLen, 0, MAX_MOVING_SPEED) * horDir + rainSpeed * finalXZDir;
                        v.Normalize();
                        Quaternion q = Quaternion.FromToRotation(Vector3.down, v);
                        rainConeTrans.rotation = q;
                    }
                    else
                    {
                        rainConeTrans.rotation = cachedRainQuat;
                    }
                }
            }
            // setup rain camera
            if (null != rainCollisionCamTrans && bControlRainCam)
            {
                Vector3 rainCamPos = rainCollisionCamTrans.position;
                Vector3 camPos = rainCamTrans.position;
                Vector3 fwdProj = rainCamTrans.forward;
                fwdProj.y = 0;
                // The collision camera sits rainCamFixedHeight (30) above the rain camera. With
                // near 1 and far 60 it captures roughly from 29 above to 30 below the camera's
                // height.
                rainCollisionCamTrans.position = new Vector3(camPos.x, camPos.y + rainCamFixedHeight, camPos.z);
                // setup view vector
                rainCollisionCamTrans.rotation = Quaternion.Euler(rainDir) * Quaternion.Euler(90, 0, 0);
            }
            if (null != rainCollisionCam)
            {
                Matrix4x4 viewMatrix = rainCollisionCam.worldToCameraMatrix;
                // GL.GetGPUProjectionMatrix adapts the projection to the current graphics API's
                // clip conventions before it is combined with the view matrix.
                Matrix4x4 projMatrix = GL.GetGPUProjectionMatrix(rainCollisionCam.projectionMatrix, false);
                rainCameraProjectionMatrix = projMatrix * viewMatrix;
                rainCollisionCam.SetReplacementShader(depthCaptureShader, DEPTH_CAPTURE_SHADER_TAGS);
                // The shader gets the bias-scaled matrix, while GetCameraProjectionMatrix returns
                // the unbiased product.
                rainMat.SetMatrix(UNIFORM_PROJ_MATRIX, matMul05Add05 * rainCameraProjectionMatrix);
            }
            // The UV-flip flag is pushed only on GPUs that WeatherSystemGeneralInterface does not
            // report as OpenGL-like.
            if (rainMat && !WeatherSystemGeneralInterface.IsOGLLikeGPU())
            {
                rainMat.SetFloat(UNIFORM_UV_FLIPPED, bFlipUVVertically ? 1 : 0);
            }
        }

        /// <summary>
        /// Replaces the camera's target texture. The old one is detached before DestroyImmediate so
        /// the camera never holds a destroyed texture. Width is aspect*scale rounded to nearest and
        /// height is scale floored; aspect 1.7778 with scale 540 gives 960x540.
        /// </summary>
        void RegenCamRT(Camera cam, string rtName, float aspect, float resolutionScale)
        {
            if (null == cam)
            {
                return;
            }

            if (cam.targetTexture != null)
            {
                RenderTexture rt = cam.targetTexture;
                cam.targetTexture = null;
                DestroyImmediate(rt);
            }
            RenderTexture newRT = new RenderTexture(Mathf.FloorToInt(aspect * resolutionScale + 0.5f),
                                                    Mathf.FloorToInt(resolutionScale),
                                                    RAIN_CAM_DEPTH_BITS, rainDepthRTFormat); // must be 16
            newRT.name = rtName;
            cam.targetTexture = newRT;
        }
        void DestroyCamRT(Camera cam)
        {
            if (cam && cam.targetTexture != null)
            {
                RenderTexture rt = cam.targetTexture;
                cam.targetTexture = null;
                DestroyImmediate(rt);
            }
        }

        /// <summary>
        /// Returns the collision camera's GPU projection times view matrix from the last OnUpdate,
        /// or identity before the first one.
        /// </summary>
        public Matrix4x4 GetCameraProjectionMatrix()
        {
            return rainCameraProjectionMatrix;
        }

        /// <summary>
        /// Binds the rain camera and makes the helper cameras follow it. Any later call that finds
        /// HDR or MSAA enabled turns bFlipUVVertically on, and this method never turns it back off.
        /// Depth 10 below the rain camera makes both helper cameras render before it each frame.
        /// </summary>
        public void SetRainCam(Camera cam)
        {
            rainCam = cam;
            if (rainCam)
            {
                bFlipUVVertically = rainCam.allowHDR || rainCam.allowMSAA || bFlipUVVertically;
                rainCamTrans = rainCam.transform;
                if (rainCollisionCam)
                {
                    rainCollisionCam.depth = rainCam.depth - 10;
                }
                if (depthCam)
                {
                    // The depth camera's near plane never drops below the rain camera's, and the
                    // attached camera shares its position, rotation and projection type.
                    depthCam.nearClipPlane = Mathf.Max(depthCam.nearClipPlane, rainCam.nearClipPlane);
                    depthCam.fieldOfView = rainCam.fieldOfView;
                    depthCam.orthographic = rainCam.orthographic;
                    depthCam.orthographicSize = rainCam.orthographicSize;
                    depthCam.depth = rainCam.depth - 10;
                    depthCam.transform.parent = rainCamTrans;
                    depthCam.transform.localPosition = Vector3.zero;
                    depthCam.transform.localRotation = Quaternion.identity;
                    WeatherSystemGeneralInterface.SetDepthCaptureCamClearColor(depthCam);
                    depthCam.cullingMask = ZWRITE_LAYER_NAME.Equals("Everything") ? -1 : (ZWRITE_LAYER_NAME.Equals("Nothing") ? 0 : (1 << LayerMask.NameToLayer(ZWRITE_LAYER_NAME)));
                }
            }
        }
        /// <summary>
        /// Collects the GameObject of every Renderer under each RainOccluder's parent, siblings
        /// included. Occluders without a parent add nothing.
        /// </summary>
        List<GameObject> GetZWriteObjects()
        {
            RainOccluder[] occluders = GameObject.FindObjectsOfType<RainOccluder>();
            List<GameObject> rets = new List<GameObject>(occluders.Length);
            int cnt = occluders.Length;
            if (occluders != null && cnt > 0)
            {
                for (int i = 0; i < cnt; ++i)
                {
                    Transform parent = occluders[i].gameObject.transform.parent;
                    if (parent)
                    {
                        Renderer[] renderers = parent.GetComponentsInChildren<Renderer>();
                        if (renderers != null)
                        {
                            foreach (Renderer r in renderers)
                            {
                                rets.Add(r.gameObject);
                            }
                        }
                    }
                }
            }
            return rets;
        }
        /// <summary>
        /// Camera.onPreCull hook that acts only for the collision and depth cameras. It records
        /// each occluder renderer's layer and moves the renderer to ZWrite, the only layer those
        /// cameras cull in.
        /// </summary>
        void PreSwitchLayer(Camera c)
        {
            if (null != go2layer && null != zwriteObjects && zwriteObjects.Count > 0)
            {
                if (c == rainCollisionCam || c == depthCam)
                {
                    foreach (GameObject go in zwriteObjects)
                    {
                        if (!go2layer.ContainsKey(go))
                        {
                            go2layer.Add(go, go.layer);
                        }
                        else
                        {
                            go2layer[go] = go.layer;
                        }
                        go.layer = LayerMask.NameToLayer(ZWRITE_LAYER_NAME);
                    }
                }
            }
        }
        /// <summary>
        /// Camera.onPostRender counterpart: for the same two cameras it restores every recorded
        /// layer, so the main camera still sees the objects on their own layers.
        /// </summary>
        void PostSwitchLayer(Camera c)
        {
            if (null != go2layer && null != zwriteObjects && zwriteObjects.Count > 0)
            {
                if (c == rainCollisionCam || c == depthCam)
                {
                    foreach (GameObject go in zwriteObjects)
                    {
                        if (go2layer.ContainsKey(go))
                        {
                            go.layer = go2layer[go];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The render textures are released before their cameras' GameObjects are destroyed. The
        /// material is destroyed with Destroy, the others immediately.
        /// </summary>
        public void OnDestroy()
        {
            DestroyCamRT(rainCollisionCam);
            DestroyCamRT(depthCam);
            if (rainCollisionCam)
            {
                GameObject.DestroyImmediate(rainCollisionCam.gameObject);
            }
            rainCollisionCam = null;
            if (rainConeTrans)
            {
                GameObject.DestroyImmediate(rainConeTrans.gameObject);
            }
            rainConeTrans = null;
            if (depthCam)
            {
                GameObject.DestroyImmediate(depthCam.gameObject);
            }
            depthCam = null;
            if (rainMat)
            {
                Destroy(rainMat);
            }
            rainMat = null;
        }

        /// <summary>
        /// The cached enumerator is reused, so re-enabling resumes the same velocity loop instead
        /// of making a new one. The layer-switch hooks and occluder list are set up only at High
        /// quality, as quality stands when the component is enabled.
        /// </summary>
        public void OnEnable()
        {
            SetRainCam(rainCam);
            OnQualityChanged(quality);
            if (null == calcVelocityCo)
            {
                calcVelocityCo = CalcVelocity();
            }
            StartCoroutine(calcVelocityCo);
            if (quality == Quality.High)
            {
                zwriteObjects = GetZWriteObjects();
                go2layer.Clear();
                Camera.onPreCull += PreSwitchLayer;
                Camera.onPostRender += PostSwitchLayer;
            }
        }
        public void OnDisable()
        {
            // A non-null zwriteObjects marks that OnEnable registered the hooks. Layers are
            // restored before unhooking so no object is left on ZWrite.
            if (null != zwriteObjects)
            {
                PostSwitchLayer(rainCollisionCam);
                Camera.onPreCull -= PreSwitchLayer;
                Camera.onPostRender -= PostSwitchLayer;
            }
            if (null != calcVelocityCo)
            {
                StopCoroutine(calcVelocityCo);
            }
            if (null != rainConeTrans)
            {
                rainConeTrans.gameObject.SetActive(false);
            }
            if (null != rainCollisionCam)
            {
                rainCollisionCam.gameObject.SetActive(false);
            }
            if (null != depthCam)
            {
                depthCam.gameObject.SetActive(false);
            }

            // Resets the material's collision and depth inputs so the shader stops sampling
            // textures that may be destroyed.
            if (rainMat)
            {
                rainMat.SetMatrix(UNIFORM_PROJ_MATRIX, Matrix4x4.identity);
                rainMat.SetTexture(UNIFORM_COLLISION_DPEHT_MAP, null);
                rainMat.SetTexture(UNIFORM_MAIN_DEPTH_MAP, null);
            }
            if (null != go2layer)
            {
                go2layer.Clear();
            }
            zwriteObjects = null;
        }

        /// <summary>
        /// Low and Medium cap the rain shader at LOD 100, keep the cone, and free the helper
        /// cameras' textures while deactivating them. High allows LOD 500, activates everything and
        /// rebuilds both textures.
        /// </summary>
        protected override void OnQualityChanged(Quality q)
        {
            switch (q)
            {
                case Quality.Low:
                case Quality.Medium:
                    Material mat = rainMat;
                    if (mat && mat.shader)
                    {
                        mat.shader.maximumLOD = 100;
                    }

                    if (null != rainConeTrans)
                    {
                        rainConeTrans.gameObject.SetActive(true);
                    }

                    if (null != rainCollisionCam)
                    {
                        DestroyCamRT(rainCollisionCam);
                        rainCollisionCam.gameObject.SetActive(false);
                    }
                    if (null != depthCam)
                    {
                        DestroyCamRT(depthCam);
                        depthCam.gameObject.SetActive(false);
                    }
                    break;
                case Quality.High:
                    Material mat2 = rainMat;
                    if (mat2 && mat2.shader)
                    {
                        mat2.shader.maximumLOD = 500;
                    }

                    if (null != rainConeTrans)
                    {
                        rainConeTrans.gameObject.SetActive(true);
                    }
                    if (null != rainCollisionCam)
                    {
                        rainCollisionCam.gameObject.SetActive(true);
                    }
                    if (null != depthCam)
                    {
                        depthCam.gameObject.SetActive(true);
                    }
                    RegenCamRT(rainCollisionCam, UNIFORM_COLLISION_DPEHT_MAP, visibleRange.x / visibleRange.y, resolutionScale);
                    int width = Screen.width;
                    int height = Screen.height;
                    // Width and height are swapped in portrait so the depth texture is always
                    // landscape. A 1080x1920 screen is treated as 1920x1080; with height*0.5 as
                    // scale the result is 960x540.
                    if (height > width)
                    {
                        int tmpWidth = width;
                        width = height;
                        height = tmpWidth;
                    }
                    RegenCamRT(depthCam, UNIFORM_MAIN_DEPTH_MAP, width * (1.0f / height), height * 0.5f);
                    break;
            }
        }

        /// <summary>
        /// Sets base speed, threshold, direction and the four texture layers. rainDirX and rainDirZ
        /// are scaled by 90 into degrees, so 1 tilts the rain 90 degrees about that axis. The
        /// direction is stored only if the cone exists.
        /// </summary>
        public void Apply(Color rainColor, float rainSpeed, float rainDirX, float rainDirZ,
                          float layer1SpeedX, float layer1SpeedY, float layer1TilingU, float layer1TilingV, float layer1Brightness, float layer1CoveredDistance, float layer1CutOff,
                          float layer2SpeedX, float layer2SpeedY, float layer2TilingU, float layer2TilingV, float layer2Brightness, float layer2CoveredDistance, float layer2CutOff,
                          float layer3SpeedX, float layer3SpeedY, float layer3TilingU, float layer3TilingV, float layer3Brightness, float layer3CoveredDistance, float layer3CutOff,
                          float layer4SpeedX, float layer4SpeedY, float layer4TilingU, float layer4TilingV, float layer4Brightness, float layer4CoveredDistance, float layer4CutOff,
                          float movingThreshhold
                         )
        {
            this.movingThreshhold = movingThreshhold;
            this.rainSpeed = rainSpeed;
            if (rainConeTrans)
            {
                cachedRainQuat = Quaternion.Euler(rainDirX * 90, 0, rainDirZ * 90);
                rainConeTrans.rotation = cachedRainQuat;
            }
            if (rainMat)
            {
                // Each layer packs (speedX, speedY, brightness, coveredDistance) into its params
                // vector and (tilingU, tilingV, 0, 0) into its ST vector. The four cutoffs go into
                // one vector, one component per layer.
                Vector4 rainLayerParams1 = new Vector4(layer1SpeedX, layer1SpeedY, layer1Brightness, layer1CoveredDistance);
                Vector4 rainLayerTile1 = new Vector4(layer1TilingU, layer1TilingV, 0, 0);
                Vector4 rainLayerParams2 = new Vector4(layer2SpeedX, layer2SpeedY, layer2Brightness, layer2CoveredDistance);
                Vector4 rainLayerTile2 = new Vector4(layer2TilingU, layer2TilingV, 0, 0);
                Vector4 rainLayerParams3 = new Vector4(layer3SpeedX, layer3SpeedY, layer3Brightness, layer3CoveredDistance);
                Vector4 rainLayerTile3 = new Vector4(layer3TilingU, layer3TilingV, 0, 0);
                Vector4 rainLayerParams4 = new Vector4(layer4SpeedX, layer4SpeedY, layer4Brightness, layer4CoveredDistance);
                Vector4 rainLayerTile4 = new Vector4(layer4TilingU, layer4TilingV, 0, 0);
                Vector4 cutoffs = new Vector4(layer1CutOff, layer2CutOff, layer3CutOff, layer4CutOff);
                rainMat.SetVector(UNIFORM_LAYER_PARAMS[0], rainLayerParams1);
                rainMat.SetVector(UNIFORM_LAYER_ST[0], rainLayerTile1);
                rainMat.SetVector(UNIFORM_LAYER_PARAMS[1], rainLayerParams2);
                rainMat.SetVector(UNIFORM_LAYER_ST[1], rainLayerTile2);
                rainMat.SetVector(UNIFORM_LAYER_PARAMS[2], rainLayerParams3);
                rainMat.SetVector(UNIFORM_LAYER_ST[2], rainLayerTile3);
                rainMat.SetVector(UNIFORM_LAYER_PARAMS[3], rainLayerParams4);
                rainMat.SetVector(UNIFORM_LAYER_ST[3], rainLayerTile4);
                rainMat.SetVector(UNIFORM_COLOR_CUTOFF, cutoffs);
                rainMat.SetColor(UNIFORM_RAIN_COLOR, rainColor);
            }
        }

        /// <summary>
        /// Runs as a coroutine on this component, so disabling the component also stops the tween
        /// and its callback.
        /// </summary>
        public void TweenRainColor(Color from, Color to, float duration, TweenType tweenType, Action callback = null)
        {
            StartCoroutine(TweenRainColorThread(from, to, duration, tweenType, callback));
        }
        IEnumerator TweenRainColorThread(Color from, Color to, float duration, TweenType tweenType, Action callback)
        {
            float accumulation = 0f;
            // Steps once per frame, easing t from 0 toward 1 through Tween.tweenTo. With duration
            // 1 at 60 fps it runs about 61 frames, then writes the exact target color before
            // calling back.
            while (accumulation <= duration)
            {
                float t = Tween.tweenTo(accumulation / duration, tweenType);
                float r = Mathf.Lerp(from.r, to.r, t);
                float g = Mathf.Lerp(from.g, to.g, t);
                float b = Mathf.Lerp(from.b, to.b, t);
                float a = Mathf.Lerp(from.a, to.a, t);
                if (null != rainMat)
                {
                    rainMat.SetColor(UNIFORM_RAIN_COLOR, new Color(r, g, b, a));
                }
                accumulation += Time.deltaTime;
                yield return null;
            }
            if (null != rainMat) rainMat.SetColor(UNIFORM_RAIN_COLOR, to);
            if (null != callback)
            {
                callback();
            }
            yield break;
        }
    }
}
