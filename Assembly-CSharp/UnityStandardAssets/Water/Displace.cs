/*
 * Mirrors the component's enabled state into the global WATER_VERTEX_DISPLACEMENT_ON and _OFF
 * shader keywords, always enabling one of the pair and disabling the other.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(WaterBase))]
    public class Displace : MonoBehaviour
    {
        public void Awake()
        {
            // Applies the current state once at load, so the keywords are correct even when the
            // component starts disabled.
            if (enabled)
                OnEnable();
            else
                OnDisable();
        }
        public void OnEnable()
        {
            Shader.EnableKeyword("WATER_VERTEX_DISPLACEMENT_ON");
            Shader.DisableKeyword("WATER_VERTEX_DISPLACEMENT_OFF");
        }
        public void OnDisable()
        {
            Shader.EnableKeyword("WATER_VERTEX_DISPLACEMENT_OFF");
            Shader.DisableKeyword("WATER_VERTEX_DISPLACEMENT_ON");
        }
    }
}
