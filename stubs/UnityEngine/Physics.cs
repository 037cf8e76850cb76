// Stand-in of UnityEngine.Physics: there is no physics world behind it, so no ray hits anything.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return null; } }
        public Transform transform { get { return null; } }
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return new RaycastHit[0]; }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };
        public static Display main { get { return displays[0]; } }

        int m_SystemWidth = -1, m_SystemHeight = -1;

        /// <summary>The display's size; it follows the screen unless the host or a test sets it.</summary>
        public int systemWidth { get { return m_SystemWidth >= 0 ? m_SystemWidth : Screen.width; } set { m_SystemWidth = value; } }
        public int systemHeight { get { return m_SystemHeight >= 0 ? m_SystemHeight : Screen.height; } set { m_SystemHeight = value; } }
        public int renderingWidth { get { return systemWidth; } }
        public int renderingHeight { get { return systemHeight; } }
    }

    public static class GL
    {
        /// <summary>The projection as the GPU uses it: OpenGL-like devices take it as it is; the others map depth to 1 (near) .. 0 (far) and, into a texture, flip y.</summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            var t = SystemInfo.graphicsDeviceType;
            if (t == Rendering.GraphicsDeviceType.OpenGLES2 || t == Rendering.GraphicsDeviceType.OpenGLES3 || t == Rendering.GraphicsDeviceType.OpenGLCore)
                return proj;
            var remap = Matrix4x4.identity;
            remap.m22 = -0.5f;
            remap.m23 = 0.5f;
            if (renderIntoTexture) remap.m11 = -1f;
            return remap * proj;
        }

        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    // The game imports this namespace; nothing in it is called.
    internal static class NamespaceMarker { }
}
