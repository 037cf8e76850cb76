// Stand-in of UnityEngine.CullingGroup: after each frame's LateUpdate it tests its bounding spheres
// against the target camera's frustum and the distance bands from the reference point, and reports
// the changes through onStateChanged.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
        public BoundingSphere(Vector4 packedSphere) { position = packedSphere; radius = packedSphere.w; }
    }

    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public bool wasVisible { get; internal set; }
        public int currentDistance { get; internal set; }
        public int previousDistance { get; internal set; }
        public bool hasBecomeVisible { get { return isVisible && !wasVisible; } }
        public bool hasBecomeInvisible { get { return !isVisible && wasVisible; } }
    }

    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        static readonly List<CullingGroup> s_Groups = new List<CullingGroup>();

        BoundingSphere[] m_Spheres = new BoundingSphere[0];
        int m_Count;
        float[] m_Distances = new float[0];
        Transform m_Reference;
        Vector3 m_ReferencePoint;
        bool[] m_Visible = new bool[0];
        int[] m_Band = new int[0];

        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;

        static CullingGroup()
        {
            EngineHost.RenderCameras += UpdateAll;
        }

        public CullingGroup() { s_Groups.Add(this); }

        public void Dispose() { s_Groups.Remove(this); onStateChanged = null; }

        public void SetBoundingSpheres(BoundingSphere[] array) { m_Spheres = array ?? new BoundingSphere[0]; Resize(); }
        public void SetBoundingSphereCount(int count) { m_Count = count; Resize(); }
        public void SetBoundingDistances(float[] distances) { m_Distances = distances == null ? new float[0] : (float[])distances.Clone(); }
        public void SetDistanceReferencePoint(Transform transform) { m_Reference = transform; }
        public void SetDistanceReferencePoint(Vector3 point) { m_Reference = null; m_ReferencePoint = point; }

        void Resize()
        {
            int n = Math.Min(m_Count, m_Spheres.Length);
            if (m_Visible.Length == n) return;
            var vis = new bool[n];
            var band = new int[n];
            for (int i = 0; i < n; i++)
            {
                vis[i] = i < m_Visible.Length && m_Visible[i];
                band[i] = i < m_Band.Length ? m_Band[i] : m_Distances.Length;
            }
            m_Visible = vis;
            m_Band = band;
        }

        static void UpdateAll()
        {
            foreach (var g in s_Groups.ToArray()) g.Update();
        }

        void Update()
        {
            if (!enabled) return;
            Resize();
            var cam = targetCamera;
            Vector4[] planes = cam != null ? FrustumPlanes(cam.projectionMatrix * cam.worldToCameraMatrix) : null;
            var reference = m_Reference != null ? m_Reference.position : m_ReferencePoint;
            for (int i = 0; i < m_Visible.Length; i++)
            {
                var s = m_Spheres[i];
                // Visibility here is the frustum test alone, so a sphere hidden behind occluders
                // still counts as visible; Unity's CullingGroup also applies static occlusion
                // culling.
                bool visible = planes != null && cam.isActiveAndEnabled && InFrustum(planes, s);
                float distance = Mathf.Max(0f, Vector3.Distance(reference, s.position) - s.radius);
                int band = m_Distances.Length;
                for (int d = 0; d < m_Distances.Length; d++)
                    if (distance < m_Distances[d]) { band = d; break; }
                if (visible == m_Visible[i] && band == m_Band[i]) continue;
                var evt = new CullingGroupEvent { index = i, isVisible = visible, wasVisible = m_Visible[i], currentDistance = band, previousDistance = m_Band[i] };
                m_Visible[i] = visible;
                m_Band[i] = band;
                if (onStateChanged != null) onStateChanged(evt);
            }
        }

        static Vector4[] FrustumPlanes(Matrix4x4 m)
        {
            var r0 = m.GetRow(0); var r1 = m.GetRow(1); var r2 = m.GetRow(2); var r3 = m.GetRow(3);
            return new[] { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
        }

        static bool InFrustum(Vector4[] planes, BoundingSphere s)
        {
            foreach (var p in planes)
            {
                var n = new Vector3(p.x, p.y, p.z);
                float len = n.magnitude;
                if (len == 0f) continue;
                if ((Vector3.Dot(n, s.position) + p.w) / len < -s.radius) return false;
            }
            return true;
        }
    }
}
