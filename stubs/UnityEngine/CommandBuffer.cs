// Stand-in of UnityEngine.Rendering.CommandBuffer: keeps the list of commands recorded into it;
// nothing is executed. Also the types its commands take (CameraEvent, RenderTargetIdentifier,
// RenderTextureDescriptor and the texture enums).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4, AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9,
        BeforeForwardOpaque = 10, AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17, BeforeImageEffects = 18,
        AfterImageEffects = 19, AfterEverything = 20
    }

    public enum BuiltinRenderTextureType { PropertyName = -4, BufferPtr = -3, RenderTexture = -2, BindableTexture = -1, None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4 }

    public struct RenderTargetIdentifier
    {
        public readonly BuiltinRenderTextureType type;
        public readonly int nameID;
        public readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.PropertyName; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
        /// <summary>
        /// This stub marks every texture as RenderTexture, including a null one. Unity uses
        /// BindableTexture for a texture that is not a RenderTexture, and None for null.
        /// </summary>
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.RenderTexture; nameID = -1; texture = tex; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(string name) { return new RenderTargetIdentifier(name); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
        /// <summary>
        /// This stub turns a RenderBuffer into an identifier of the buffer's texture. Unity's
        /// identifier keeps the buffer pointer with type BufferPtr instead.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(RenderBuffer buf) { return new RenderTargetIdentifier(buf.texture); }
        public bool Equals(RenderTargetIdentifier o) { return type == o.type && nameID == o.nameID && texture == o.texture; }

        /// <summary>
        /// This stub gives the property name, the texture name or the type name. Unity's ToString
        /// prints the type, name ID and instance ID together.
        /// </summary>
        public override string ToString()
        {
            if (type == BuiltinRenderTextureType.PropertyName) return Shader.IdToName(nameID);
            if (texture != null) return texture.name;
            return type.ToString();
        }
    }

    public class CommandBuffer : System.IDisposable
    {
        /// <summary>Stand-in only: one recorded command, its name and arguments.</summary>
        public class Command
        {
            public string name;
            public object[] args;
            public override string ToString() { return name + "(" + string.Join(", ", System.Array.ConvertAll(args, a => a == null ? "null" : a.ToString())) + ")"; }
        }

        /// <summary>Stand-in only: the commands recorded since the last Clear.</summary>
        public readonly List<Command> commands = new List<Command>();

        public string name { get; set; } = "";

        void Add(string name, params object[] args) { commands.Add(new Command { name = name, args = args }); }

        /// <summary>Stand-in only: the commands of one kind.</summary>
        public List<Command> Find(string commandName) { return commands.FindAll(c => c.name == commandName); }

        public void Clear() { commands.Clear(); }
        public void Dispose() { commands.Clear(); }
        public void Release() { commands.Clear(); }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { Add("Blit", source, dest, null, -1); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { Add("Blit", source, dest, mat, -1); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { Add("Blit", source, dest, mat, pass); }
        public void Blit(Texture source, RenderTargetIdentifier dest) { Add("Blit", (RenderTargetIdentifier)source, dest, null, -1); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { Add("Blit", (RenderTargetIdentifier)source, dest, mat, -1); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass) { Add("Blit", (RenderTargetIdentifier)source, dest, mat, pass); }

        public void GetTemporaryRT(int nameID, int width, int height) { Add("GetTemporaryRT", nameID, width, height, 0, FilterMode.Point, RenderTextureFormat.Default); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) { Add("GetTemporaryRT", nameID, width, height, depthBuffer, FilterMode.Point, RenderTextureFormat.Default); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { Add("GetTemporaryRT", nameID, width, height, depthBuffer, filter, RenderTextureFormat.Default); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { Add("GetTemporaryRT", nameID, width, height, depthBuffer, filter, format); }
        /// <summary>
        /// The readWrite argument is ignored and not recorded. In Unity it chooses linear or sRGB
        /// conversion for the temporary texture.
        /// </summary>
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite) { Add("GetTemporaryRT", nameID, width, height, depthBuffer, filter, format); }
        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc) { GetTemporaryRT(nameID, desc, FilterMode.Point); }
        /// <summary>
        /// Only the width, height, depth bits and colour format of the descriptor are recorded. Its
        /// other fields, such as msaaSamples, sRGB, dimension and enableRandomWrite, are dropped;
        /// Unity creates the texture with all of them.
        /// </summary>
        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc, FilterMode filter) { Add("GetTemporaryRT", nameID, desc.width, desc.height, desc.depthBufferBits, filter, desc.colorFormat); }
        public void ReleaseTemporaryRT(int nameID) { Add("ReleaseTemporaryRT", nameID); }

        public void SetRenderTarget(RenderTargetIdentifier rt) { Add("SetRenderTarget", rt); }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { Add("SetRenderTarget", color, depth); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { Add("ClearRenderTarget", clearDepth, clearColor, backgroundColor); }
        /// <summary>
        /// The depth argument is ignored and not recorded. In Unity it is the value the depth
        /// buffer is cleared to.
        /// </summary>
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { Add("ClearRenderTarget", clearDepth, clearColor, backgroundColor); }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { Add("DrawMesh", mesh, matrix, material, 0, -1); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { Add("DrawMesh", mesh, matrix, material, submeshIndex, -1); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { Add("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass); }
        /// <summary>
        /// The properties block is ignored and not recorded. In Unity its values are applied to the
        /// material for this draw.
        /// </summary>
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { Add("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass); }
        public void DrawRenderer(Renderer renderer, Material material) { Add("DrawRenderer", renderer, material, 0, -1); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { Add("DrawRenderer", renderer, material, submeshIndex, -1); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { Add("DrawRenderer", renderer, material, submeshIndex, shaderPass); }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { Add("SetGlobalTexture", name, value); }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { Add("SetGlobalTexture", Shader.IdToName(nameID), value); }
        public void SetGlobalVector(string name, Vector4 value) { Add("SetGlobalVector", name, value); }
        public void SetGlobalVector(int nameID, Vector4 value) { Add("SetGlobalVector", Shader.IdToName(nameID), value); }
        public void SetGlobalFloat(string name, float value) { Add("SetGlobalFloat", name, value); }
        public void SetGlobalFloat(int nameID, float value) { Add("SetGlobalFloat", Shader.IdToName(nameID), value); }
        public void SetGlobalColor(string name, Color value) { Add("SetGlobalColor", name, value); }
        public void SetGlobalMatrix(string name, Matrix4x4 value) { Add("SetGlobalMatrix", name, value); }
        public void EnableShaderKeyword(string keyword) { Add("EnableShaderKeyword", keyword); }
        public void DisableShaderKeyword(string keyword) { Add("DisableShaderKeyword", keyword); }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { Add("SetViewProjectionMatrices", view, proj); }
        public void BeginSample(string name) { Add("BeginSample", name); }
        public void EndSample(string name) { Add("EndSample", name); }
    }
}

namespace UnityEngine
{
    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }
        public Rendering.TextureDimension dimension { get; set; }
        public VRTextureUsage vrUsage { get; set; }
        public RenderTextureMemoryless memoryless { get; set; }
        public Rendering.ShadowSamplingMode shadowSamplingMode { get; set; }

        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            msaaSamples = 1; volumeDepth = 1; sRGB = true; autoGenerateMips = true; dimension = Rendering.TextureDimension.Tex2D;
        }
    }
}

namespace UnityEngine
{
    public enum VRTextureUsage { None = 0, OneEye = 1, TwoEyes = 2 }
    [System.Flags] public enum RenderTextureMemoryless { None = 0, Color = 1, Depth = 2, MSAA = 4 }
}

namespace UnityEngine.Rendering
{
    public enum ShadowSamplingMode { CompareDepths = 0, RawDepth = 1, None = 2 }

    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5 }
}
