/*
 * Tests the weather system by driving a fresh WeatherController through bundle registration,
 * effect configuration, begin and stop calls and simulated frames from EngineHost, then reading
 * back material properties, transforms, particle settings and the log. Each test follows the same
 * order: register the effect's bundle, configure it, begin it with a camera or target and a
 * quality level, advance frames so the per-frame updates and tweens run, then stop it. Lightning
 * meshes, the proxy component that applies presets and forwards strikes and flashes to a Lua stub,
 * and the water displacement and lighting components are also covered.
 */
using System.Linq;
using UnityEngine;
using UnityStandardAssets.Water;
using WeatherSystem;
using Xunit;

namespace Game.Tests
{
    public class WeatherTests : Scene
    {
        const string RainPath = "model/weather/weather_rainy.unity3d";
        const string SplashPath = "model/weather/weather_splashing.unity3d";
        const string SnowPath = "model/weather/weather_snowy.unity3d";

        readonly WeatherController controller;

        public WeatherTests()
        {
            // Clearing the singleton makes GetInstance build a new controller, so state from one
            // test cannot leak into the next.
            WeatherController.Instance = null;
            controller = WeatherController.GetInstance();
        }

        static Camera MakeCamera()
        {
            // Tagged as the main camera so code that looks up the main camera by tag finds this
            // one.
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        /// <summary>
        /// The range is inclusive, so a value exactly tolerance away still passes.
        /// </summary>
        static void AssertNear(float expected, float actual, float tolerance = 0.01f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

        /// <summary>
        /// Unlike the float overload this uses a strict bound on the distance, and the message
        /// shows both vectors when it fails.
        /// </summary>
        static void AssertNear(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }

        void ConfigRain(Color color)
        {
            // The float list is laid out as four rows of seven after speed and two zeros, and the
            // tests read them back through the material: _Layer1Params takes the first row's
            // values 1, 2, 5 and 6 (0.05, 0.19, 2, 1), and _ColorCutOff collects the seventh value
            // of each row (0.44, 0.26, 0.21, 0.2).
            controller.ConfigRainEffect(color, 9f, 0f, 0f,
                0.05f, 0.19f, 12.5f, 10.5f, 2f, 1f, 0.44f,
                0.2f, 0.15f, 40f, 38f, 1.69f, 4f, 0.26f,
                0.05f, 0.24f, 38.5f, 40.64f, 1f, 15f, 0.21f,
                0.05f, 0.23f, 54.29f, 100f, 0.92f, 15f, 0.2f,
                6.5f);
        }

        [Fact]
        public void RegisteringLoadsEachEffectAndAMissingBundleLeavesItIncomplete()
        {
            controller.RegistRain(RainPath);
            controller.RegistRainSplashes(SplashPath);
            controller.RegistSnow(SnowPath);
            // Lightning registers with an empty path and is still expected to report Complete.
            controller.RegistLightning("");

            foreach (var name in new[] { "Rain", "RainSplashes", "Snow", "Lightning" })
                Assert.NotNull(controller.gameObject.transform.Find(name));
            foreach (var type in new[] { WeatherController.WeatherType.RainStreak, WeatherController.WeatherType.RainSplashes, WeatherController.WeatherType.Snow, WeatherController.WeatherType.LightningStrike })
                Assert.Equal((int)Weather.Status.Complete, controller.QueryWeatherInitStatus(type));
            Assert.Equal("RainDiffuse", controller.rain.rainMat.GetTexture("_MainTex").name);
            Assert.Equal("DoubleCone", controller.rain.rainConeTrans.GetComponent<MeshFilter>().sharedMesh.name);
            // LightningFlash is never registered here, so its status stays at 0.
            Assert.Equal(0, controller.QueryWeatherInitStatus(WeatherController.WeatherType.LightningFlash));

            WeatherController.Instance = null;
            var other = WeatherController.GetInstance();
            // A bundle path that cannot be loaded leaves rain Incomplete, deactivates its object
            // and logs the termination message.
            other.RegistRain("model/weather/weather_missing.unity3d");
            Assert.Equal((int)Weather.Status.Incomplete, other.QueryWeatherInitStatus(WeatherController.WeatherType.RainStreak));
            Assert.False(other.rain.gameObject.activeSelf);
            Assert.True(Logged("[WEATHER] Failed to do initiation!Rain terminated."));
            // Beginning an effect whose init failed does nothing beyond logging that the weather
            // is not available.
            other.BeginRaining(MakeCamera(), null, Weather.Quality.Low);
            Assert.True(Logged("[WEATHER][BeginCheck] Weather not available."));
        }

        [Fact]
        public void RainFollowsTheCameraTiltsWithMovementAndTweensItsColour()
        {
            controller.RegistRain(RainPath);
            var red = new Color(1f, 0f, 0f, 0.5f);
            ConfigRain(red);
            var mat = controller.rain.rainMat;
            Assert.Equal(new Vector4(0.05f, 0.19f, 2f, 1f), mat.GetVector("_Layer1Params"));
            Assert.Equal(new Vector4(0.44f, 0.26f, 0.21f, 0.2f), mat.GetVector("_ColorCutOff"));
            Assert.Equal(red, mat.GetColor("_Color"));

            var cam = MakeCamera();
            var mover = new GameObject("role").transform;
            controller.BeginRaining(cam, mover, Weather.Quality.Low);
            cam.transform.position = new Vector3(5f, 2f, 3f);
            EngineHost.RunFrame();
            // After one frame the rain cone sits exactly at the camera's position.
            Assert.Equal(cam.transform.position, controller.rain.rainConeTrans.position);
            AssertNear(9f, mat.GetFloat("_RainSpeed"));
            Assert.NotEqual(Matrix4x4.zero, mat.GetMatrix("_RainCameraProjectionMatrix"));
            // At Low quality no depth texture is attached to the depth camera.
            Assert.Null(controller.rain.depthCam.targetTexture);

            for (int i = 0; i < 5; i++)
            {
                cam.transform.position += new Vector3(0.5f, 0f, 0f);
                EngineHost.RunFrame();
            }
            // The camera moves 0.5 per frame for five frames; the cone is expected to tilt from
            // straight down by atan(0.2·15/9) ≈ 18.4°, where 9 matches the speed read back as
            // _RainSpeed, within half a degree.
            float tilt = Vector3.Angle(Vector3.down, controller.rain.rainConeTrans.rotation * Vector3.down);
            AssertNear(Mathf.Atan(0.2f * 15f / 9f) * Mathf.Rad2Deg, tilt, 0.5f);

            controller.StopRaining();
            Assert.False(controller.rain.gameObject.activeSelf);

            // High quality turns on the depth camera and gives the collision camera a render
            // target, and after a frame the depth texture is bound to the rain material.
            controller.BeginRaining(cam, mover, Weather.Quality.High);
            Assert.True(controller.rain.depthCam.gameObject.activeSelf);
            Assert.NotNull(controller.rain.rainCollisionCam.targetTexture);
            EngineHost.RunFrame();
            Assert.Same(controller.rain.depthCam.targetTexture, mat.GetTexture("_MainCameraDepthMap"));
            controller.StopRaining();

            var blue = new Color(0f, 0f, 1f, 1f);
            var target = new Color(0.9f, 0.8f, 0.7f, 0.6f);
            // Tweens the rain colour from red to target over one second with cubic ease-in; green
            // goes from 0 to 0.8, so part way it stays low (0.8·0.5³ = 0.1 at the halfway point),
            // and after 35 frames in all it must equal target exactly.
            controller.BeginRaining(cam, mover, red, target, 1f, TweenType.Cubic_EaseIn, Weather.Quality.Low);
            EngineHost.RunFrames(15);
            var mid = mat.GetColor("_Color");
            Assert.InRange(mid.g, 0.05f, 0.15f);
            EngineHost.RunFrames(20);
            Assert.Equal(target, mat.GetColor("_Color"));
        }

        [Fact]
        public void DownSampledRainRendersIntoASmallerTextureAndComposites()
        {
            controller.RegistRain(RainPath);
            var cam = MakeCamera();
            Screen.width = 1920;
            Screen.height = 1080;
            // The first scale factor sets the offscreen width: 1920 × 0.7 = 1344.
            controller.BeginRaining_DownSample(cam, null, Weather.Quality.Low, 0.7f, 0.9f);
            Assert.Equal(1344, GameObject.Find("PostProcesCam").GetComponent<Camera>().targetTexture.width);
            controller.StopRaining();
            Screen.width = 1280;
            Screen.height = 720;
            // At 1280×720 with factor 0.5 the offscreen texture is 640×360, checked below.
            controller.BeginRaining_DownSample(cam, null, Weather.Quality.Low, 0.5f, 0.6f);
            var adapter = cam.GetComponent<RainDownSampledAdapter>();
            Assert.NotNull(adapter);
            var dsCam = GameObject.Find("PostProcesCam").GetComponent<Camera>();
            Assert.True(dsCam.enabled);
            Assert.Equal(640, dsCam.targetTexture.width);
            Assert.Equal(360, dsCam.targetTexture.height);
            int postLayer = LayerMask.NameToLayer("PostProcess");
            // The rain cone is moved to the PostProcess layer and that layer is removed from the
            // main camera's mask, so only the downsampled camera draws the rain.
            Assert.Equal(postLayer, controller.rain.rainConeTrans.gameObject.layer);
            Assert.Equal(0, cam.cullingMask & (1 << postLayer));

            EngineHost.RunFrame();
            Assert.Same(cam.transform, dsCam.transform.parent);
            // The small texture is composited back with a blit that uses it as the source.
            Assert.Contains(Graphics.FrameDraws, d => d.kind == "Blit" && d.sourceTexture == dsCam.targetTexture);

            controller.StopRaining();
            // Stopping disables the downsampled camera and moves the cone off the PostProcess
            // layer.
            Assert.False(dsCam.enabled);
            Assert.NotEqual(postLayer, controller.rain.rainConeTrans.gameObject.layer);
        }

        [Fact]
        public void SplashGridsFollowAndRecentreOnTheTarget()
        {
            controller.RegistRainSplashes(SplashPath);
            controller.ConfigRainSplashesEffect(120, 30, 18f, 0.2f, 0.2f, new Vector4(3, 3, 3, 1));
            var target = new GameObject("role").transform;
            controller.BeginRainSplashing(target, Weather.Quality.Low);
            var grids = controller.rainSplashes.GetComponentsInChildren<ParticleSystem>();
            // A three-by-three set of particle grids surrounds the target, each grid as wide as
            // the configured size of 18.
            Assert.Equal(9, grids.Length);
            ParticleSystem Grid(string n) { return grids.First(g => g.name == n); }
            // The centre grid uses a donut shape and takes the configured maximum of 120
            // particles.
            Assert.Equal(ParticleSystemShapeType.Donut, Grid("Center").shape.shapeType);
            Assert.Equal(120, Grid("Center").main.maxParticles);
            Assert.Equal(new Vector3(18f, 0f, 18f), Grid("Left").shape.scale);
            // The left neighbour sits one grid width (18) to the left of the target at the origin.
            AssertNear(-18f, Grid("Left").transform.position.x);

            target.position = new Vector3(18f, 0f, 0f);
            EngineHost.RunFrame();
            // Moving the target by one grid width recentres the grids on it, and the centre keeps
            // its donut shape.
            AssertNear(18f, Grid("Center").transform.position.x);
            Assert.Equal(ParticleSystemShapeType.Donut, Grid("Center").shape.shapeType);

            // A large jump in both x and z still recentres the grid on the target after a single
            // frame.
            target.position = new Vector3(100f, 0f, 50f);
            EngineHost.RunFrame();
            AssertNear(100f, Grid("Center").transform.position.x);
            AssertNear(50f, Grid("Center").transform.position.z);

            controller.StopRainSplashing();
            Assert.False(controller.rainSplashes.gameObject.activeSelf);
            // Stopping also deactivates the child grids, not only the parent object.
            Assert.False(Grid("Center").gameObject.activeSelf);

            controller.BeginRainRipples();
            // Ripples are toggled through a global shader keyword rather than through particles.
            Assert.True(Shader.IsKeywordEnabled("_RIPPLES_ENABLED"));
            controller.StopRainRipples();
            Assert.False(Shader.IsKeywordEnabled("_RIPPLES_ENABLED"));
        }

        [Fact]
        public void SnowScalesTheDomeAndPlacesTheEmittersAroundTheMover()
        {
            controller.RegistSnow(SnowPath);
            controller.ConfigSnowEffect(10f, 0.3f, 1.5f, 2f, 0.75f, 0.01f, -0.03f, 1f, 0.25f, -0.01f, -0.05f,
                new Vector4(0.9f, 0.9f, 1f, 0.5f), Vector4.one,
                2.5f, 8, 25f, new Vector3(20, 20, 1), new Vector3(-3, -15, 0), new Vector3(-1, -7, 0),
                1.5f, 40, new Vector3(28, 20, 1), new Vector3(-10, -60, 1), new Vector3(-20, -10, -1), 25f, 15, 0f, 0f,
                new Vector4(2, 2, 2, 1), 3f, 150, new Vector3(80, 28, 16), 7f, 25f, 25f, 34, 0f, 0f);
            var dome = controller.snow.transform.Find("ColdDome");
            Assert.Equal(new Vector3(65f, 65f, 65f), dome.localScale);
            var domeMat = dome.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(new Vector4(0.3f, 0.3f, 0.3f, 1f), domeMat.GetVector("_Layer0Color"));
            Assert.Equal("LayerTex", domeMat.GetTexture("_Layer0Tex").name);
            var fix = controller.snow.transform.Find("SnowStretch_FIX").GetComponent<ParticleSystem>();
            // The fixed stretch emitter's rate is the configured count divided by the configured
            // period: 8 / 2.5 = 3.2.
            AssertNear(8f / 2.5f, fix.emission.rateOverTime.constant);

            var ground = new GameObject("ground").transform;
            ground.position = new Vector3(0f, 5f, 0f);
            var mover = new GameObject("role").transform;
            mover.position = new Vector3(10f, 2f, 0f);
            // The mover faces +x, so forward offsets in the expected positions below appear on the
            // x axis.
            mover.rotation = Quaternion.LookRotation(Vector3.right);
            controller.BeginSnowing(ground, mover, Weather.Quality.Medium);
            EngineHost.RunFrame();
            // The dome follows the mover's x and z but takes its height from the ground transform
            // (y = 5).
            AssertNear(new Vector3(10f, 5f, 0f), dome.position);
            AssertNear(new Vector3(20f, 27f, 0f), fix.transform.position);
            var pieces = controller.snow.transform.Find("SnowPieces");
            AssertNear(new Vector3(44f, 27f, 0f), pieces.position);

            controller.StopSnowing();
            Assert.False(controller.snow.gameObject.activeSelf);
        }

        static void ConfigLightning(WeatherController c)
        {
            c.ConfigLightningEffect(3, 3, 20, 45f, 10f, 20f, 0.7f, 2f, 100f, 80f, 10f, 0f, 8, 8, 1, 2,
                Color.white, new Color(0.8f, 0.5f, 0.9f, 1f), 0.35f, 45f, 0.7f, 2f);
        }

        [Fact]
        public void LightningBuildsBoltsOverFramesAndTweensTheirIntensity()
        {
            controller.RegistLightning("");
            ConfigLightning(controller);
            // Three bolts begin at intensity 10 and tween linearly to 2 over 0.5 s; their meshes
            // are not built yet.
            controller.BeginLightning(new Vector2(5f, 5f), 10f, 2f, 0.5f, TweenType.Linear, Weather.Quality.High);
            var cores = controller.lightning.GetComponentsInChildren<LightningCore>();
            Assert.Equal(3, cores.Length);
            Assert.Null(cores[0].GetComponent<MeshFilter>().sharedMesh);
            AssertNear(10f, cores[0].intensity);
            Assert.Equal(new Color(0.8f, 0.5f, 0.9f, 1f), (Color)cores[0].insideColor, new ColorComparer());

            EngineHost.RunFrames(3);
            // A second begin three frames later while bolts exist must not break the running
            // tween.
            controller.BeginLightning(new Vector2(5f, 5f), 10f, 2f, 0.5f, TweenType.Linear, Weather.Quality.High);
            EngineHost.RunFrames(8);
            float mid = cores[0].intensity;
            // Part way through the tween the intensity lies strictly between start and end values.
            Assert.InRange(mid, 2.5f, 9.5f);
            EngineHost.RunFrames(20);
            AssertNear(2f, cores[0].intensity);
            var meshes = cores.Select(core => core.GetComponent<MeshFilter>().sharedMesh).ToArray();
            foreach (var mesh in meshes)
            {
                Assert.NotNull(mesh);
                Assert.True(mesh.vertexCount >= 4);
            }
            // The second vertex differs between all three meshes, so each bolt gets its own path.
            Assert.Equal(3, meshes.Select(m => m.vertices[1]).Distinct().Count());
            Assert.DoesNotContain(Log, l => l.Contains("Exception"));

            // Passing true removes the cores; after one frame none remain, even inactive ones, and
            // the lightning object is off.
            controller.StopLightning(true);
            EngineHost.RunFrame();
            Assert.Empty(controller.lightning.GetComponentsInChildren<LightningCore>(true));
            Assert.False(controller.lightning.gameObject.activeSelf);
        }

        /// <summary>
        /// Compares colours on r, g and b within 0.01 and ignores alpha.
        /// </summary>
        class ColorComparer : System.Collections.Generic.IEqualityComparer<Color>
        {
            public bool Equals(Color a, Color b) { return Mathf.Abs(a.r - b.r) < 0.01f && Mathf.Abs(a.g - b.g) < 0.01f && Mathf.Abs(a.b - b.b) < 0.01f; }
            /// <summary>
            /// Every colour hashes to the same value, which keeps the hash consistent with the
            /// tolerance-based equality.
            /// </summary>
            public int GetHashCode(Color c) { return 0; }
        }

        [Fact]
        public void LightningMeshIsARibbonOfTheSegmentWidth()
        {
            var points = new System.Collections.Generic.List<Vector3> { Vector3.zero, new Vector3(0f, -10f, 0f), new Vector3(0f, -20f, 0f) };
            // Three points and width 2 give a ribbon with two vertices per point (six) and two
            // triangles per segment (four triangles, twelve indices).
            LightningMeshBuilder.CreateMesh(points, 2f, out var v20, out var v21, out var v0, out var v1, out var v2, out var v3,
                out var verts, out var uvs, out var colors, out var tangents, out var normals, out var tris, out var uv3s);
            Assert.Equal(6, verts.Length);
            Assert.Equal(12, tris.Length);
            // The two vertices laid down for each point are separated by the full width.
            AssertNear(2f, Vector3.Distance(verts[0], verts[1]));
            Assert.Equal(verts[4], v2);
            Assert.Equal(verts[0], v20);
            Assert.All(tris, t => Assert.InRange(t, 0, 5));
        }

        [Fact]
        public void ProxyRegistersAppliesPresetsStrikesAndStops()
        {
            var proxy = new GameObject("weather test").AddComponent<WeatherControllerProxy>();
            // One frame runs the proxy's start, which registers the effects on the shared
            // singleton controller.
            EngineHost.RunFrame();
            Assert.True(proxy.hasMainStart);
            Assert.False(proxy.isMainStartRunning);
            Assert.Same(controller, proxy.controller);
            Assert.NotNull(controller.rain);
            Assert.NotNull(controller.snow);

            var preset = proxy.LoadRainConfigPreset(2);
            proxy.ApplyRainConfig();
            Assert.Equal(preset.rainColor, controller.rain.rainMat.GetColor("_Color"));
            // Rain preset 2 also sets the splash particle limit to 60.
            Assert.Equal(60, controller.rainSplashes.maxParticles);
            proxy.LoadSnowConfigPreset();
            proxy.ApplySnowConfig();
            Assert.Equal(70f * 6.5f, controller.snow.transform.Find("ColdDome").localScale.x, 3);

            proxy.LoadLightningConfigPreset();
            proxy.ApplyLightningConfig();
            // With no strike tween data the strike test still brings up three bolts.
            proxy.strikeTweenData = null;
            proxy.BeginStrikeTest();
            Assert.True(controller.lightning.gameObject.activeSelf);
            Assert.Equal(3, controller.lightning.GetComponentsInChildren<LightningCore>().Length);
            EngineHost.RunFrames(25);
            Assert.All(controller.lightning.GetComponentsInChildren<LightningCore>(), c => Assert.NotNull(c.GetComponent<MeshFilter>().sharedMesh));

            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Root, "lua", "scene"));
            // Writes a Lua stub whose BeginStrike and BeginFlash record what they receive in a log
            // table instead of drawing anything.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Root, "lua", "scene", "weather_ctrl.lua"),
                "WeatherCtrl = { GetInstance = function() return WeatherCtrl end, " +
                "BeginStrike = function(self, c, data, q) table.insert(log, 'strike ' .. #data .. ' ' .. data[2].from .. ' ' .. q) end, " +
                "BeginFlash = function(self, data) table.insert(log, 'flash ' .. #data .. ' ' .. data[1].to) end }");
            StartLua("log = {} Vector2 = { New = function(x, y) return { x = x, y = y } end } TweenType = { Linear = 1, Cubic_EaseIn = 2 }");
            // Resolves Lua module names to files under the test root so the stub is found as
            // scene/weather_ctrl.lua.
            LuaScriptMgr.Instance.LuaPath = name => System.IO.Path.Combine(Root, "lua", name + ".lua");
            // Marking the main start as running sends strikes and flashes through Lua; the log
            // shows three strike entries, a second entry with from 12 and quality 2 for Medium,
            // and four flash entries whose first has to = 3.
            proxy.isMainStartRunning = true;
            proxy.quality = Weather.Quality.Medium;
            proxy.BeginStrikeTest();
            proxy.BeginFlashTest();
            Assert.Equal("strike 3 12 2,flash 4 3", LuaLog());

