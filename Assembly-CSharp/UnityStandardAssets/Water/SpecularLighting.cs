/*
 * Every frame, copies the forward direction of specularLight into the water's shared material as
 * _WorldLightDir, which affects every object that uses that material.
 */
using UnityEngine;


namespace UnityStandardAssets.Water
{
    [RequireComponent(typeof(WaterBase))]
    [ExecuteInEditMode]
    public class SpecularLighting : MonoBehaviour
    {
        public Transform specularLight;

        WaterBase m_WaterBase;

        public void Start()
        {
            m_WaterBase = (WaterBase)gameObject.GetComponent(typeof(WaterBase));
        }

        public void Update()
        {
            // Fetches the WaterBase again whenever the cached reference is missing or destroyed.
            if (!m_WaterBase)
            {
                m_WaterBase = (WaterBase)gameObject.GetComponent(typeof(WaterBase));
            }

            if (specularLight && m_WaterBase.sharedMaterial)
                m_WaterBase.sharedMaterial.SetVector("_WorldLightDir", specularLight.transform.forward);
        }
    }
}
