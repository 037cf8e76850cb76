/*
 * Base for weather effects: it tracks an initialization status, loads a subclass's assets once,
 * and forwards per-frame work and quality changes to the subclass. Init moves from NotInit to
 * Initializing, asks InternalInit for an asset list and a completion callback, and passes them to
 * PrepareResources. On success the status becomes Complete and the subclass callback receives the
 * loaded objects. On failure the status becomes Incomplete, an error is logged and the object is
 * deactivated. Update calls OnUpdate only while the component is enabled, which Begin and Stop
 * toggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeatherSystem
{
    public abstract class Weather : MonoBehaviour
    {
        public readonly static string UNIFORM_PBR_ATTR_COEFFICIENT = "_PBRAttrCoefficient";
        public readonly static string UNIFORM_PBR_ATTR_CONSTANT = "_PBRAttrConstant";
        public readonly static string UNIFORM_RIPPLE_DENSITY = "_RippleDensity";
        public readonly static string UNIFORM_RIPPLE_SPEED = "_RippleSpeed";
        public readonly static string UNIFORM_RIPPLE_STENGTH = "_RippleStrength";
        public readonly static string UNIFORM_RIPPLE_ATTENU = "_RippleAttenuation";
        public readonly static string KEYWORD_RIPPLES_ENABLED = "_RIPPLES_ENABLED";
        public readonly static string KEYWORD_RIPPLES = "_RIPPLES";

        /// <summary>
        /// Quality starts at None, so the first assignment of any other value triggers
        /// OnQualityChanged.
        /// </summary>
        public enum Quality { None = -1, Low = 1, Medium = 2, High = 3 };
        public enum Status { NotInit = 0, Complete = 1, Initializing = 2, Incomplete = 3 }

        public class WeatherInitArg
        {
            public string resPath;
        }

        protected Quality _quality = Quality.None;
        /// <summary>
        /// Defaults to NotInit, the only state from which Init proceeds.
        /// </summary>
        protected Status status;

        protected abstract void InternalInit(out string editorResPath, out KeyValuePair<string, System.Type>[] assets, out System.Action<bool, UnityEngine.Object[]> callback);
        protected abstract void OnUpdate();
        protected abstract void OnQualityChanged(Quality q);

        public Quality quality
        {
            get { return _quality; }
            set
            {
                // Assigning the current value does nothing.
                if (value != _quality)
                {
                    _quality = value;
                    OnQualityChanged(value);
                }
            }
        }

        public Status GetStatus()
        {
            return status;
        }

        public void Begin()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
        }

        public void Stop()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
        }

        public void Init(string resPath)
        {
            if (status != Status.NotInit)
            {
                return;
            }
            // Set before InternalInit so that a repeated Init during loading returns early.
            // Nothing here resets it, so after Incomplete a later Init also returns at once.
            status = Status.Initializing;

            string editorResPath;
            KeyValuePair<string, System.Type>[] assets;
            System.Action<bool, UnityEngine.Object[]> callback;
            InternalInit(out editorResPath, out assets, out callback);
            PrepareResources(resPath, editorResPath, assets, (bool bLoadResSuc, UnityEngine.Object[] objs) =>
            {
                if (!bLoadResSuc)
                {
                    WeatherSystemGeneralInterface.LogError("[WEATHER] Failed to do initiation!" + GetType().Name + " terminated.");
                    status = Weather.Status.Incomplete;
                    gameObject.SetActive(false);
                }
                else
                {
                    status = Weather.Status.Complete;
                    if (callback != null)
                    {
                        callback(bLoadResSuc, objs);
                    }
                }
            });
        }

        protected void PrepareResources(string streamingResPath, string editorResPath, System.Collections.Generic.KeyValuePair<string, System.Type>[] assets, System.Action<bool, UnityEngine.Object[]> callback)
        {
            // A Lightning with no streaming path skips loading and reports success with null
            // objects, which Init then passes on to the subclass callback.
            if (string.IsNullOrEmpty(streamingResPath) && this is Lightning)
            {
                if (callback != null)
                {
                    callback(true, null);
                }
                return;
            }

            WeatherSystemGeneralInterface.LoadFromStreamingAssets(assets, streamingResPath, (bool suc, UnityEngine.Object[] res) =>
            {
                if (callback != null)
                {
                    callback(suc, res);
                }
            });
        }

        protected virtual void Update()
        {
            if (!enabled)
            {
                return;
            }
            OnUpdate();
        }
    }
}
