using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Renders its camera into a colour texture and a depth texture of the camera's size, so the
/// depth is there for the effects to read (_CameraDepthTexture), and presents the colour texture
/// to the screen after the camera's effects. It is valid only where the device renders depth textures.
/// </summary>
[RequireComponent(typeof(Camera))]
public class DepthHelper : MonoBehaviour
{
    public bool valid;
    public RenderTexture colorRT;
    public RenderTexture depthRT;

    Camera mCamera;

    public RenderTargetIdentifier TargetBuffer
    {
        get { return colorRT; }
    }

    void Awake()
    {
        mCamera = GetComponent<Camera>();
        valid = mCamera != null && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth);
        if (!valid)
        {
            return;
        }
        colorRT = new RenderTexture(mCamera.pixelWidth, mCamera.pixelHeight, 0, mCamera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);
        colorRT.name = "DepthHelperColor";
        depthRT = new RenderTexture(mCamera.pixelWidth, mCamera.pixelHeight, 24, RenderTextureFormat.Depth);
        depthRT.name = "DepthHelperDepth";
    }

    void OnEnable()
    {
        if (!valid)
        {
            return;
        }
        mCamera.SetTargetBuffers(colorRT.colorBuffer, depthRT.depthBuffer);
        Shader.SetGlobalTexture("_CameraDepthTexture", depthRT);
    }

    void OnDisable()
    {
        if (!valid)
        {
            return;
        }
        mCamera.SetTargetBuffers(new RenderBuffer(), new RenderBuffer());
        Shader.SetGlobalTexture("_CameraDepthTexture", null);
    }

    void OnPostRender()
    {
        if (valid)
        {
            Graphics.Blit(colorRT, (RenderTexture)null);
        }
    }

    void OnDestroy()
    {
        if (colorRT != null)
        {
            colorRT.Release();
            Destroy(colorRT);
        }
        if (depthRT != null)
        {
            depthRT.Release();
            Destroy(depthRT);
        }
    }
}
