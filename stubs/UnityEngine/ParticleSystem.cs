// Stand-in of UnityEngine.ParticleSystem: the modules are handles onto values stored on the system,
// as in Unity; no particles are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Donut = 17, Rectangle = 18 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemRenderSpace { View = 0, World = 1, Local = 2, Facing = 3, Velocity = 4 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.Constant ? constantMax : Mathf.Lerp(constantMin, constantMax, time); }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Color color { get { return colorMax; } set { colorMin = colorMax = value; } }
            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        bool m_Playing;

        internal T Get<T>(string key, T fallback) { object v; return m_Values.TryGetValue(key, out v) ? (T)v : fallback; }
        internal void Set(string key, object value) { m_Values[key] = value; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        /// <summary>
        /// Nothing here ever clears m_Playing, so with loop false this stays true; Unity stops a
        /// non-looping system once its duration has passed and its particles have died.
        /// </summary>
        public bool isPlaying { get { return m_Playing && gameObject.activeInHierarchy; } }

        internal override void OnBecameEnabled() { if (main.playOnAwake) m_Playing = true; }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get { return s.Get("duration", 5f); } set { s.Set("duration", value); } }
            public bool loop { get { return s.Get("loop", true); } set { s.Set("loop", value); } }
            public bool prewarm { get { return s.Get("prewarm", false); } set { s.Set("prewarm", value); } }
            public bool playOnAwake { get { return s.Get("playOnAwake", true); } set { s.Set("playOnAwake", value); } }
            public MinMaxCurve startDelay { get { return s.Get("startDelay", new MinMaxCurve(0f)); } set { s.Set("startDelay", value); } }
            public MinMaxCurve startLifetime { get { return s.Get("startLifetime", new MinMaxCurve(5f)); } set { s.Set("startLifetime", value); } }
            public MinMaxCurve startSpeed { get { return s.Get("startSpeed", new MinMaxCurve(5f)); } set { s.Set("startSpeed", value); } }
            public bool startSize3D { get { return s.Get("startSize3D", false); } set { s.Set("startSize3D", value); } }
            public MinMaxCurve startSize { get { return s.Get("startSize", new MinMaxCurve(1f)); } set { s.Set("startSize", value); } }
            public MinMaxCurve startSizeX { get { return s.Get("startSizeX", new MinMaxCurve(1f)); } set { s.Set("startSizeX", value); } }
            public MinMaxCurve startSizeY { get { return s.Get("startSizeY", new MinMaxCurve(1f)); } set { s.Set("startSizeY", value); } }
            public MinMaxCurve startSizeZ { get { return s.Get("startSizeZ", new MinMaxCurve(1f)); } set { s.Set("startSizeZ", value); } }
            public MinMaxCurve startRotation { get { return s.Get("startRotation", new MinMaxCurve(0f)); } set { s.Set("startRotation", value); } }
            public float randomizeRotationDirection { get { return s.Get("randomizeRotationDirection", 0f); } set { s.Set("randomizeRotationDirection", value); } }
            public MinMaxGradient startColor { get { return s.Get("startColor", new MinMaxGradient(Color.white)); } set { s.Set("startColor", value); } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.Get("simulationSpace", ParticleSystemSimulationSpace.Local); } set { s.Set("simulationSpace", value); } }
            public int maxParticles { get { return s.Get("maxParticles", 1000); } set { s.Set("maxParticles", value); } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.Get("emission.enabled", true); } set { s.Set("emission.enabled", value); } }
            public MinMaxCurve rateOverTime { get { return s.Get("emission.rateOverTime", new MinMaxCurve(10f)); } set { s.Set("emission.rateOverTime", value); } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.Get("shape.enabled", true); } set { s.Set("shape.enabled", value); } }
            public ParticleSystemShapeType shapeType { get { return s.Get("shape.shapeType", ParticleSystemShapeType.Cone); } set { s.Set("shape.shapeType", value); } }
            public Vector3 scale { get { return s.Get("shape.scale", Vector3.one); } set { s.Set("shape.scale", value); } }
            public Vector3 rotation { get { return s.Get("shape.rotation", Vector3.zero); } set { s.Set("shape.rotation", value); } }
            public float radius { get { return s.Get("shape.radius", 1f); } set { s.Set("shape.radius", value); } }
            public float donutRadius { get { return s.Get("shape.donutRadius", 0.2f); } set { s.Set("shape.donutRadius", value); } }
            public float randomDirectionAmount { get { return s.Get("shape.randomDirectionAmount", 0f); } set { s.Set("shape.randomDirectionAmount", value); } }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.Get("tsa.enabled", false); } set { s.Set("tsa.enabled", value); } }
            public int numTilesX { get { return s.Get("tsa.numTilesX", 1); } set { s.Set("tsa.numTilesX", value); } }
            public int numTilesY { get { return s.Get("tsa.numTilesY", 1); } set { s.Set("tsa.numTilesY", value); } }
            public int cycleCount { get { return s.Get("tsa.cycleCount", 1); } set { s.Set("tsa.cycleCount", value); } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal VelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.Get("vol.enabled", false); } set { s.Set("vol.enabled", value); } }
            public ParticleSystemSimulationSpace space { get { return s.Get("vol.space", ParticleSystemSimulationSpace.Local); } set { s.Set("vol.space", value); } }
            public MinMaxCurve x { get { return s.Get("vol.x", new MinMaxCurve(0f)); } set { s.Set("vol.x", value); } }
            public MinMaxCurve y { get { return s.Get("vol.y", new MinMaxCurve(0f)); } set { s.Set("vol.y", value); } }
            public MinMaxCurve z { get { return s.Get("vol.z", new MinMaxCurve(0f)); } set { s.Set("vol.z", value); } }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public float lengthScale { get; set; } = 2f;
    }
}
