// Stand-in only, not Unity API: the host that runs frames of the stand-in engine, as Unity's player
// loop does: Start before a behaviour's first Update, then Update, Invoke and coroutines, LateUpdate,
// the cameras' render messages, then the deferred destroys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>The fixed time step a frame advances.</summary>
        public static float FrameStep = 1f / 30f;

        /// <summary>When on, real time is the host's own clock: a frame advances it by its step and
        /// PassRealTime by the given seconds, so timing does not hang on the machine's speed.</summary>
        public static bool HostClock { get { return Time.HostClock; } set { Time.HostClock = value; } }

        public static void PassRealTime(float seconds) { Time.PassRealTime(seconds); }

        /// <summary>Run for each enabled camera after LateUpdate (set by the camera stand-in).</summary>
        internal static Action RenderCameras;

        /// <summary>Run at the start of each frame, before any script.</summary>
        internal static Action FrameStarted;

        /// <summary>True while a frame runs; input set between frames belongs to the next one.</summary>
        internal static bool InFrame;

        internal static void OnBehaviourEnabled(Behaviour b) { }
        internal static void OnBehaviourDisabled(Behaviour b) { }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunFrame()
        {
            Time.Advance(FrameStep);
            InFrame = true;
            if (FrameStarted != null) FrameStarted();
            var behaviours = ActiveBehaviours();
            foreach (var b in behaviours)
            {
                if (b.m_Started || !b.isActiveAndEnabled) continue;
                b.m_Started = true;
                Messages.Send(b, "Start");
            }
            foreach (var b in behaviours)
                if (b.m_Started && b.isActiveAndEnabled) Messages.Send(b, "Update");
            foreach (var b in ActiveBehaviours())
            {
                b.RunInvokes();
                b.RunCoroutines();
            }
            foreach (var b in behaviours)
                if (b.m_Started && b.isActiveAndEnabled) Messages.Send(b, "LateUpdate");
            if (RenderCameras != null) RenderCameras();
            Object.FlushDestroys();
            InFrame = false;
        }

        /// <summary>Destroys every object and sets the clock back to zero, for a fresh scene.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_All.ToArray())
                if (go.transform.parent == null) go.DestroyNow();
            Object.FlushDestroys();
            GameObject.s_All.Clear();
            Time.Reset();
            Shader.ResetGlobals();
            Input.ResetState();
            InFrame = false;
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed) list.Add(mb);
                }
            }
            return list;
        }
    }
}
