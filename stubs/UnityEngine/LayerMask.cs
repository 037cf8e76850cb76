// Stand-in of UnityEngine.LayerMask, with Unity's built-in layers and the project's own layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        /// <summary>
        /// Layer names here are fixed in this table, while Unity reads them from the project's
        /// layer settings.
        /// </summary>
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water"; s_Names[5] = "UI";
            s_Names[8] = "ZWrite"; s_Names[9] = "PostProcess"; s_Names[10] = "Terrain"; s_Names[11] = "Collider";
            s_Names[12] = "Building"; s_Names[13] = "SeneItem"; s_Names[14] = "Plants"; s_Names[15] = "Mountain";
        }

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
            return mask;
        }
    }
}
