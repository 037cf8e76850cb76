using UnityEngine;

/// <summary>
/// Turns a trilight gradient ambient (sky above, equator at the horizon, ground below) into the
/// seven spherical-harmonics vectors of the diffuse light it gives, in the layout the shaders
/// evaluate (unity_SHAr/g/b: linear and constant terms, unity_SHBr/g/b: quadratic terms,
/// unity_SHC: the x²-y² term), and sends them as shader globals.
/// </summary>
public static class LightProbeUtility
{
    const int SampleCount = 1024;

    public static void SetGradientAmbientSHCoefficients(Color sky, Color equator, Color ground, float skyIntensity, float equatorIntensity, float groundIntensity,
        out Vector4 SHAr, out Vector4 SHAg, out Vector4 SHAb, out Vector4 SHBr, out Vector4 SHBg, out Vector4 SHBb, out Vector4 SHC)
    {
        Color top = sky * skyIntensity;
        Color middle = equator * equatorIntensity;
        Color bottom = ground * groundIntensity;

        // Projection of the radiance onto the nine real SH basis functions, by sampling the sphere.
        float[,] c = new float[3, 9];
        float golden = Mathf.PI * (3f - Mathf.Sqrt(5f));
        for (int i = 0; i < SampleCount; i++)
        {
            float y = 1f - 2f * (i + 0.5f) / SampleCount;
            float r = Mathf.Sqrt(1f - y * y);
            float x = Mathf.Cos(golden * i) * r;
            float z = Mathf.Sin(golden * i) * r;
            Color radiance = y >= 0f ? Color.LerpUnclamped(middle, top, y) : Color.LerpUnclamped(middle, bottom, -y);
            float[] basis =
            {
                0.282095f, 0.488603f * y, 0.488603f * z, 0.488603f * x,
                1.092548f * x * y, 1.092548f * y * z, 0.315392f * (3f * z * z - 1f), 1.092548f * x * z, 0.546274f * (x * x - y * y)
            };
            for (int ch = 0; ch < 3; ch++)
            {
                for (int k = 0; k < 9; k++)
                {
                    c[ch, k] += radiance[ch] * basis[k];
                }
            }
        }

        // Convolution with the cosine lobe, divided by pi: bands scale by 1, 2/3 and 1/4.
        float weight = 4f * Mathf.PI / SampleCount;
        float[] band = { 1f, 2f / 3f, 2f / 3f, 2f / 3f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f };
        Vector4[] a = new Vector4[3];
        Vector4[] b = new Vector4[3];
        Vector4 cTerm = Vector4.zero;
        for (int ch = 0; ch < 3; ch++)
        {
            float[] k = new float[9];
            for (int i = 0; i < 9; i++)
            {
                k[i] = c[ch, i] * weight * band[i];
            }
            a[ch] = new Vector4(0.488603f * k[3], 0.488603f * k[1], 0.488603f * k[2], 0.282095f * k[0] - 0.315392f * k[6]);
            b[ch] = new Vector4(1.092548f * k[4], 1.092548f * k[5], 3f * 0.315392f * k[6], 1.092548f * k[7]);
            cTerm[ch] = 0.546274f * k[8];
        }
        cTerm.w = 1f;

        SHAr = a[0];
        SHAg = a[1];
        SHAb = a[2];
        SHBr = b[0];
        SHBg = b[1];
        SHBb = b[2];
        SHC = cTerm;

        Shader.SetGlobalVector("unity_SHAr", a[0]);
        Shader.SetGlobalVector("unity_SHAg", a[1]);
        Shader.SetGlobalVector("unity_SHAb", a[2]);
        Shader.SetGlobalVector("unity_SHBr", b[0]);
        Shader.SetGlobalVector("unity_SHBg", b[1]);
        Shader.SetGlobalVector("unity_SHBb", b[2]);
        Shader.SetGlobalVector("unity_SHC", cTerm);
    }
}
