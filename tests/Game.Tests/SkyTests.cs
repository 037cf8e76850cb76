/*
 * Checks sky and lighting components against the shader globals, materials, keywords and command
 * buffers they set. BuildSky wires a clock, sun, moon, light, sky settings, the camera's sky
 * control, light shaft settings and the environment post chain. The tests then run frames and read
 * the results back. Later tests cover the global shader controller and quality levels, the light
 * manager and its lights, scene model lights, tree wind, decals and projected shadows. Dispose
 * puts the static hardware and light levels back to 2, so one test's level does not carry into the
 * next.
 */
using System.Linq;
using SKYPARAMSCOLLECTION;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Game.Tests
{
    public class SkyTests : Scene
    {
        /// <summary>
        /// The tolerance applies on both sides of the expected value. The Vector4 form compares the
        /// length of the difference against 0.01.
        /// </summary>
        static void AssertNear(float expected, float actual, float tolerance = 0.01f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }
        static void AssertNear(Vector4 expected, Vector4 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }

        static Gradient Ramp(Color from, Color to)
        {
            // Two keys, from at 0 and to at 1, so the gradient read at 1 is exactly the to colour.
            return new Gradient { colorKeys = new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) } };
        }

        TimeCtrl time;
        SkyCtrl sky;
        EnvironCtrl environ;
        Camera cam;
        Light light;

        /// <summary>The sky scene: clock, sun, moon, light, sky settings and the camera with its sky and post chain.</summary>
        void BuildSky(float hour)
        {
            var scene = new GameObject("sky scene");
            // The scene stays inactive while references are assigned. When it is activated, each
            // component's Awake and OnEnable already see the clock, light, settings and shaders.
            scene.SetActive(false);
            GameObject Child(string n) { var g = new GameObject(n); g.transform.parent = scene.transform; return g; }

            light = Child("Directional Light").AddComponent<Light>();
            time = Child("time").AddComponent<TimeCtrl>();
            time.Sun = Child("sun");
            time.Moon = Child("moon");
            time.DirectLight = light.transform;
            time.MainLight = light;
            time.Timeline = hour;
            // A day length of 0 keeps the hour where Timeline puts it. The last clock test sets 1
            // minute to let time run.
            time.dayLengthInMinutes = 0f;

            var setting = Child("setting").AddComponent<SkySetting>();
            // The ramps make the results easy to read off: ambient goes black to white, light goes
            // red to white, sun intensity is 1 and moon intensity is 0.2.
            setting.ambientSkyColor = Ramp(Color.black, Color.white);
            setting.ambientIntensity = AnimationCurve.Constant(0f, 1f, 1f);
            setting.LightColor = Ramp(Color.red, Color.white);
            setting.directLightSunIntensity = AnimationCurve.Constant(0f, 1f, 1f);
            setting.directLightMoonIntensity = AnimationCurve.Constant(0f, 1f, 0.2f);
            setting.ExposureCurve = AnimationCurve.Constant(0f, 24f, 1f);
            setting.RayleighScatteringCurve = AnimationCurve.Constant(0f, 24f, 1f);

            var camGo = Child("Main Camera");
            camGo.tag = "MainCamera";
            cam = camGo.AddComponent<Camera>();
            sky = camGo.AddComponent<SkyCtrl>();
            sky.setting = setting;
            sky.cloudsSettings = new CloudParam { bottomCloudHeight = 1500f, topCloudHeight = 3500f };
            sky.tCtrl = time;
            sky.myCam = cam;
            sky.SunLight = Child("sun light");
            sky.skyMat = new Material(Shader.Find("Sky/Dynamic"));

            var shafts = Child("shafts").AddComponent<MyLightShaftsSettings>();
            shafts.lightShaftsColorSun = shafts.lightShaftsColorMoon = Ramp(Color.black, Color.white);
            shafts.thresholdColorSun = shafts.thresholdColorMoon = Ramp(Color.black, Color.gray);

            environ = camGo.AddComponent<EnvironCtrl>();
            environ.tCtrl = time;
            environ.sCtrl = sky;
            environ.skyMat = sky.skyMat;
            environ.skyboxMesh = new Mesh { name = "skybox" };
            environ.lightShaftsSettings = shafts;
            environ.shaderSky = Shader.Find("Sky/Dynamic");
            environ.shaderBlit = Shader.Find("Sky/Blit");
            environ.shaderClearLightShafts = Shader.Find("Sky/ClearShafts");
            environ.shaderLightShafts = Shader.Find("Sky/Shafts");
            environ.shadermyBloomCMB = Shader.Find("Sky/Bloom");
            environ.shadermyUber = Shader.Find("Sky/Uber");
            environ.shaderCopy = Shader.Find("Sky/Copy");
            // The chain test expects a 1024-wide RGBAHalf texture built from this asset.
            environ.LutAsset = TextAsset.FromBytes("lut", new byte[1024 * 32 * 4]);
            scene.SetActive(true);
        }

        [Fact]
        public void TheClockDrivesAmbientLightAndSunDayAndNight()
        {
            // At noon solarTime reads 1, so ambient and light take the white ramp ends. The light
            // copies the sun's rotation and points straight down.
            BuildSky(12f);
            EngineHost.RunFrame();
            Assert.False(time.isNight);
            AssertNear(1f, time.GameTime.solarTime);
            AssertNear(1f, RenderSettings.ambientSkyColor.r);
            Assert.Equal(Color.white, light.color);
            Assert.True(light.transform.rotation == time.Sun.transform.rotation);
            AssertNear(-1f, light.transform.forward.y);

            // At midnight the moon takes over: lunarTime is 1, the ambient is black, the light is
            // red at the moon intensity of 0.2, and the light copies the moon's rotation.
            time.Timeline = 0f;
            EngineHost.RunFrame();
            Assert.True(time.isNight);
            AssertNear(1f, time.GameTime.lunarTime);
            AssertNear(0f, RenderSettings.ambientSkyColor.r);
            Assert.Equal(Color.red, light.color);
            AssertNear(0.2f, light.intensity);
            Assert.True(light.transform.rotation == time.Moon.transform.rotation);
            Assert.True(time.Moon.transform.forward.y < -0.99f);

            time.Timeline = 6f;
            time.dayLengthInMinutes = 1f;
            // With a 1-minute day, 24 hours pass in 60 seconds, which is 0.4 hours per second. The
            // expected 6.4 after 30 frames therefore means 30 host frames make one second.
            EngineHost.RunFrames(30);
            AssertNear(6f + 0.4f, time.Timeline, 0.02f);
        }

        [Fact]
        public void SkyMaterialGetsScatteringMoonAndCloudValues()
        {
            BuildSky(12f);
            EngineHost.RunFrame();
            var mat = sky.skyMat;
            // _SunDir holds the negated forward vector of the sun light object.
            AssertNear(-sky.SunLight.transform.forward, Shader.GetGlobalVector("_SunDir"));
            AssertNear(32f, mat.GetFloat("_SunSize"));
            // x and y are the bottom and top cloud heights, and z is their gap, 3500-1500=2000.
            AssertNear(new Vector4(1500f, 3500f, 2000f, 1130810f), mat.GetVector("_CloudsParameter"));
            AssertNear(new Vector4(0.75f, 1.25f, 1f, 0f), mat.GetVector("_Gparam"));
            AssertNear(0.15f, mat.GetFloat("_MoonSize"));
            // Noon is full day: DayTime 1, NightTime 0 and a zero night horizon colour. At
            // midnight NightTime passes 0.5 and the horizon colour rises.
            Assert.Equal(1f, sky.DayTime);
            Assert.Equal(0f, sky.NightTime);
            AssertNear(Vector4.zero, mat.GetVector("_NightHorizonColor"));
            Assert.True(sky.BetaR.z > 5f * sky.BetaR.x);

            time.Timeline = 0f;
            EngineHost.RunFrame();
            Assert.True(sky.NightTime > 0.5f);
            Assert.True(mat.GetVector("_NightHorizonColor").x > 0.2f);
            // Switching the night mode to Rotation is expected to light the moon's inner corona on
            // the next frame.
            sky.setting.NightSky = SkySetting.NightModes.Rotation;
            EngineHost.RunFrame();
            Assert.True(mat.GetVector("_MoonInnerCorona").x > 0.5f);
        }

        [Fact]
        public void CameraChainRecordsSkyAndImageEffectBuffersAsTheFlagsAsk()
        {
            // 15:00 puts the sun in the afternoon, which the shaft check below relies on.
            BuildSky(15f);
            // Activating the scene records one buffer per camera event before any frame runs.
            Assert.Single(cam.GetCommandBuffers(CameraEvent.BeforeForwardOpaque));
            Assert.Single(cam.GetCommandBuffers(CameraEvent.BeforeImageEffects));
            EngineHost.RunFrame();

            var skyBuffer = cam.GetCommandBuffers(CameraEvent.BeforeForwardOpaque).Single();
            var effects = cam.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single();
            Assert.Equal("draw sky and clouds", skyBuffer.name);
            Assert.Equal("image effect", effects.name);
            // The sky mesh draw passes the shared sky material as its third argument.
            Assert.Same(sky.skyMat, skyBuffer.Find("DrawMesh").Single().args[2]);
            Assert.True(Shader.IsKeywordEnabled("_BLOOM"));
            Assert.True(Shader.IsKeywordEnabled("_LIGHT_SHAFT"));
            Assert.True(Shader.IsKeywordEnabled("_COLORGRADING"));
            Assert.True(Shader.IsKeywordEnabled("_NIGHT_OFF"));
            Assert.Contains(effects.commands, c => c.name == "SetGlobalTexture" && (string)c.args[0] == "_LightShaftTex");
            Assert.Contains(effects.commands, c => c.name == "SetGlobalTexture" && (string)c.args[0] == "_BloomTex");
            // The last blit is the uber pass, whose material carries the lookup table texture.
            var uber = effects.Find("Blit").Last();
            Assert.Equal("Sky/Uber", ((Material)uber.args[2]).shader.name);
            Assert.Equal(1024, environ.LutTexHalf.width);
            Assert.Equal(TextureFormat.RGBAHalf, environ.LutTexHalf.format);
            Assert.Same(environ.LutTexHalf, ((Material)uber.args[2]).GetTexture("_LutTex"));
            // Picks the shafts material out of all the blits by shader name. Its _SunPosition is
            // read again after the hour changes.
            var shafts = (Material)effects.Find("Blit").First(b => b.args[2] is Material m && m.shader.name == "Sky/Shafts").args[2];
            var afternoon = shafts.GetVector("_SunPosition");
            // At 15:00, z is positive and y is above 1. At 9:00, z turns negative and the uber
            // _SunColor is expected to be zero.
            Assert.True(afternoon.z > 0f && afternoon.y > 1f, afternoon.ToString());
            Assert.NotEqual(Vector4.zero, ((Material)uber.args[2]).GetVector("_SunColor"));
            // Returns the mesh of the border quad draw. Comparing it across frames shows that the
            // same mesh is reused.
            object Border() { return effects.Find("DrawMesh").First(d => ((Mesh)d.args[0]).name == "border QUAD").args[0]; }
            var border = Border();
            time.Timeline = 9f;
            EngineHost.RunFrame();
            Assert.True(shafts.GetVector("_SunPosition").z < 0f);
            Assert.Same(border, Border());
            Assert.Equal(Vector4.zero, ((Material)uber.args[2]).GetVector("_SunColor"));

            // Turning off bloom and light shafts clears their keywords and drops the _BloomTex
            // command on the next frame.
            environ.openBloom = false;
            environ.openLightShaft = false;
            EngineHost.RunFrame();
            Assert.False(Shader.IsKeywordEnabled("_BLOOM"));
            Assert.False(Shader.IsKeywordEnabled("_LIGHT_SHAFT"));
            Assert.DoesNotContain(effects.commands, c => c.name == "SetGlobalTexture" && (string)c.args[0] == "_BloomTex");

            // The cloud setter switches its keyword at once, without waiting for a frame.
            environ.OpenPerlinCloud = true;
            Assert.True(Shader.IsKeywordEnabled("_FOATCLOUD"));
            environ.OpenPerlinCloud = false;
            Assert.False(Shader.IsKeywordEnabled("_FOATCLOUD"));

            // Disabling the component removes every command buffer from the camera.
            environ.enabled = false;
            Assert.Equal(0, cam.commandBufferCount);
        }

        ShaderGlobalCtrl MakeGlobals(GameObject lowOnly = null)
        {
            var go = new GameObject("globals");
            // The object stays inactive while the fog arrays and the low-end object are set, so
            // Awake sends its globals with them in place.
            go.SetActive(false);
            var ctrl = go.AddComponent<ShaderGlobalCtrl>();
            // The arrays are indexed by level. The default level 2 gives fogStarts[2]=30, and Low
            // gives fogStarts[0]=10.
            ctrl.fogStarts = new[] { 10f, 20f, 30f, 40f };
            ctrl.fogEnds = new[] { 100f, 200f, 300f, 400f };
            ctrl.mLowNoShow = lowOnly;
            go.SetActive(true);
            return ctrl;
        }

        public override void Dispose()
        {
            // HardWareLevel and the light manager level are static and changed by the tests, so
            // both return to 2.
            ShaderGlobalCtrl.HardWareLevel = 2;
            QLightManager.SetLevel(2);
            base.Dispose();
        }

        [Fact]
        public void GlobalsAreSentOnAwakeBySettersAndEachFrame()
        {
            var ctrl = MakeGlobals();
            Assert.Same(ctrl, ShaderGlobalCtrl.Instance);
            Assert.Equal(30f, Shader.GetGlobalFloat("_GlobalFogStart"));
            Assert.True(Shader.IsKeywordEnabled("_QFOG"));
            Assert.True(Shader.HasGlobal("_O1SceneRampThreshold"));
            Assert.True(Shader.HasGlobal("_O1SceneRampSmooth"));
            // The ramp threshold is sent under the _O1 name, so the plain name stays unset. The
            // setter below writes the same _O1 global at once.
            Assert.False(Shader.HasGlobal("_SceneRampThreshold"));
            Assert.True(Shader.HasGlobal("_SceneShadowColor"));
            Assert.True(Shader.HasGlobal("unity_SHAr"));

            ctrl.SceneRampThreshold = 0.4f;
            Assert.Equal(0.4f, Shader.GetGlobalFloat("_O1SceneRampThreshold"));
            ctrl.FogColor = Color.blue;
            Assert.Equal(Color.blue, Shader.GetGlobalColor("_GlobalFogColor"));

            EngineHost.RunFrame();
            float t1 = Shader.GetGlobalFloat("_GlobalTime");
            EngineHost.RunFrame();
            // _GlobalTime advances by one FrameStep per frame.
            AssertNear(t1 + EngineHost.FrameStep, Shader.GetGlobalFloat("_GlobalTime"), 0.001f);
        }

        [Fact]
        public void GradientAmbientBecomesSphericalHarmonics()
        {
            Vector4 ar, ag, ab, br, bg, bb, c;
            LightProbeUtility.SetGradientAmbientSHCoefficients(Color.white, Color.white, Color.white, 1f, 1f, 1f, out ar, out ag, out ab, out br, out bg, out bb, out c);
            // With equal white sky, equator and ground colours only the constant term remains: ar
            // is (0,0,0,1) and the band terms are zero.
            AssertNear(new Vector4(0f, 0f, 0f, 1f), ar);
            AssertNear(Vector4.zero, br);

            LightProbeUtility.SetGradientAmbientSHCoefficients(Color.white, Color.gray, Color.black, 1f, 1f, 1f, out ar, out ag, out ab, out br, out bg, out bb, out c);
            // Evaluates lighting along +y and -y from the linear term, ar.y plus ar.w, minus the
            // c.x correction. White above and black below must give a bright up value and a dark
            // down value.
            float up = Vector4.Dot(ar, new Vector4(0f, 1f, 0f, 1f)) + Vector4.Dot(br, new Vector4(0f, 0f, 0f, 0f)) - c.x;
            float down = Vector4.Dot(ar, new Vector4(0f, -1f, 0f, 1f)) - c.x;
            Assert.True(up > 0.6f && up < 1f, "up " + up);
            Assert.True(down < 0.4f && down > 0f, "down " + down);
            // Computing the coefficients also sets unity_SHAr.
            Assert.Equal(ar, Shader.GetGlobalVector("unity_SHAr"));

            LightProbeUtility.SetGradientAmbientSHCoefficients(new Color(0.1f, 0.1f, 0.1f, 1f), Color.black, Color.black, 0.2f, 0.2f, 0.2f, out ar, out ag, out ab, out br, out bg, out bb, out c);
            // After computing a dim set, InitEditorEnv is expected to leave unity_SHAr equal to
            // those coefficients.
            ShaderGlobalCtrl.InitEditorEnv();
            Assert.Equal(ar, Shader.GetGlobalVector("unity_SHAr"));
        }

        [Fact]
        public void QualityLevelSetsLodFogLightLimitsAndHidesLowEndObjects()
        {
            var fancy = new GameObject("fancy");
            var ctrl = MakeGlobals(fancy);
            // Low caps LOD at 200, picks the first fog start, allows one direct light, hides the
            // low-end object and sets HardWareLevel to 0. Movie raises LOD to 500, allows four
            // point lights and shows the object again.
            ctrl.Level = ShaderGlobalCtrl.ProfilerLevel.Low;
            Assert.Equal(200, Shader.globalMaximumLOD);
            Assert.Equal(10f, Shader.GetGlobalFloat("_GlobalFogStart"));
            Assert.Equal(1, QLightManager.MaxDirectLight);
            Assert.False(fancy.activeSelf);
            Assert.Equal(0, ShaderGlobalCtrl.HardWareLevel);

            ctrl.Level = ShaderGlobalCtrl.ProfilerLevel.Movie;
            Assert.Equal(500, Shader.globalMaximumLOD);
            Assert.Equal(4, QLightManager.MaxPointLight);
            Assert.True(fancy.activeSelf);

            // There is one cull distance per Unity layer, 32 in all. Mid is stored under index 1
            // and the same array comes back, while High, never set, gives null.
            var far = new float[32];
            far[3] = 80f;
            ctrl.SetLayerCullDistanceByLevel(ShaderGlobalCtrl.ProfilerLevel.Mid, far);
            Assert.Same(far, ctrl.GetLayerCullDistanceByLevel(1));
            Assert.Null(ctrl.GetLayerCullDistanceByLevel(ShaderGlobalCtrl.ProfilerLevel.High));
        }

        [Fact]
        public void QLightsDriveTheLightManagerWithinTheLevelLimits()
        {
            // Adding the component makes it the Instance and creates its colour array.
            var placed = new GameObject("placed").AddComponent<QLightManager>();
            Assert.Same(placed, QLightManager.Instance);
            Assert.NotNull(placed.lightColors);
            QLight Make(QLight.QLightType type, Color color)
            {
                var go = new GameObject("qlight");
                // The object stays inactive until the type and colour are set, so the light
                // registers with them once it is enabled.
                go.SetActive(false);
                go.transform.parent = QLightManager.Instance.transform;
                var l = go.AddComponent<QLight>();
                l.LightType = type;
                l.Color = color;
                go.SetActive(true);
                return l;
            }
            var a = Make(QLight.QLightType.Directional, Color.red);
            var b = Make(QLight.QLightType.Directional, Color.green);
            var p = Make(QLight.QLightType.Point, Color.blue);
            // The two directional lights count in QLightNum and the point light counts separately.
            // Colours keep their order, red first and green second.
            Assert.Equal(2, Shader.GetGlobalInt("QLightNum"));
            Assert.Equal(1, Shader.GetGlobalInt("QPointLightNum"));
            var colors = Shader.GetGlobalVectorArray("QLightColor");
            Assert.Equal(1f, colors[0].x, 3);
            Assert.Equal(1f, colors[1].y, 3);

            // A 90-degree turn about x points the light straight down, so after a frame one stored
            // direction has a y of magnitude 1.
            a.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            EngineHost.RunFrame();
            Assert.Contains(QLightManager.Instance.lightDirs, d => Mathf.Abs(Mathf.Abs(d.y) - 1f) < 0.01f);

            // Level 0 limits the count to one. After b is turned off, level 2 still finds only a.
            QLightManager.SetLevel(0);
            Assert.Equal(1, Shader.GetGlobalInt("QLightNum"));
            b.gameObject.SetActive(false);
            QLightManager.SetLevel(2);
            Assert.Equal(1, Shader.GetGlobalInt("QLightNum"));

            // A light outside the manager's children still registers, and changing p to
            // directional moves it across at once. The lights a, loose and p then make 3, with no
            // point lights left.
            new GameObject("loose").AddComponent<QLight>();
            p.LightType = QLight.QLightType.Directional;
            Assert.Equal(3, Shader.GetGlobalInt("QLightNum"));
            Assert.Equal(0, Shader.GetGlobalInt("QPointLightNum"));
        }

        [Fact]
        public void SceneModelLightsSendTheirGlobals()
        {
            var go = new GameObject("scene light");
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var main = go.AddComponent<SceneModelLight>();
            // The rotation points forward along (0,-1,0), and the global holds its negation,
            // (0,1,0).
            AssertNear(new Vector4(0f, 1f, 0f, 0f), Shader.GetGlobalVector("_QSceneLightDir"));
            Assert.Equal(0.12f, Shader.GetGlobalFloat("_QShadowFalloff"));
            main.SetBackLight(new Vector3(0f, 0f, 0f), Color.red, 2f);
            // The intensity of 2 multiplies all four channels of red, alpha included.
            Assert.Equal(new Color(2f, 0f, 0f, 2f), Shader.GetGlobalColor("_QSceneBackLightColor"));
            main.shadowHeight = 3f;
            // Reset sends the new shadow height to its global.
            main.Reset();
            Assert.Equal(3f, Shader.GetGlobalFloat("_QShadowHeight"));

            var pointGo = new GameObject("point");
            pointGo.SetActive(false);
            pointGo.transform.position = new Vector3(0f, 1f, 3f);
            var point = pointGo.AddComponent<SceneModelPointLight>();
            // Intensity follows elapsed real time. After AllReset it starts near 0, and after a 60
            // ms sleep and a frame the red channel is expected to exceed 0.04.
            point.pointLightIntensity = AnimationCurve.Linear(0f, 0f, 1000f, 1000f);
            pointGo.SetActive(true);
            Assert.Equal(new Vector4(0f, 1f, 3f, 5f), Shader.GetGlobalVector("_QPointLightDir"));
            point.AllReset();
            Assert.True(Shader.GetGlobalColor("_QPointLightColor").r < 0.05f);
            System.Threading.Thread.Sleep(60);
            EngineHost.RunFrame();
            Assert.True(Shader.GetGlobalColor("_QPointLightColor").r > 0.04f);
            // The shadow light position is the point position raised from 1 to 3 in y.
            Assert.Equal(new Vector4(0f, 3f, 3f, 5f), Shader.GetGlobalVector("_QPointShadowLightDir"));

            var t15 = new GameObject("t15").AddComponent<SceneModelLightT15>();
            AssertNear(new Vector4(0f, 0f, 1f, 0f), Shader.GetGlobalVector("_CustomLightDir"));
            t15.projRotation = Quaternion.Euler(0f, 0f, 90f);
            t15.lightIntensity = 2f;
            // ApplyUniform pushes the new rotation and intensity into the globals checked below.
            t15.ApplyUniform();
            AssertNear(new Vector4(1f, 0f, 0f, 0f), Shader.GetGlobalVector("_ProjDir"));
            Assert.Equal(2f, Shader.GetGlobalFloat("_CustomLightIntensity"));
        }

        [Fact]
        public void TreeWindEasesAndDecalsSendTheirMatrix()
        {
            var tree = new GameObject("tree");
            var mat = new Material(Shader.Find("Scene/SpeedTree"));
            tree.AddComponent<MeshRenderer>().sharedMaterial = mat;
            var wind = tree.AddComponent<TreeWindManager>();
            wind.direct = new Vector2(1f, 0f);
            wind.changeWindPerTime = 1f;
            EngineHost.RunFrame();
            // The first frame picks up the renderer's shared material.
            Assert.Same(mat, wind.mat);
            var values = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 60; i++)
            {
                EngineHost.RunFrame();
                values.Add(mat.GetVector("WindSpeed").x);
            }
            // Over 60 frames the x speed eases within -1 to 1 and takes more than 20 distinct
            // values. y stays 0 because the direction has no y part.
            Assert.All(values, v => Assert.InRange(v, -1f, 1f));
            Assert.True(values.Distinct().Count() > 20);
            Assert.Equal(0f, mat.GetVector("WindSpeed").y);

            var decal = new GameObject("decal");
            decal.transform.position = new Vector3(1f, 2f, 3f);
            var renderer = decal.AddComponent<MeshRenderer>();
            decal.AddComponent<Decals>();
            EngineHost.RunFrame();
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            // A frame later, the renderer's property block holds the transform's world-to-local
            // matrix.
            Assert.Equal(decal.transform.worldToLocalMatrix, block.GetMatrix("__WorldToObject"));
        }

        [Fact]
        public void ProjectedShadowsRecordTheAddedObjectsAndTurnOff()
        {
            // Touches the shared resource singleton, which Scene cleared, so it exists before
            // shadows are enabled.
            ResCommon.instance.ToString();
            var mainCam = new GameObject("Main Camera");
            mainCam.tag = "MainCamera";
            mainCam.AddComponent<Camera>();
            mainCam.transform.position = new Vector3(0f, 5f, -5f);
            var role = new GameObject("role");
            var body = new GameObject("body");
            body.transform.parent = role.transform;
            var skin = body.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMaterial = new Material(Shader.Find("Role/Body")) { name = "zj_body" };
            var weapon = new GameObject("weapon");
            weapon.transform.parent = role.transform;
            weapon.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Role/Body")) { name = "zj_weapon" };

            ProjectionShadowMap.EnableShadow(true);
            var shadows = ProjectionShadowMap.instance;
            shadows.MainCameraTrans = mainCam.transform;
            shadows.mainRoleTrans = role.transform;
            Assert.Equal("SceneShadowMap", shadows.renderTexture.name);
            Assert.Same(shadows.renderTexture, Shader.GetGlobalTexture("_ShadowMapTex"));

            // Adding the role records one draw for each skinned renderer under it, body and
            // weapon.
            shadows.AddGameObject(role);
            EngineHost.RunFrames(2);
            var cam = shadows.GetComponent<Camera>();
            var buffer = cam.GetCommandBuffers(CameraEvent.BeforeImageEffects).Single();
            Assert.Equal(2, buffer.Find("DrawRenderer").Count);
            Assert.NotEqual(Matrix4x4.zero, Shader.GetGlobalMatrix("_shadowMapProjectionMatrix"));

            // A null object only logs its message. Hiding by child name then drops the weapon, and
            // removing an object never added leaves the draws as they are.
            shadows.SetShadowObjHide(null, "body");
            Assert.True(Logged("SetShadowObjHide obj is null!"));
            shadows.SetShadowObjHide(role, "weapon");
            shadows.RemoveGameObjectFromShadow(new GameObject("other"));
            EngineHost.RunFrame();
            Assert.Same(skin, buffer.Find("DrawRenderer").Single().args[0]);

            shadows.shadowHeight = 20f;
            // The far plane is set to twice the shadow height, 2*20=40.
            Assert.Equal(40f, cam.farClipPlane);
            shadows.OpenSceneShadow(false);
            Assert.False(cam.enabled);
            shadows.Clear();
            Assert.Equal(0, cam.commandBufferCount);

            ProjectionShadowMap.EnableShadow(false);
            // With shadows off, the global shadow texture is expected to be black at its first
            // pixel and the render texture to be gone.
            Assert.Equal("black", ShadowColorName());
            Assert.Null(shadows.renderTexture);
        }

        /// <summary>
        /// Reads pixel (0,0) of the global shadow texture and names it black or other.
        /// </summary>
        static string ShadowColorName()
        {
            var tex = (Texture2D)Shader.GetGlobalTexture("_ShadowMapTex");
            return tex.GetPixel(0, 0) == Color.black ? "black" : "other";
        }
    }
}
