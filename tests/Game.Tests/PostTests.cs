/*
 * Checks the camera post-processing chain and the timeline clips that drive it. HDRHelper records
 * its passes into a single command buffer named "HDRHelper" on the camera's BeforeImageEffects
 * event, and the tests read those recorded commands and the uber material's keywords and values
 * after each frame. Each effect has an Open flag; some take effect when set, others only at the
 * next frame. The timeline tests build a playable graph from each clip asset with a director as
 * resolver. They then call the behaviour's play, frame and pause hooks by hand to check what it
 * writes into the HDRHelper.
 */
using System.Linq;
using SKYPARAMSCOLLECTION;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests
{
    public class PostTests : Scene
    {
        /// <summary>
        /// Set by MakeCamera, which every camera-based test calls first.
        /// </summary>
        Camera cam;
        HDRHelper hdr;

        /// <summary>
        /// Creates the main camera with HDRHelper on the same GameObject and stores both in the
        /// fields that Buffer and the assertions read.
        /// </summary>
        HDRHelper MakeCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            cam = go.AddComponent<Camera>();
            hdr = go.AddComponent<HDRHelper>();
            return hdr;
        }

        /// <summary>
        /// Single throws when the camera holds no buffer named "HDRHelper" or more than one, so any
        /// test reading this expects exactly one.
        /// </summary>
        CommandBuffer Buffer { get { return cam.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single(b => b.name == "HDRHelper"); } }

        [Fact]
        public void PostChainRecordsTheUberPassWithItsKeywordsAndLeavesWhenOff()
        {
            MakeCamera();
            EngineHost.RunFrame();
            // The uber pass is the last DrawMesh, with the material at argument index 2. By
            // default bloom and grading are off and gamma correction is off. The first temporary
            // target uses RGB111110Float while HDR is on.
            var uber = Buffer.Find("DrawMesh").Last();
            Assert.Same(hdr.lutMat, uber.args[2]);
            Assert.Equal("Q/ScreenEffect/Uber", hdr.lutMat.shader.name);
            Assert.False(hdr.lutMat.IsKeywordEnabled("BLOOM"));
            Assert.False(hdr.lutMat.IsKeywordEnabled("COLORGRADING"));
            Assert.True(hdr.lutMat.IsKeywordEnabled("_GAMMACORRECT_OFF"));
            Assert.Equal(RenderTextureFormat.RGB111110Float, (RenderTextureFormat)Buffer.Find("GetTemporaryRT")[0].args[5]);

            // Disabling the component removes its buffer at once and enabling it adds the buffer
            // back.
            hdr.enabled = false;
            Assert.Equal(0, cam.commandBufferCount);
            hdr.enabled = true;
            Assert.Equal(1, cam.commandBufferCount);
        }

        [Fact]
        public void BloomBuildsItsMipPyramidAndSetsItsValues()
        {
            MakeCamera();
            hdr.OpenBloom = true;
            hdr.intensity = 10f;
            EngineHost.RunFrame();
            Assert.True(hdr.lutMat.IsKeywordEnabled("BLOOM"));
            // Mip targets are recognized by the ids of _BloomMipDown0 to _BloomMipDown15, so the
            // search covers up to 16 levels.
            var downIds = Enumerable.Range(0, 16).Select(i => Shader.PropertyToID("_BloomMipDown" + i)).ToList();
            var mips = Buffer.Find("GetTemporaryRT").Where(c => downIds.Contains((int)c.args[0])).ToList();
            Assert.True(mips.Count >= 2);
            // The first two mips are 640 and 320 wide, each level half the one above.
            Assert.Equal(640, (int)mips[0].args[1]);
            Assert.Equal(320, (int)mips[1].args[1]);
            var settings = hdr.lutMat.GetVector("_Bloom_Settings");
            // The w component carries the number of mips built, and pass 2 of the bloom material
            // is recorded as a DrawMesh.
            Assert.Equal(mips.Count, (int)settings.w);
            Assert.Equal(1f, settings.y, 3);
            Assert.Contains(Buffer.commands, c => c.name == "DrawMesh" && c.args[2] == hdr.bloomMat && (int)c.args[4] == 2);
        }

        [Fact]
        public void ColourGradingLoadsTheLookupThroughResCommonAndGammaSwitches()
        {
            MakeCamera();
            hdr.OpenLut = true;
            // Turning grading on loads the lookup texture right away, before any frame: 1024 wide,
            // RGBAHalf, bound to _LutTex. The linear switch flips the gamma keyword at once, while
            // COLORGRADING appears only after a frame.
            Assert.NotNull(hdr.lutTexture);
            Assert.Equal(1024, hdr.lutTexture.width);
            Assert.Equal(TextureFormat.RGBAHalf, hdr.lutTexture.format);
            Assert.Same(hdr.lutTexture, hdr.lutMat.GetTexture("_LutTex"));
            hdr.OpenLinear = true;
            Assert.True(hdr.lutMat.IsKeywordEnabled("_GAMMACORRECT_ON"));
            EngineHost.RunFrame();
            Assert.True(hdr.lutMat.IsKeywordEnabled("COLORGRADING"));

            var png = ResCommon.instance.loadTextureFromBundle(hdr.lutTexPngPath);
            Assert.Equal("hdr_lut", png.name);
            // A bundle path that does not exist gives null rather than a texture.
            Assert.Null(ResCommon.instance.loadTextureFromBytes("/model/missing.unity3d", 4, 4, TextureFormat.RGBA32));
        }

        [Fact]
        public void ChromaticAberrationAndVignetteSetTheirValuesAndTurnOff()
        {
            MakeCamera();
            hdr.OpenChromaticAberration = true;
            hdr.ca_intensity = 0.5f;
            hdr.OpenVignette = true;
            hdr.SetVignetteParam(new Vector2(0.4f, 0.6f), Color.red, 0, 0.3f, 0.2f, 1f);
            EngineHost.RunFrame();
            Assert.True(hdr.lutMat.IsKeywordEnabled("CHROMATIC_ABERRATION"));
            Assert.True(hdr.lutMat.IsKeywordEnabled("VIGNETTE"));
            // An intensity of 0.5 becomes 0.025 = 0.5 * 0.05 on the material. The spectral lookup
            // is 3 texels wide.
            Assert.Equal(0.025f, hdr.lutMat.GetFloat("_ChromaticAberration_Amount"), 4);
            Assert.Equal(3, hdr.ca_spectralLut.width);
            Assert.Equal(Color.red, hdr.lutMat.GetColor("_Vignette_Color"));
            // Vector4's == compares with a small tolerance, which the float values here need.
            Assert.True(new Vector4(0.9f, 1f, 1f, 0f) == hdr.lutMat.GetVector("_Vignette_Settings"));

            // Turning both effects off clears their keywords on the next frame.
            hdr.OpenChromaticAberration = false;
            hdr.OpenVignette = false;
            EngineHost.RunFrame();
            Assert.False(hdr.lutMat.IsKeywordEnabled("CHROMATIC_ABERRATION"));
            Assert.False(hdr.lutMat.IsKeywordEnabled("VIGNETTE"));
        }

        [Fact]
        public void FadingDepthOfFieldAndBlurAddTheirPassesAndValues()
        {
            MakeCamera();
            hdr.OpenColorFading = true;
            hdr.cf_fadingprogress = 0.3f;
            hdr.cf_fadingColor = Color.blue;
            hdr.OpenDOF = true;
            hdr.focusDistance = 4f;
            hdr.OpenGaussianBlur = true;
            EngineHost.RunFrame();
            Assert.True(hdr.lutMat.IsKeywordEnabled("COLOR_FADING"));
            Assert.Equal(0.3f, hdr.lutMat.GetFloat("_Fading_Progress"));
            Assert.Equal(Color.blue, hdr.lutMat.GetColor("_Fading_Color"));
            // Depth of field turns on the camera's depth texture flag and allocates its _DOF_OUPTU
            // target. The blur adds six blits with the blur material.
            Assert.True((cam.depthTextureMode & DepthTextureMode.Depth) != 0);
            Assert.Contains(Buffer.commands, c => c.name == "GetTemporaryRT" && (int)c.args[0] == Shader.PropertyToID("_DOF_OUPTU"));
            Assert.Equal(6, Buffer.Find("Blit").Count(c => c.args[2] == hdr.blurMat));

            hdr.OpenDOF = false;
            // Closing depth of field clears the flag at once, without a frame.
            Assert.True((cam.depthTextureMode & DepthTextureMode.Depth) == 0);
        }

        [Fact]
        public void SunShaftsAndDynamicSkyUseTheSkyManager()
        {
            MakeCamera();
            var sun = new GameObject("sun").transform;
            sun.position = new Vector3(0f, 100f, 1000f);
            sun.rotation = Quaternion.Euler(90f, 0f, 0f);
            var skyGo = new GameObject("sky");
            var sky = skyGo.AddComponent<SkyMgr>();
            sky.sun = sun;
            sky.lightshaftMat = new Material(Shader.Find("Sky/Shafts"));
            sky.clearlightshaftMat = new Material(Shader.Find("Sky/ClearShafts"));
            sky.skyMat = new Material(Shader.Find("Sky/Dynamic"));
            sky.blitMat = new Material(Shader.Find("Sky/Blit"));
            sky.skyMesh = new Mesh { name = "sky mesh" };
            sky.skyParamCollection = ScriptableObject.CreateInstance<SkyParamCollection>();
            // The sun colour gradient runs from black at 0 to white at 1. Since solarTime comes
            // out as 1 for this sun, the colour evaluated is white, scaled by the shaft intensity.
            var shafts = sky.skyParamCollection.lightShaftParam;
            shafts.lightShaftsColorSun = new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) } };
            shafts.thresholdColorSun = new Gradient();
            hdr.skyMgr = sky;
            hdr.OpenLightShaft = true;
            hdr.OpenDynamicSky = true;
            EngineHost.RunFrame();

            Assert.True(Shader.IsKeywordEnabled("_LIGHT_SHAFT"));
            Assert.Equal(1f, sky.skyParamCollection.timeParam.solarTime, 3);
            var sunPos = sky.lightshaftMat.GetVector("_SunPosition");
            // The sun straight ahead lands at horizontal screen centre 0.5 and above the middle.
            // The w component carries maxRadius.
            Assert.Equal(0.5f, sunPos.x, 2);
            Assert.True(sunPos.y > 0.5f);
            Assert.Equal(shafts.maxRadius, sunPos.w);
            Assert.Equal(Color.white * shafts.intensity, hdr.lutMat.GetColor("_SunColor"));
            Assert.Contains(Buffer.commands, c => c.name == "SetGlobalTexture" && (string)c.args[0] == "_LightShaftTex");

            // The dynamic sky has its own buffer on BeforeForwardOpaque, with one DrawMesh of the
            // sky mesh and one Blit with the blit material. Switching the sky off removes that
            // buffer at once.
            var skyBuffer = cam.GetCommandBuffers(CameraEvent.BeforeForwardOpaque).Single();
            Assert.Equal("draw skybox", skyBuffer.name);
            Assert.Same(sky.skyMesh, skyBuffer.Find("DrawMesh").Single().args[0]);
            Assert.Same(sky.blitMat, skyBuffer.Find("Blit").Single().args[2]);
            hdr.OpenDynamicSky = false;
            Assert.Empty(cam.GetCommandBuffers(CameraEvent.BeforeForwardOpaque));
        }

        [Fact]
        public void ExtraRenderersDepthAndFormats()
        {
            MakeCamera();
            // The render list is static and shared between tests, so it is cleared before and
            // after use.
            HDRHelper.ClearNeedCorrectRenderList();
            var fix = new GameObject("fix").AddComponent<MeshRenderer>();
            fix.sharedMaterials = new[] { new Material(Shader.Find("A")), new Material(Shader.Find("B")) };
            var hud = new GameObject("hud").AddComponent<MeshRenderer>();
            hud.sharedMaterial = new Material(Shader.Find("Hud"));
            Assert.True(HDRHelper.AddNeedCorrectRenderList(fix));
            // Adding the same renderer twice returns false the second time.
            Assert.False(HDRHelper.AddNeedCorrectRenderList(fix));
            hdr.OpenRenderHud = true;
            Assert.True(HDRHelper.AddSceneHudRender(hud));
            EngineHost.RunFrame();
            var draws = Buffer.Find("DrawRenderer");
            // The two materials of fix and the single HUD material give three DrawRenderer
            // commands, with the HUD renderer last. On the following frame only two remain.
            Assert.Equal(3, draws.Count);
            Assert.Same(hud, draws.Last().args[0]);
            EngineHost.RunFrame();
            Assert.Equal(2, Buffer.Find("DrawRenderer").Count);
            Assert.True(HDRHelper.RemoveNeedCorrectRenderList(fix));
            HDRHelper.ClearNeedCorrectRenderList();
            hdr.OpenRenderHud = false;

            // Opening depth adds a DepthHelper to the camera, which publishes its depth target as
            // _CameraDepthTexture. On the next frame the colour target is the first Blit source
            // and the frame's last draw shows it to the screen (null target).
            hdr.OpenDepth = true;
            var depth = cam.GetComponent<DepthHelper>();
            Assert.True(depth.valid);
            Assert.True(depth.enabled);
            Assert.Same(depth.depthRT, Shader.GetGlobalTexture("_CameraDepthTexture"));
            EngineHost.RunFrame();
            Assert.Equal(depth.colorRT.name, Buffer.Find("Blit")[0].args[0].ToString());
            var shown = Graphics.FrameDraws.Last();
            Assert.Same(depth.colorRT, shown.sourceTexture);
            Assert.Null(shown.target);
            hdr.OpenDepth = false;
            Assert.False(depth.enabled);

            // The first temporary target is Default with HDR off and ARGBHalf with HDR and alpha
            // on.
            hdr.UseHDR = false;
            EngineHost.RunFrame();
            Assert.Equal(RenderTextureFormat.Default, (RenderTextureFormat)Buffer.Find("GetTemporaryRT")[0].args[5]);
            hdr.UseHDR = true;
            hdr.OpenAlpha = true;
            EngineHost.RunFrame();
            Assert.Equal(RenderTextureFormat.ARGBHalf, (RenderTextureFormat)Buffer.Find("GetTemporaryRT")[0].args[5]);
        }

        /// <summary>
        /// Creates a graph that resolves exposed references through the given table and creates the
        /// clip's playable with the given duration. It casts the playable to ScriptPlayable of T,
        /// so T must match the behaviour the asset builds. The graph is not destroyed here.
        /// </summary>
        static (T behaviour, Playable playable) Play<T>(PlayableAsset asset, IExposedPropertyTable resolver, double duration) where T : PlayableBehaviour, new()
        {
            var graph = PlayableGraph.Create();
            graph.SetResolver(resolver);
            var playable = asset.CreatePlayable(graph, null);
            playable.SetDuration(duration);
            var behaviour = ((ScriptPlayable<T>)playable).GetBehaviour();
            return (behaviour, playable);
        }

        /// <summary>
        /// The camera is parented under the story root, which is the object the clip assets resolve
        /// as their root, and the assertions then read the HDRHelper.
        /// </summary>
        PlayableDirector MakeStory()
        {
            MakeCamera();
            var root = new GameObject("story");
            cam.transform.parent = root.transform;
            return root.AddComponent<PlayableDirector>();
        }

        [Fact]
        public void ColourFadeClipFadesAlongItsCurveAndReplays()
        {
            var director = MakeStory();
            var asset = ScriptableObject.CreateInstance<TLColorFadingEventAsset>();
            asset.color = Color.white;
            asset.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            asset.rootObject.exposedName = "fadeRoot";
            director.SetReferenceValue("fadeRoot", director.gameObject);
            var (fade, playable) = Play<TLColorFadingEvent>(asset, director, 2.0);
            // With a 2-second clip and 0.5-second frames, one frame reaches time 0.5, and the
            // linear curve gives 0.5 / 2 = 0.25. Three frames reach 1.5 / 2 = 0.75. The second
            // round repeats the same values, so playing again restarts from time 0, and pausing
            // closes fading.
            var frame = new FrameData { deltaTime = 0.5f };

            for (int round = 0; round < 2; round++)
            {
                fade.OnBehaviourPlay(playable, frame);
                Assert.True(hdr.OpenColorFading);
                Assert.Equal(Color.white, hdr.cf_fadingColor);
                fade.ProcessFrame(playable, frame, null);
                Assert.Equal(0.25f, hdr.cf_fadingprogress, 3);
                fade.ProcessFrame(playable, frame, null);
                fade.ProcessFrame(playable, frame, null);
                Assert.Equal(0.75f, hdr.cf_fadingprogress, 3);
                fade.OnBehaviourPause(playable, frame);
                Assert.False(hdr.OpenColorFading);
            }
        }

        [Fact]
        public void DepthOfFieldClipFocusesAlongItsCurve()
        {
            var director = MakeStory();
            var asset = ScriptableObject.CreateInstance<TLDOFEventAsset>();
            asset.focalLength = 35f;
            asset.aperture = 2.8f;
            asset.curve = AnimationCurve.Linear(0f, 2f, 1f, 12f);
            asset.rootObject.exposedName = "dofRoot";
            director.SetReferenceValue("dofRoot", director.gameObject);
            var (dof, playable) = Play<TLDOFEvent>(asset, director, 1.0);
            // With a 1-second clip, two 0.25-second frames reach t = 0.5, and the curve from 2 to
            // 12 gives 2 + 0.5 * 10 = 7. Play sets the focal length, aperture and a distance of 10
            // first, and pause closes depth of field.
            var frame = new FrameData { deltaTime = 0.25f };
            for (int round = 0; round < 2; round++)
            {
                dof.OnBehaviourPlay(playable, frame);
                Assert.True(hdr.OpenDOF);
                Assert.Equal(35f, hdr.focalLength);
                Assert.Equal(2.8f, hdr.aperture);
                Assert.Equal(10f, hdr.focusDistance);
                dof.ProcessFrame(playable, frame, null);
                dof.ProcessFrame(playable, frame, null);
                Assert.Equal(7f, hdr.focusDistance, 3);
                dof.OnBehaviourPause(playable, frame);
                Assert.False(hdr.OpenDOF);
            }
        }

        [Fact]
        public void LuaEventClipCallsTheLuaCallbackThroughTheProxy()
        {
            // The Lua callback appends "name:params" to a global log, so play must pass the
            // asset's event name and parameter string through the proxy's luacb.
            StartLua("log = {} function onEvent(name, params) table.insert(log, name .. ':' .. params) end");
            var root = new GameObject("story");
            var director = root.AddComponent<PlayableDirector>();
            var proxy = root.AddComponent<TLEventProxy>();
            proxy.luacb = Fn("onEvent");
            var asset = ScriptableObject.CreateInstance<TLLuaEventAsset>();
            asset.eventName = "shake";
            asset.eventParams = "0.5";
            asset.eventProxy.exposedName = "proxy";
            director.SetReferenceValue("proxy", proxy);
            var (evt, playable) = Play<TLLuaEvent>(asset, director, 1.0);
            evt.OnBehaviourPlay(playable, new FrameData());
            Assert.Equal("shake:0.5", LuaLog());
        }

        [Fact]
        public void TimelineHelperBindsCamerasAndEventsFromTheLuaConfig()
        {
            var root = new GameObject("story");
            var director = root.AddComponent<PlayableDirector>();
            var proxy = root.AddComponent<TLEventProxy>();
            var cams = new GameObject("Cams");
            cams.transform.parent = root.transform;
            var shot1 = new GameObject("Shot1");
            shot1.transform.parent = cams.transform;
            var vcam = shot1.AddComponent<Cinemachine.CinemachineVirtualCamera>();

            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var camTrack = timeline.CreateTrack<Cinemachine.Timeline.CinemachineTrack>(null, "cams");
            var camClip = camTrack.CreateClip<Cinemachine.Timeline.CinemachineShot>();
            camClip.displayName = "shot_a";
            var shot = (Cinemachine.Timeline.CinemachineShot)camClip.asset;
            shot.VirtualCamera.exposedName = "vcam_a";
            var eventTrack = timeline.CreateTrack<PlayableTrack>(null, "events");
            var luaAsset = (TLLuaEventAsset)eventTrack.CreateClip<TLLuaEventAsset>().asset;
            luaAsset.eventProxy.exposedName = "evt";
            var fadeAsset = (TLColorFadingEventAsset)eventTrack.CreateClip<TLColorFadingEventAsset>().asset;
            fadeAsset.rootObject.exposedName = "fade";

            // One output is returned per track, in creation order, so outputs[0] is the camera
            // track and outputs[1] the event track.
            var outputs = TimelineHelper.GetAssetOutputs(timeline);
            Assert.Equal(2, outputs.Length);
            Assert.Equal(2, TimelineHelper.GetTrackAllClips(eventTrack).Length);

            // The second config entry is a bare string. The test only requires that it is passed
            // over without stopping the binding of the table entry.
            StartLua("configs = { { clipName = 'shot_a', transformPath = 'Cams/Shot1' }, 'skipped' }");
            TimelineHelper.InitCinemachineTrack(LuaScriptMgr.Instance.lua.GetTable("configs"), root, outputs[0], outputs[1]);
            bool valid;
            // The shot named shot_a is bound to the virtual camera found at Cams/Shot1 under the
            // root. Lua event proxies bind to the root's TLEventProxy, and fade roots bind to the
            // root itself.
            Assert.Same(vcam, director.GetReferenceValue("vcam_a", out valid));
            Assert.Same(proxy, director.GetReferenceValue("evt", out valid));
            Assert.Same(root, director.GetReferenceValue("fade", out valid));

            // After the proxy is destroyed and the fade reference cleared, a second run binds the
            // fade root again.
            Object.DestroyImmediate(proxy);
            director.SetReferenceValue("fade", null);
            TimelineHelper.InitCinemachineTrack(LuaScriptMgr.Instance.lua.GetTable("configs"), root, outputs[0], outputs[1]);
            Assert.Same(root, director.GetReferenceValue("fade", out valid));
        }
    }
}
