/*
 * Builds the bloom stage of the post-processing command buffer mCMB. The source is prefiltered and
 * halved level by level into a pyramid of temporary textures, then upsampled back level by level.
 * The final upsampled texture is left bound as the global _BloomTex for the uber material's draw
 * in Render. All other pyramid temporaries are released here. The result's ID goes into
 * bloomBufferNameID so OnPreCull can release it after the final draw. The file also supplies the
 * shared fullscreen triangle and the border quad that RenderLightShaft draws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;


public partial class HDRHelper : MonoBehaviour
{
    /// <summary>
    /// Two shader property IDs that name one pyramid level's downsample and upsample temporaries;
    /// InitData fills one per level as _BloomMipDown{i} and _BloomMipUp{i}.
    /// </summary>
    private struct Level
    {
        public int down;
        public int up;
    }

    #region Bloom
    /// <summary>
    /// intensity goes through 2^(x/10)-1 before reaching the shader; threshold is gamma-space and
    /// is turned into linear; softKnee is a fraction of that threshold; diffusion adds levels,
    /// capped at 10; bloomScale divides the camera size for the first level.
    /// </summary>
    public float intensity = 1f;
    public float threshold =0.5f;
    public float softKnee = 0.5f;
    public float diffusion = 7f;
    public float bloomScale = 2f;

    [ColorUsage(false, true, 0f, 8f, 0.125f, 3f), Tooltip("Global tint of the bloom filter.")]
    public Color bloomColor = Color.white;

    /// <summary>
    /// RenderBloom indexes m_Pyramid up to this count, so the array InitData builds from it must be
    /// at least this long.
    /// </summary>
    public int maxPyramidSize = 10;
    #endregion

    static Mesh s_FullscreenTriangle;
    static Mesh s_BorderQUAD;

    /// <summary>
    /// One triangle with corners (-1,-1), (-1,3) and (3,-1) covers the whole clip-space square
    /// [-1,1] and the excess is clipped. It is built once into a static field and shared by every
    /// instance; UploadMeshData(false) keeps the mesh readable.
    /// </summary>
    public static Mesh fullscreenTriangle
    {
        get
        {
            if (s_FullscreenTriangle != null)
                return s_FullscreenTriangle;

            s_FullscreenTriangle = new Mesh { name = "Fullscreen Triangle" };
            s_FullscreenTriangle.SetVertices(new List<Vector3>
            {
                new Vector3(-1f, -1f, 0f),
                new Vector3(-1f,  3f, 0f),
                new Vector3( 3f, -1f, 0f)
            });
            s_FullscreenTriangle.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0, false);
            s_FullscreenTriangle.UploadMeshData(false);
            return s_FullscreenTriangle;
        }
    }

    /// <summary>
    /// Rebuilt on every access, and the previous mesh is destroyed first. It holds four quads along
    /// the left, right, top and bottom edges, each one texel of a quarter-size target thick. For a
    /// 1280-pixel width, 1280/4 = 320, and the integer division leaves CeilToInt nothing to round,
    /// so borderX = 2/320 = 0.00625 of the 2-unit clip span.
    /// </summary>
    public Mesh borderQUAD
    {
        get
        {
            if (s_BorderQUAD != null)
                DestroyImmediate(s_BorderQUAD);

            s_BorderQUAD = new Mesh { name = "border QUAD" };
            float borderX = 2f / Mathf.CeilToInt(mCamera.pixelWidth / 4);
            float borderY = 2f / Mathf.CeilToInt(mCamera.pixelHeight / 4);
            s_BorderQUAD.SetVertices(new List<Vector3>
            {
                new Vector3(-1f, -1f, 0f),
                new Vector3(-1f + borderX, -1f, 0f),
                new Vector3(-1f + borderX, 1f, 0f),
                new Vector3(-1f, 1f, 0f),

                new Vector3(1f - borderX, -1f, 0f),
                new Vector3(1f, -1f, 0f),
                new Vector3(1f, 1f, 0f),
                new Vector3(1f - borderX, 1f, 0f),

                new Vector3(-1f + borderX, 1f - borderY, 0f),
                new Vector3(1f - borderX, 1f - borderY, 0f),
                new Vector3(1f - borderX, 1f, 0f),
                new Vector3(-1f + borderX, 1f, 0f),

                new Vector3(-1f + borderX, -1f, 0f),
                new Vector3(1f - borderX, -1f, 0f),
                new Vector3(1f - borderX, -1f + borderY, 0f),
                new Vector3(-1f + borderX, -1f + borderY, 0f)
            });
            // Two triangles per quad, (0,1,2) and (0,2,3), repeated with offsets 4, 8 and 12 for
            // the other edges.
            s_BorderQUAD.SetTriangles(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7, 8, 9, 10, 8, 10, 11, 12, 13, 14, 12, 14, 15 }, 0);
            return s_BorderQUAD;
        }
    }

    /// <summary>
    /// Records commands only. Reads source through the pyramid and leaves the result as _BloomTex
    /// and in bloomBufferNameID.
    /// </summary>
    private void RenderBloom(RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        var lutmat = lutMat;
        int pyramidLevel = 0;
        int rt1 = 0, rt2 = 0;


        RenderTextureFormat rtFormat = mFormat;
        // Worked example at 1920x1080 with bloomScale 2: width 960, height 540, maxsize 960,
        // log2(960) ≈ 9.907. With diffusion 7, iterations = 9.907 + 7 - 10 = 6.907, so sampleCount
        // is 6 and pyramidLevel is 6 (clamped to 1..maxPyramidSize), and scaleFactor = 0.5 + 0.907
        // = 1.407.
        int width = Mathf.FloorToInt(mCamera.pixelWidth / bloomScale);
        int height = Mathf.Max(Mathf.FloorToInt(mCamera.pixelHeight / bloomScale));
        var maxsize = Mathf.Max(width, height);
        var iterations = Mathf.Log(maxsize, 2f) + Mathf.Min(diffusion, 10f) - 10f;
        var sampleCount = Mathf.FloorToInt(iterations);
        pyramidLevel = Mathf.Clamp(sampleCount, 1, maxPyramidSize);
        float scaleFactor = 0.5f + iterations - sampleCount;

        // Downscale & prefilter color + extract brightness
        float thresholdLinear = Mathf.GammaToLinearSpace(threshold);
        // The 1e-5 keeps knee above zero, so 0.25/knee stays finite when threshold or softKnee is
        // 0.
        float knee = thresholdLinear * softKnee + 1e-5f;
        var thresholdParams = new Vector4(thresholdLinear, thresholdLinear - knee, knee * 2f, 0.25f / knee);

        bloomMat.SetVector(Threshold, thresholdParams);
        bloomMat.SetFloat(SampleScale, scaleFactor);

        // The first level reads source with pass 0, which applies the threshold; each later level
        // reads the previous level's down texture with pass 1.
        RenderTargetIdentifier tempTarget = source;
        for (int i = 0; i < pyramidLevel; i++)
        {
            int mipDown = m_Pyramid[i].down;
            int mipUp = m_Pyramid[i].up;
            int pass = i == 0 ? 0 : 1;
            // A level's up texture is requested at the same size as its down texture, because the
            // upsample loop later writes level i's up at that size.
            GetScreenSpaceTemporaryRT(mCMB, mipDown, 0, rtFormat, RenderTextureReadWrite.Default, FilterMode.Bilinear, width, height) ;
            GetScreenSpaceTemporaryRT(mCMB, mipUp, 0,
                rtFormat, RenderTextureReadWrite.Default, FilterMode.Bilinear, width, height);
                
            mCMB.SetGlobalTexture(MainTex, tempTarget);
            mCMB.SetRenderTarget(mipDown);
            mCMB.DrawMesh(fullscreenTriangle, Matrix4x4.identity, bloomMat, 0, pass);
            tempTarget = mipDown;

            // Halving never goes below 1, so deep levels of small screens stay 1x1 instead of 0.
            width = Mathf.Max(width / 2, 1);
            height = Mathf.Max(height / 2, 1);
        }

        // Upsample & combine
        rt1 = m_Pyramid[pyramidLevel - 1].down;

        // Each step blends the next larger down level (as BloomTex) with the running result (as
        // MainTex) using pass 2 into that level's up texture. With pyramidLevel 1 the loop does
        // not run and rt1 stays the single down texture.
        for (int i = pyramidLevel - 2; i >= 0; i--)
        {
            rt2 = m_Pyramid[i].down;
            int rtUp = m_Pyramid[i].up;
            mCMB.SetGlobalTexture(BloomTex, rt2);
            mCMB.SetGlobalTexture(MainTex, rt1);
            mCMB.SetRenderTarget(rtUp);
            mCMB.DrawMesh(fullscreenTriangle, Matrix4x4.identity, bloomMat, 0, 2);
            rt1 = rtUp;
        }

        Color color = bloomColor;

        // Exp2(1/10) - 1 ≈ 0.0718 for the default intensity 1, and intensity 0 gives exactly 0.
        float intensity = Exp2(this.intensity / 10f) - 1f;
        // The w component carries the pyramid level count to lutMat.
        Vector4 bloomSettings = new Vector4(scaleFactor, intensity, 0f, pyramidLevel);

        lutmat.SetVector(Bloom_Settings, bloomSettings);

        lutmat.SetColor(Bloom_Color, color);

        mCMB.SetGlobalTexture(BloomTex, rt1);
        // Everything except rt1 is released; rt1 stays alive until OnPreCull releases it through
        // bloomBufferNameID after the final draw.
        for (int i = 0; i < pyramidLevel; i++)
        {
            if (m_Pyramid[i].down != rt1)
            {
                mCMB.ReleaseTemporaryRT(m_Pyramid[i].down);
            }
            if (m_Pyramid[i].up != rt1)
            {
                mCMB.ReleaseTemporaryRT(m_Pyramid[i].up);
            }
        }
        bloomBufferNameID = rt1;
    }
    /// <summary>
    /// Records the same three steps that Render uses for its final draw: bind source as _MainTex,
    /// target destination, draw the fullscreen triangle.
    /// </summary>
    private void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, Material mat, int pass)
    {
        cmd.SetGlobalTexture(MainTex, source);
        cmd.SetRenderTarget(destination);
        cmd.DrawMesh(fullscreenTriangle, Matrix4x4.identity, mat, 0, pass);
        
    }

    /// <summary>
    /// 0.6931472 is ln 2, so e^(x·ln 2) equals 2^x.
    /// </summary>
    float Exp2(float x)
    {
        return Mathf.Exp(x * 0.6931472f);
    }
}
