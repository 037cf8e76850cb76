// Stand-in of Unity's Standard Assets water base: the water's shared material.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
    public class WaterBase : MonoBehaviour
    {
        public Material sharedMaterial;
    }
}
