/*
 * Drives the grass and scene helpers frame by frame and inspects what the engine layer recorded:
 * the instanced and plain mesh draws, the camera layer cull distances, particle clip material
 * values, gizmo shapes, and the adapter calls for bundles, scenes, components, logging, fonts and
 * platform. Graphics.FrameDraws holds the draws of the latest frame, so each check runs right
 * after EngineHost advances. Grass scenes are set up by InitGrass with a scene name, camera and
 * role transform. Visibility then changes through the camera, the cull distances and the
 * instancing flag.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GrassTests : Scene
    {
        /// <summary>
        /// The camera is tagged MainCamera because the helpers under test find it through that tag
        /// rather than receiving it.
        /// </summary>
        static Camera MakeCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            var cam = go.AddComponent<Camera>();
            cam.farClipPlane = 500f;
            return cam;
        }

        /// <summary>
        /// Sorted instance counts of this frame's instanced draws, so assertions do not depend on
        /// draw order.
        /// </summary>
        static int[] InstancedCounts()
        {
            return Graphics.FrameDraws.Where(d => d.kind == "DrawMeshInstanced").Select(d => d.count).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void GrassLoadsThroughResCommonAndDrawsTheVisibleGroupsByBand()
        {
            var cam = MakeCamera();
            var role = new GameObject("role").transform;
            var grass = new GameObject("grass").AddComponent<GrassGPUManager>();
            grass.showLevel = GrassGPUManager.ShowLevel.low;
            // The low show level loads "meadow" into four groups without creating a GameObject
            // named GrassRoot_meadow.
            grass.InitGrass("meadow", cam, role);
            var root = GameObject.Find("GrassRoot_meadow");
            Assert.Null(root);
            Assert.Equal(4, grass.mGrassData.mGrassGroupList.Count);

            EngineHost.RunFrames(2);
            // At the default distances, only two groups are drawn, with 64 and 100 instances. The
            // first matrix of the 100-instance draw places its instance at (-2.5, 0, 7.5) with the
            // grass_a mesh and material.
            Assert.Equal(new[] { 64, 100 }, InstancedCounts());
            var near = Graphics.FrameDraws.First(d => d.count == 100);
            Assert.Equal(new Vector3(-2.5f, 0f, 7.5f), near.matrices[0].MultiplyPoint3x4(Vector3.zero));
            Assert.Equal("grass_a", near.mesh.name);
            Assert.Equal("grass_a", near.material.name);

            role.position = new Vector3(1f, 0f, 2f);
            EngineHost.RunFrame();
            // Each frame, the role position is published as the global shader vector _RolePosition
            // with w = 0.
            Assert.Equal(new Vector4(1f, 0f, 2f, 0f), Shader.GetGlobalVector("_RolePosition"));

            grass.SetCullingDistance(50f, 100f);
            EngineHost.RunFrames(2);
            // Widening the cull distances to 50 and 100 brings a third group into view. Turning
            // the camera around then leaves only the 10-instance group.
            Assert.Equal(new[] { 10, 100, 100 }, InstancedCounts());

            cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            EngineHost.RunFrames(2);
            Assert.Equal(new[] { 10 }, InstancedCounts());

            cam.transform.rotation = Quaternion.identity;
            string bundle = "\"fbxBundle\":\"scene/grass/grass_a.unity3d\"";
            // The assets in this JSON are listed out of index order. The group's assetIndex 0 must
            // still resolve to grass_a, which shows lookup goes by each asset's "index" field and
            // not by list position.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "scene/grass/mixed.json"),
                "{\"assets\":[{\"index\":1,\"prefabPath\":\"fern\"," + bundle + "},{\"index\":0,\"prefabPath\":\"grass_a\"," + bundle + "}]," +
                "\"groups\":[{\"assetIndex\":0,\"position\":[0,0,5],\"boundRadius\":1.0,\"instances\":[[0,0,5,1]]}]}");
            new GameObject("mixed").AddComponent<GrassGPUManager>().InitGrass("mixed", cam, role);
            // Instancing support is read when InitGrass runs. Restoring the flag afterwards still
            // leaves this manager drawing grass_a with DrawMesh, while "mixed" draws one instanced
            // copy.
            SystemInfo.supportsInstancing = false;
            var plain = new GameObject("plain").AddComponent<GrassGPUManager>();
            plain.showLevel = GrassGPUManager.ShowLevel.low;
            plain.InitGrass("meadow", cam, role);
            SystemInfo.supportsInstancing = true;
            EngineHost.RunFrames(2);
            Assert.Equal("grass_a", Graphics.FrameDraws.Single(d => d.kind == "DrawMeshInstanced" && d.count == 1).mesh.name);
            Assert.Contains(Graphics.FrameDraws, d => d.kind == "DrawMesh" && d.mesh.name == "grass_a");

            var bare = new GameObject("bare").AddComponent<GrassGPUManager>();
            bare.MainCamera = cam;
            var data = ScriptableObject.CreateInstance<GrassData>();
            data.mGrassGroupList.Add(new GrassGroup(0, 1));
            // A group with no prefab objects under an empty root must render for two frames
            // without logging any exception.
            bare.InitData(new GameObject("empty root").transform, data);
            EngineHost.RunFrames(2);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void CullingToolSetsTheMainCameraLayerDistances()
        {
            var cam = MakeCamera();
            var tool = new GameObject("cull").AddComponent<CulingTool>();
            EngineHost.RunFrame();
            // The tool sets per-layer distances on the main camera (Building 120, Terrain 300) and
            // leaves layer 0 at 0, which makes that layer use the far plane. A changed plants_cut
            // value shows up on the next frame.
            Assert.Equal(120f, cam.layerCullDistances[LayerMask.NameToLayer("Building")]);
            Assert.Equal(300f, cam.layerCullDistances[LayerMask.NameToLayer("Terrain")]);
            Assert.Equal(0f, cam.layerCullDistances[0]);
            tool.plants_cut = 55f;
            EngineHost.RunFrame();
            Assert.Equal(55f, cam.layerCullDistances[LayerMask.NameToLayer("Plants")]);
        }

        [Fact]
        public void ParticleClipHelperSwapsShadersAndFollowsThePanel()
        {
            var panelGo = new GameObject("panel");
            var panel = panelGo.AddComponent<UIPanel>();
            panel.clipping = UIDrawCall.Clipping.SoftClip;
            panel.baseClipRegion = new Vector4(0f, 0f, 200f, 100f);
            var fx = new GameObject("fx");
            fx.transform.parent = panelGo.transform;
            fx.AddComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive"));
            panelGo.AddComponent<ParticleClipHelper>();
            EngineHost.RunFrame();
            var mat = fx.GetComponent<Renderer>().sharedMaterial;
            Assert.Equal("Particles/AdditiveClip 1", mat.shader.name);
            // A soft-clipped 200 by 100 panel gives _Area scales 0.01 = 1/(200/2) and 0.02 =
            // 1/(100/2). Moving the panel 100 units gives an x offset of -100 * 0.01 = -1. The
            // child's additive shader is swapped for its clip variant.
            Assert.Equal(new Vector4(0f, 0f, 0.01f, 0.02f), mat.GetVector("_Area"));

            panelGo.transform.position = new Vector3(100f, 0f, 0f);
            EngineHost.RunFrames(2);
            Assert.Equal(new Vector4(-1f, 0f, 0.01f, 0.02f), mat.GetVector("_Area"));
        }

        [Fact]
        public void BillboardFacesTheCameraAndNormalsAreDrawnAsGizmos()
        {
            var cam = MakeCamera();
            cam.transform.position = new Vector3(3f, 2f, 4f);
            var board = new GameObject("board").AddComponent<CameraFacingBillboard>();
            EngineHost.RunFrame();
            // With the camera at (3, 2, 4) and the board at the origin, the horizontal direction
            // (3, 4) normalizes to (0.6, 0.8) and the height difference is dropped.
            var forward = board.transform.forward;
            Assert.Equal(0f, forward.y, 3);
            Assert.Equal(0.6f, forward.x, 3);
            Assert.Equal(0.8f, forward.z, 3);

            var go = new GameObject("mesh");
            go.transform.position = new Vector3(0f, 1f, 0f);
            var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right }, normals = new[] { Vector3.up, Vector3.up } };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var vis = go.AddComponent<TangentSpaceVisualizer>();
            vis.offset = 0.1f;
            Gizmos.Drawn.Clear();
            vis.OnDrawGizmos();
            Assert.Equal(2, Gizmos.Drawn.Count);
            // The second vertex (1, 0, 0), moved by the object position (0, 1, 0) and pushed 0.1
            // along its up normal, starts at (1, 1.1, 0). Its line ends 0.5 higher, at (1, 1.6,
            // 0).
            Assert.Equal(new Vector3(1f, 1.1f, 0f), Gizmos.Drawn[1].a);
            Assert.Equal(new Vector3(1f, 1.6f, 0f), Gizmos.Drawn[1].b);
            Assert.Equal(Color.green, Gizmos.Drawn[0].color);

            var paint = new GameObject("paint").AddComponent<GrassPaintGroup>();
            paint.mCenter = new Vector3(1f, 0f, 1f);
            paint.mRadius = 4f;
            paint.mShowBounds = true;
            paint.mSelected = true;
            Gizmos.Drawn.Clear();
            paint.SendMessage("OnDrawGizmos");
            // With bounds shown and the group selected, one sphere of the group's radius is drawn
            // at half alpha.
            Assert.Equal("Sphere", Gizmos.Drawn.Single().shape);
            Assert.Equal(4f, Gizmos.Drawn.Single().size);
            Assert.Equal(0.5f, Gizmos.Drawn.Single().color.a);
        }

        [Fact]
        public void EngineShimDoesWhatUnity2017Does()
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes("icon.png\nlevel.unity\n");
            var bundle = UnityInterfaceAdapter.LoadFromMemory(bytes);
            // Loading by file name returns the asset named without its extension. A null bundle or
            // an empty name returns null and logs the failure message.
            Assert.Equal("icon", UnityInterfaceAdapter.Load(bundle, "icon.png").name);
            Assert.NotNull(UnityInterfaceAdapter.Load(bundle, "icon.png", typeof(Texture2D)) as Texture2D);
            Assert.Equal(2, UnityInterfaceAdapter.LoadAll(bundle).Length);
            Assert.Null(UnityInterfaceAdapter.Load(null, "icon.png"));
            Assert.Null(UnityInterfaceAdapter.Load(bundle, ""));
            Assert.True(Logged("Load asset failed, bundle or resName is null."));
            Assert.Null(UnityInterfaceAdapter.LoadAll(null));

            // Formats outside the table, such as RHalf, report 0 bits per pixel.
            Assert.Equal(4, UnityInterfaceAdapter.GetBitsPerPixel(TextureFormat.DXT1));
            Assert.Equal(32, UnityInterfaceAdapter.GetBitsPerPixel(TextureFormat.RGBA32));
            Assert.Equal(0, UnityInterfaceAdapter.GetBitsPerPixel(TextureFormat.RHalf));

            // The scene load completes at once and the active scene takes its name from the path's
            // file name.
            Assert.True(UnityInterfaceAdapter.LoadLevelAsync("scenes/city.unity").isDone);
            Assert.Equal("city", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            var r = new GameObject("r").AddComponent<MeshRenderer>();
            UnityInterfaceAdapter.SetLightmapOffset(r, new Vector4(0.5f, 0.5f, 0.25f, 0f));
            Assert.Equal(new Vector4(0.5f, 0.5f, 0.25f, 0f), UnityInterfaceAdapter.GetLightmapOffset(r));

            var go = new GameObject("holder");
            Assert.IsType<BoxCollider>(UnityInterfaceAdapter.AddChildComp("BoxCollider", go));
            Assert.IsType<ScrollUVHelper>(UnityInterfaceAdapter.AddChildComp("ScrollUVHelper", go));
            // Types from the logic assembly become reachable by name only after that assembly is
            // loaded, and the proxy component comes from it.
            System.Reflection.Assembly.Load(System.IO.File.ReadAllBytes(GameHost.LogicAssemblyPath));
            var proxy = UnityInterfaceAdapter.AddChildComp("xClientProxy", go);
            Assert.Equal("x3dLogic", proxy.GetType().Assembly.GetName().Name);

            int seen = 0;
            Application.LogCallback handler = (c, s, t) => seen++;
            UnityInterfaceAdapter.RegisterExceptionHandler(handler);
            Debug.Log("one");
            UnityInterfaceAdapter.UnregisterExceptionHandler(handler);
            Debug.Log("two");
            // Only the message logged while the handler was registered reaches it.
            Assert.Equal(1, seen);

            Assert.Equal("StreamingAssets", UnityInterfaceAdapter.GetStreamingAssets());
            var cam = new GameObject("c").AddComponent<Camera>();
            UnityInterfaceAdapter.SetGameIsOrthoGraphic(cam, true);
            Assert.True(cam.orthographic);
            Assert.Equal(new Rect(1f, 2f, 3f, 4f), UnityInterfaceAdapter.CreateRect(1f, 2f, 3f, 4f));

            var font = new Font("main");
            var label = UILabel.Create(MakeUIRoot());
            label.trueTypeFont = font;
            EngineHost.RunFrame();
            UnityInterfaceAdapter.SetFontTextureRebuildCallback(font, "main");
            // The label is marked changed only when the font raises its texture rebuild after the
            // callback is set.
            Assert.False(label.hasChanged);
            font.RaiseTextureRebuilt();
            Assert.True(label.hasChanged);

            // ResCommon.m_Platform is read by DebugMobileResource too. An empty platform makes
            // GetOsType fall back to "android".
            ResCommon.m_Platform = "ios";
            Assert.Equal("ios", DebugMobileResource.m_Platform);
            Assert.Equal("ios", ResCommon.GetOsType());
            ResCommon.m_Platform = string.Empty;
            Assert.Equal("android", ResCommon.GetOsType());
        }
    }
}
