/*
 * Drives custom shader lighting through global shader properties. Each enabled QLight registers
 * with the QLightManager singleton, which sorts lights into a directional list and a point list by
 * their current type. It then uploads the light count, linear colors and directions or positions
 * as four-slot vector arrays. Property setters and per-frame change checks in QLight call back
 * into the manager so the globals follow edits and movement. A static quality level caps how many
 * lights the count uniform exposes, and at level 0 it lets a light marked LowProfilerLight take
 * the first directional slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class QLight : MonoBehaviour
{
    public enum QLightType
    {
        Directional,
        Point
    }

    [SerializeField]
    private QLightType lightType;
    public QLightType LightType
    {
        get => lightType;
        set
        {
            lightType = value;
            // Init rebuilds both lists by re-adding every light, so a light changing type moves to
            // the list for its new type.
            QLightManager.Instance.Init();
        }
    }

    [SerializeField]
    private Color mColor = Color.white;
    public Color Color
    {
        get => mColor;
        set
        {
            mColor = value;
            QLightManager.Instance.SetLightColor();
        }
    }

    [SerializeField]
    private float mIntensity = 1;
    public float Intensity
    {
        get => mIntensity;
        set
        {
            mIntensity = value;
            QLightManager.Instance.SetLightColor();
        }
    }

    [SerializeField]
    private float mRange = 10;

    public float Range
    {
        get => mRange;
        set
        {
            mRange = value;
            QLightManager.Instance.SetLightDir();
        }
    }

    [SerializeField]
    private Vector3 mDir;

    public Vector3 LDir
    {
        get => mDir;
        set
        {
            mDir = value;

            QLightManager.Instance.SetLightDir();
        }
    }

    [SerializeField]
    private bool mLowProfilerLight;

    public bool LowProfilerLight
    {
        get => mLowProfilerLight;
        set
        {
            mLowProfilerLight = value;
            // Reset rather than only colors, because this flag changes what SetLightColor and
            // SetLightDir write to slot 0 at level 0.
            QLightManager.Instance.Reset();
        }
    }

    #region PRIVATE_MEM

    Color lastColor;
    float lastIntensity;
    Quaternion lastRotation;
    Vector3 lastPosition;
    float lastRange;

    #endregion

    /// <summary>
    /// Directional lights are checked only for rotation, since only their forward vector is
    /// uploaded. Point lights are checked for position and range, which fill their slot.
    /// </summary>
    private void Update()
    {
        if (lastColor != mColor || lastIntensity != mIntensity)
        {
            QLightManager.Instance.SetLightColor();
        }

        if (lightType == QLightType.Directional)
        {
            if (lastRotation != transform.rotation)
            {
                QLightManager.Instance.SetLightDir();
                lastRotation = transform.rotation;
            }
        }
        else
        {
            if (lastRange != mRange || lastPosition != transform.position)
            {
                QLightManager.Instance.SetLightDir();
                lastPosition = transform.position;
                lastRange = mRange;
            }
        }
    }

    private void OnEnable()
    {
        // Going through Instance creates the manager on first use if none exists in the scene.
        QLightManager.Instance.AddLight(this);
    }

    private void OnDisable()
    {
        QLightManager.Instance.RemoveLight(this);
    }
}

public class QLightManager : MonoBehaviour
{
    public static int MaxDirectLight   = 4;
    public static int MaxPointLight    = 4;
    private static int profilerLevel = 2;

    private static QLightManager mInstance;

    /// <summary>
    /// Finds an existing manager or creates a GameObject holding one, and runs Init once on it so
    /// the arrays exist before any light is added.
    /// </summary>
    public static QLightManager Instance
    {
        get
        {
            if (!mInstance)
            {
                mInstance = FindObjectOfType<QLightManager>();
                if (!mInstance)
                {
                    var go = new GameObject("LightManager");
                    mInstance = go.AddComponent<QLightManager>();
                }
                mInstance.Init();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Level 0 caps each light kind at 1, level 1 at 2, and any other value at 4. The running
    /// manager is then refreshed so the new caps reach the shader.
    /// </summary>
    public static void SetLevel(int level)
    {
        profilerLevel = level;
        switch (level)
        {
            case 0:
                MaxDirectLight = 1;
                MaxPointLight = 1;
                break;

            case 1:
                MaxDirectLight = 2;
                MaxPointLight = 2;
                break;

            default:
                MaxDirectLight = 4;
                MaxPointLight = 4;
                break;
        }

        if (mInstance != null)
        {
            mInstance.Reset();
        }
    }

    public List<QLight> lights      = new List<QLight>();
    public List<QLight> pointLights = new List<QLight>();

    /// <summary>
    /// Always four slots, whatever the caps; the count uniforms tell the shader how many to read.
    /// </summary>
    public Vector4[] lightColors;
    public Vector4[] lightDirs;

    public Vector4[] pointLightColors;
    public Vector4[] pointLightDirs;

    public void Init()
    {
        lightDirs   = new Vector4[4];
        lightColors = new Vector4[4];

        pointLightColors = new Vector4[4];
        pointLightDirs   = new Vector4[4];

        // Collects child QLights plus the lights already registered, then re-adds them through
        // AddLight, which skips duplicates. Each AddLight also triggers a full Reset.
        var qLights = new List<QLight>(transform.GetComponentsInChildren<QLight>());
        qLights.AddRange(lights);
        qLights.AddRange(pointLights);

        lights.Clear();
        pointLights.Clear();
        foreach (var light in qLights)
        {
            AddLight(light);
        }
    }

    public void Reset()
    {
        SetLightNumber();
        SetLightColor();
        SetLightDir();
    }

    public void AddLight(QLight light)
    {
        if (light.LightType == QLight.QLightType.Directional)
        {
            if (!lights.Contains(light))
            {
                lights.Add(light);
            }
        }
        else if (light.LightType == QLight.QLightType.Point)
        {
            if (!pointLights.Contains(light))
            {
                pointLights.Add(light);
            }
        }
        // Reset runs even when the light was already registered or of neither kind.
        Reset();
    }

    public void RemoveLight(QLight light)
    {
        if (light.LightType == QLight.QLightType.Directional)
        {
            if (lights.Contains(light))
            {
                lights.Remove(light);
            }
        }
        else if (light.LightType == QLight.QLightType.Point)
        {
            if (pointLights.Contains(light))
            {
                pointLights.Remove(light);
            }
        }
        Reset();
    }

    public void SetLightNumber()
    {
        // Uploads each list's size clamped to its cap; for example 3 directional lights at level 1
        // give QLightNum 2.
        Shader.SetGlobalInt("QLightNum", lights.Count > MaxDirectLight ? MaxDirectLight : lights.Count);
        Shader.SetGlobalInt("QPointLightNum", pointLights.Count > MaxPointLight ? MaxPointLight : pointLights.Count);
    }

    public void SetLightColor()
    {
        for (int i = 0; i < 4; i++)
            lightColors[i] = Vector4.zero;

        for (int i = 0; i < lights.Count; ++i)
        {
            // At level 0 the first low-profile light overwrites slot 0 and stops the loop. With
            // lights [A, B(low)], A is written to slot 0 and then replaced by B. With the count
            // capped at 1, the shader sees only B.
            if (profilerLevel == 0 && lights[i].LowProfilerLight)
            {
                var v = GammaToLinearSpace(lights[i].Color * lights[i].Intensity);
                lightColors[0] = new Vector4(v.r, v.g, v.b, 1.0f);
                break;
            }
            // Slots past index 3 are dropped, since the arrays hold four entries.
            if (i > 3)
            {
                break;
            }
            var vv = GammaToLinearSpace(lights[i].Color * lights[i].Intensity);
            lightColors[i] = new Vector4(vv.r, vv.g, vv.b, 1.0f);
        }
        Shader.SetGlobalVectorArray("QLightColor", lightColors);

        for (int i = 0; i < 4; i++)
            pointLightColors[i] = Vector4.zero;

        for (int i = 0; i < pointLights.Count; i++)
        {
            if (i > 3)
            {
                break;
            }
            var v = GammaToLinearSpace(pointLights[i].Color * pointLights[i].Intensity);
            pointLightColors[i] = new Vector4(v.r, v.g, v.b, 1.0f);
        }
        Shader.SetGlobalVectorArray("QPointLightColor", pointLightColors);
    }

    /// <summary>
    /// Applies the same cubic polynomial to each channel and leaves alpha as is; a channel of 0
    /// stays 0 and a channel of 1 maps to about 1.
    /// </summary>
    public Color GammaToLinearSpace(Color color)
    {
        color.r = color.r * (color.r * (color.r * 0.305306011f + 0.6821711f) + 0.01252288f);
        color.g = color.g * (color.g * (color.g * 0.305306011f + 0.6821711f) + 0.01252288f);
        color.b = color.b * (color.b * (color.b * 0.305306011f + 0.6821711f) + 0.01252288f);
        return color;
    }

    public void SetLightDir()
    {
        for (int i = 0; i < 4; i++)
            lightDirs[i] = Vector4.zero;

        for (int i = 0; i < lights.Count; ++i)
        {
            if (profilerLevel == 0 && lights[i].LowProfilerLight)
            {
                // Stores the direction toward the light, the negated forward vector, with w left
                // at 0.
                lightDirs[0] = -lights[i].transform.forward;
                break;
            }
            if (i > 3)
            {
                break;
            }
            lightDirs[i] = -lights[i].transform.forward;
        }
        Shader.SetGlobalVectorArray("QLightDir", lightDirs);

        for (int i = 0; i < 4; i++)
            pointLightDirs[i] = Vector4.zero;

        for (int i = 0; i < pointLights.Count; ++i)
        {
            if (i > 3)
            {
                break;
            }
            var ptLight = pointLights[i];
            var ptLightPos = ptLight.transform.position;
            // Point lights pack world position into xyz and Range into w.
            pointLightDirs[i] = new Vector4(ptLightPos.x, ptLightPos.y, ptLightPos.z, ptLight.Range);
        }
        Shader.SetGlobalVectorArray("QPointLightDir", pointLightDirs);
    }
}
