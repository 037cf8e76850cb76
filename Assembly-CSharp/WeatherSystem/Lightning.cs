/*
 * Makes lightning on demand: the component is disabled at init, and bolts appear only when Strike
 * is called. Apply copies the settings; existing cores pick up only the colours at once, and
 * everything else applies at the next Strike. Strike grows the pool of cores as needed, shows the
 * first count cores and hides the rest, has each shown core generate a new random bolt, and then
 * starts a coroutine that eases their intensity from from to to. A new Strike stops any tween
 * still running. ReleaseMeshPool destroys every core with its mesh, and the next Strike builds
 * fresh ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WeatherSystem
{
    /// <summary>
    /// Lightning bolts around a centre on the ground plane. Each strike takes up to
    /// maxNumOfLightning cores from a pool of at most maxReserve, places each bolt at a random
    /// polar offset from the centre, from a random start height down to a random end height, lets
    /// the core build its mesh over the configured frames, and tweens the bolts' intensity.
    /// </summary>
    public class Lightning : Weather
    {
        /// <summary>
        /// Caps the number of cores created; Strike uses the smaller of this and maxNumOfLightning.
        /// </summary>
        public int maxReserve = 3;
        public int maxNumOfLightning = 3;
        public int frame = 20;
        /// <summary>
        /// Width in degrees of the random spread around each bolt's equal share of the circle.
        /// </summary>
        public float polarAngle = 45f;
        public float minPolarRadius = 10f;
        public float maxPolarRadius = 20f;
        public float minForkScale = 0.7f;
        public float maxForkScale = 2f;
        /// <summary>
        /// The start and end height ranges pass to Random.Range with the lower bound first, so each
        /// bolt runs from somewhere between 80 and 100 down to somewhere between 0 and 10 by
        /// default.
        /// </summary>
        public float startHeightUpper = 100f;
        public float startHeightLower = 80f;
        public float endHeightUpper = 10f;
        public float endHeightLower = 0f;
        /// <summary>
        /// These int ranges are inclusive: Strike adds 1 to each upper bound because integer
        /// Random.Range excludes it.
        /// </summary>
        public int minJitterIntensity = 8;
        public int maxJitterIntensity = 10;
        public int minForkDensity = 1;
        public int maxForkDensity = 3;
        public Color outsideColor = Color.white;
        public Color insideColor = Color.white;
        public float randomMidOffsetRadius = 0.2f;
        public float randomRotation = 40f;
        public float widthAttenuation = 0.5f;
        public float segmentWidth = 0.2f;

        /// <summary>
        /// Loaded once in InternalInit and handed to every core Strike creates, so Strike relies on
        /// InternalInit having run first.
        /// </summary>
        private Shader lightningShader;
        /// <summary>
        /// Only Strike adds to the pool and only ReleaseMeshPool empties it; cores beyond the
        /// current count stay in it as inactive objects.
        /// </summary>
        private List<LightningCore> pool = new List<LightningCore>();
        /// <summary>
        /// The running intensity coroutine, kept so that a new Strike can stop it before starting
        /// its own.
        /// </summary>
        private Coroutine intensityTween;

        protected override void InternalInit(out string editorResPath, out KeyValuePair<string, Type>[] assets, out Action<bool, UnityEngine.Object[]> callback)
        {
            if (lightningShader == null)
            {
                lightningShader = WeatherSystemGeneralInterface.LoadShader(LightningCore.LIGHTNING_SHADER_NAME);
            }
            // Disabled so Unity sends it no per-frame callbacks; bolts come only from Strike.
            enabled = false;
            editorResPath = "lightning";
            // Lightning loads no assets, so it names its resource path with an empty asset list
            // and no callback.
            assets = new KeyValuePair<string, Type>[0];
            callback = null;
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnQualityChanged(Quality q)
        {
        }

        public void Apply(int maxReserve, int maxNumOfLightning, int frame, float polarAngle, float minPolarRadius, float maxPolarRadius,
            float minForkScale, float maxForkScale, float startHeightUpper, float startHeightLower, float endHeightUpper, float endHeightLower,
            int minJitterIntensity, int maxJitterIntensity, int minForkDensity, int maxForkDensity, Color outsideColor, Color insideColor,
            float randomMidOffsetRadius, float randomRotation, float widthAttenuation, float segmentWidth)
        {
            this.maxReserve = maxReserve;
            this.maxNumOfLightning = maxNumOfLightning;
            this.frame = frame;
            this.polarAngle = polarAngle;
            this.minPolarRadius = minPolarRadius;
            this.maxPolarRadius = maxPolarRadius;
            this.minForkScale = minForkScale;
            this.maxForkScale = maxForkScale;
            this.startHeightUpper = startHeightUpper;
            this.startHeightLower = startHeightLower;
            this.endHeightUpper = endHeightUpper;
            this.endHeightLower = endHeightLower;
            this.minJitterIntensity = minJitterIntensity;
            this.maxJitterIntensity = maxJitterIntensity;
            this.minForkDensity = minForkDensity;
            this.maxForkDensity = maxForkDensity;
            this.outsideColor = outsideColor;
            this.insideColor = insideColor;
            this.randomMidOffsetRadius = randomMidOffsetRadius;
            this.randomRotation = randomRotation;
            this.widthAttenuation = widthAttenuation;
            this.segmentWidth = segmentWidth;
            // Only the colours reach existing cores now; the other settings take effect when
            // Strike next generates the bolts.
            foreach (LightningCore core in pool)
            {
                ApplyColors(core);
            }
        }

        public void Strike(Vector2 center, float from, float to, float duration, TweenType tweenType)
        {
            // For example, maxNumOfLightning 5 with maxReserve 3 gives 3 bolts.
            int count = Mathf.Min(maxNumOfLightning, maxReserve);
            while (pool.Count < count)
            {
                // Each new core is a child of this object, named by its pool index, such as
                // LightningCore0.
                GameObject go = new GameObject("LightningCore" + pool.Count);
                go.transform.parent = transform;
                LightningCore core = go.AddComponent<LightningCore>();
                core.Initialzie(lightningShader);
                pool.Add(core);
            }
            for (int i = 0; i < pool.Count; i++)
            {
                LightningCore core = pool[i];
                // Cores past count, left from an earlier larger strike, are hidden rather than
                // destroyed.
                core.gameObject.SetActive(i < count);
                if (i >= count)
                {
                    continue;
                }
                ApplyColors(core);
                core.intensity = from;
                // Each bolt gets an equal share of the circle, jittered by half of polarAngle
                // either way. With count 3 and polarAngle 45, bolt 1 is centred at 120° and falls
                // between 97.5° and 142.5°.
                float angle = UnityEngine.Random.Range(-0.5f, 0.5f) * polarAngle * Mathf.Deg2Rad + i * 2f * Mathf.PI / count;
                float radius = UnityEngine.Random.Range(minPolarRadius, maxPolarRadius);
                // center.y maps to world z, and the ground point sits at height 0.
                Vector3 ground = new Vector3(center.x + radius * Mathf.Cos(angle), 0f, center.y + radius * Mathf.Sin(angle));
                Vector3 start = ground + Vector3.up * UnityEngine.Random.Range(startHeightLower, startHeightUpper);
                Vector3 end = ground + Vector3.up * UnityEngine.Random.Range(endHeightLower, endHeightUpper);
                // For example, jitter 8 and 10 give 8, 9 or 10, and fork density 1 and 3 give 1, 2
                // or 3.
                core.Generate(frame,
                    UnityEngine.Random.Range(minJitterIntensity, maxJitterIntensity + 1),
                    UnityEngine.Random.Range(minForkDensity, maxForkDensity + 1),
                    UnityEngine.Random.Range(minForkScale, maxForkScale),
                    widthAttenuation, segmentWidth, randomMidOffsetRadius, randomRotation,
                    start, end, core.SetMesh);
            }
            // Stopping the old tween keeps it from writing over the new bolts' starting intensity.
            if (intensityTween != null)
            {
                StopCoroutine(intensityTween);
            }
            intensityTween = StartCoroutine(TweenIntensity(count, from, to, duration, tweenType));
        }

        IEnumerator TweenIntensity(int count, float from, float to, float duration, TweenType tweenType)
        {
            float accumulation = 0f;
            // Each frame sets the eased value, then advances by the frame time. If duration is 0
            // or less the loop is skipped, and the intensity goes straight to to.
            while (accumulation < duration)
            {
                // Example: from 0 to 1 with Cubic_EaseIn, halfway through tweenTo(0.5) = 0.125, so
                // the intensity is 0.125.
                SetIntensity(count, Mathf.Lerp(from, to, Tween.tweenTo(accumulation / duration, tweenType)));
                accumulation += Time.deltaTime;
                yield return null;
            }
            // Sets the end value exactly, since the accumulated time rarely lands on duration.
            SetIntensity(count, to);
            intensityTween = null;
        }

        void SetIntensity(int count, float value)
        {
            // Bounded by both count and the pool, so a pool emptied by ReleaseMeshPool while the
            // tween runs is not indexed.
            for (int i = 0; i < count && i < pool.Count; i++)
            {
                if (pool[i] != null)
                {
                    pool[i].intensity = value;
                }
            }
        }

        void ApplyColors(LightningCore core)
        {
            core.outsideColor = outsideColor;
            core.insideColor = insideColor;
        }

        /// <summary>
        /// Each core's shared mesh is destroyed before its object, because destroying a GameObject
        /// does not free a mesh created for it.
        /// </summary>
        public void ReleaseMeshPool()
        {
            foreach (LightningCore core in pool)
            {
                if (core == null)
                {
                    continue;
                }
                MeshFilter mf = core.GetComponent<MeshFilter>();
                if (mf != null && mf.sharedMesh != null)
                {
                    Destroy(mf.sharedMesh);
                    mf.sharedMesh = null;
                }
                Destroy(core.gameObject);
            }
            pool.Clear();
        }
    }
}
