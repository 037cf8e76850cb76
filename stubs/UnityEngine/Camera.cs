// Stand-in of UnityEngine.Camera (with Ray and the camera enums): holds its settings, computes its
// projections, and is "rendered" by EngineHost each frame by sending the render messages and
// callbacks; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public struct Ray
    {
        public Vector3 origin;
        Vector3 m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + m_Direction * distance; }
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        /// <summary>
        /// In this stub this is fixed at Mono, even during a render; in Unity it reports the eye
        /// currently being rendered.
        /// </summary>
        public MonoOrStereoscopicEye stereoActiveEye { get { return MonoOrStereoscopicEye.Mono; } }

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        static readonly List<Camera> s_Enabled = new List<Camera>();

        static Camera()
        {
            EngineHost.RenderCameras += RenderAll;
        }

        public static Camera current { get; private set; }

        public static Camera main
        {
            get
            {
                foreach (var c in s_Enabled) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;
        public RenderBuffer activeColorBuffer { get; private set; }
        public RenderBuffer activeDepthBuffer { get; private set; }
        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { activeColorBuffer = colorBuffer; activeDepthBuffer = depthBuffer; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool forceIntoRenderTexture { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        Matrix4x4? m_Projection;

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        /// <summary>
        /// The setter has an empty body, so an assigned aspect is dropped and the value always
        /// follows pixelRect. In Unity, setting aspect overrides it until ResetAspect is called.
        /// </summary>
        public float aspect { get { var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } set { } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                if (orthographic)
                    return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_Projection = value; }
        }

        readonly Dictionary<Rendering.CameraEvent, List<Rendering.CommandBuffer>> m_Buffers = new Dictionary<Rendering.CameraEvent, List<Rendering.CommandBuffer>>();

        public int commandBufferCount { get { int n = 0; foreach (var l in m_Buffers.Values) n += l.Count; return n; } }

        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer)
        {
            List<Rendering.CommandBuffer> list;
            if (!m_Buffers.TryGetValue(evt, out list)) m_Buffers[evt] = list = new List<Rendering.CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer)
        {
            List<Rendering.CommandBuffer> list;
            if (m_Buffers.TryGetValue(evt, out list)) list.RemoveAll(b => b == buffer);
        }

        public void RemoveAllCommandBuffers() { m_Buffers.Clear(); }

        public Rendering.CommandBuffer[] GetCommandBuffers(Rendering.CameraEvent evt)
        {
            List<Rendering.CommandBuffer> list;
            return m_Buffers.TryGetValue(evt, out list) ? list.ToArray() : new Rendering.CommandBuffer[0];
        }

        /// <summary>
        /// This stub has an empty body, so the camera keeps no replacement shader. In Unity, the
        /// camera then renders with that shader.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint(position);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float z = position.z;
            var near = inv.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, -1f));
            var far = inv.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 1f));
            var dir = far - near;
            var camPos = transform.position;
            float along = Vector3.Dot(dir, transform.forward);
            if (orthographic)
                return near + dir * ((z - nearClipPlane) / (farClipPlane - nearClipPlane));
            var ray = (near - camPos);
            float d = Vector3.Dot(ray, transform.forward);
            return d == 0f || along == 0f ? camPos : camPos + ray * (z / d);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        /// <summary>Sends the render messages to this camera's components, as a render would.</summary>
        public void Render()
        {
            // Unlike a Unity render, no OnRenderImage or OnRenderObject message is sent here.
            // Command buffers added with AddCommandBuffer are never run; only the three pre-cull,
            // pre-render and post-render steps happen, each message before its static callback.
            var previous = current;
            current = this;
            gameObject.SendMessage("OnPreCull", SendMessageOptions.DontRequireReceiver);
            if (onPreCull != null) onPreCull(this);
            gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
            if (onPreRender != null) onPreRender(this);
            gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
            if (onPostRender != null) onPostRender(this);
            current = previous;
        }

        internal override void OnBecameEnabled()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
            base.OnBecameEnabled();
        }

        internal override void OnBecameDisabled()
        {
            s_Enabled.Remove(this);
            base.OnBecameDisabled();
        }

        static void RenderAll()
        {
            s_Enabled.RemoveAll(c => c == null);
            var cams = s_Enabled.FindAll(c => c.isActiveAndEnabled);
            cams.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var c in cams) if (c != null && c.isActiveAndEnabled) c.Render();
        }
    }
}
