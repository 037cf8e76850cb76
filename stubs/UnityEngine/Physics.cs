// Stand-in of UnityEngine.Physics and RaycastHit: there is no physics world behind it, so no ray hits
// anything. Also Rigidbody (settings only), Display (the screen's size unless set), GL's GPU
// projection matrix, and the post-processing namespace the game imports.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };

        int m_SystemWidth = -1, m_SystemHeight = -1;

        /// <summary>The display's size; it follows the screen unless the host or a test sets it.</summary>
        public int systemWidth { get { return m_SystemWidth >= 0 ? m_SystemWidth : Screen.width; } set { m_SystemWidth = value; } }
        public int systemHeight { get { return m_SystemHeight >= 0 ? m_SystemHeight : Screen.height; } set { m_SystemHeight = value; } }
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
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    // The game imports this namespace; nothing in it is called.
    internal static class NamespaceMarker { }
}