            var unconfigured = new GameObject("bare").AddComponent<WeatherControllerProxy>();
            unconfigured.strikeTweenData = new[] { new WeatherControllerProxy.StrikeTweenData(1f, 2f, 0.1f, TweenType.Linear, 0f) };
            // A proxy that never ran its setup is given one strike entry and must not throw.
            unconfigured.BeginStrikeTest();

            // Quitting the application stops lightning, rain and snow together.
            proxy.SendMessage("OnApplicationQuit");
            Assert.False(controller.lightning.gameObject.activeSelf);
            Assert.False(controller.rain.gameObject.activeSelf);
            Assert.False(controller.snow.gameObject.activeSelf);
        }

        [Fact]
        public void WaterSwitchesDisplacementAndLightsItsMaterial()
        {
            var water = new GameObject("water");
            var displace = water.AddComponent<Displace>();
            // Adding Displace also brings a WaterBase and turns the displacement-on keyword on.
            Assert.NotNull(water.GetComponent<WaterBase>());
            Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
            Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
            displace.enabled = false;
            // Disabling the component swaps the keywords so exactly one of the two is enabled.
            Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
            Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));

            var mat = new Material(Shader.Find("Water"));
            water.GetComponent<WaterBase>().sharedMaterial = mat;
            var light = new GameObject("sun").transform;
            light.rotation = Quaternion.Euler(50f, 30f, 0f);
            water.AddComponent<SpecularLighting>().specularLight = light;
            EngineHost.RunFrame();
            // Each frame the specular light's forward direction is written into the water
            // material.
            Assert.Equal((Vector4)light.forward, mat.GetVector("_WorldLightDir"));
        }
    }
}
