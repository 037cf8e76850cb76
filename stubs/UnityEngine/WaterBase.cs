// Stand-in of Unity's Standard Assets water base: the water's shared material.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public enum WaterQuality { High = 2, Medium = 1, Low = 0 }

    [ExecuteInEditMode]
    public class WaterBase : MonoBehaviour
    {
        public Material sharedMaterial;
        public WaterQuality waterQuality = WaterQuality.High;
        public bool edgeBlend = true;
    }
}
