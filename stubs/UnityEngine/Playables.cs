// Stand-in of Unity's Playables and Timeline packages, and of the Cinemachine package's timeline
// pieces: assets create playables whose behaviours a test (doing the timeline's part) calls; the
// director resolves exposed references. Nothing is played by itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        readonly string m_Name;
        public PropertyName(string name) { m_Name = name ?? ""; }
        public static implicit operator PropertyName(string name) { return new PropertyName(name); }
        public bool Equals(PropertyName other) { return (m_Name ?? "") == (other.m_Name ?? ""); }
        public override bool Equals(object o) { return o is PropertyName && Equals((PropertyName)o); }
        public override int GetHashCode() { return (m_Name ?? "").GetHashCode(); }
        public override string ToString() { return m_Name ?? ""; }
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                bool valid;
                var v = resolver.GetReferenceValue(exposedName, out valid);
                if (valid) return v as T;
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public struct FrameData
    {
        /// <summary>The time since the last frame (settable in the stand-in, for a test playing the timeline's part).</summary>
        public float deltaTime { get; set; }
        public float weight { get; set; }
    }

    public class PlayableBehaviour
    {
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    internal sealed class PlayableHandle
    {
        public PlayableBehaviour behaviour;
        public double duration = double.MaxValue;
    }

    public struct Playable
    {
        internal PlayableHandle m_Handle;
        public static Playable Null { get { return new Playable(); } }
        public bool IsValid() { return m_Handle != null; }
        public double GetDuration() { return m_Handle == null ? 0.0 : m_Handle.duration; }
        public void SetDuration(double value) { if (m_Handle != null) m_Handle.duration = value; }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableHandle m_Handle;

        /// <summary>
        /// The graph and inputCount are ignored: the playable belongs to no graph and has no
        /// inputs, unlike in Unity.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T> { m_Handle = new PlayableHandle { behaviour = new T() } };
        }

        public T GetBehaviour() { return (T)m_Handle.behaviour; }
        public double GetDuration() { return m_Handle.duration; }
        public void SetDuration(double value) { m_Handle.duration = value; }
        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable { m_Handle = playable.m_Handle }; }
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.m_Handle != null && !(playable.m_Handle.behaviour is T)) throw new InvalidCastException("Incompatible playable");
            return new ScriptPlayable<T> { m_Handle = playable.m_Handle };
        }
    }

    public struct PlayableGraph
    {
        IExposedPropertyTable m_Resolver;
        public static PlayableGraph Create() { return new PlayableGraph(); }
        public static PlayableGraph Create(string name) { return new PlayableGraph(); }
        public IExposedPropertyTable GetResolver() { return m_Resolver; }
        public void SetResolver(IExposedPropertyTable resolver) { m_Resolver = resolver; }
        /// <summary>
        /// Does nothing in this stub, so no behaviour gets OnPlayableDestroy; in Unity, destroying
        /// the graph destroys its playables and calls it.
        /// </summary>
        public void Destroy() { }
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return 1.0; } }
        public virtual IEnumerable<PlayableBinding> outputs { get { yield break; } }
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();

        public void SetReferenceValue(PropertyName id, Object value) { m_References[id] = value; }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            Object v;
            idValid = m_References.TryGetValue(id, out v);
            return v;
        }

        public void ClearReferenceValue(PropertyName id) { m_References.Remove(id); }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public class TimelineClip
    {
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; } = 1.0;
    }

    public abstract class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() { return m_Clips; }

        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var asset = ScriptableObject.CreateInstance<T>();
            var clip = new TimelineClip { asset = asset, displayName = typeof(T).Name, start = m_Clips.Count };
            m_Clips.Add(clip);
            return clip;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Null; }

        public override IEnumerable<PlayableBinding> outputs { get { yield return new PlayableBinding { streamName = name, sourceObject = this }; } }
    }

    public class PlayableTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        /// <summary>
        /// The parent is ignored and every track is added at the top level; Unity nests the new
        /// track under the given parent.
        /// </summary>
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var track = ScriptableObject.CreateInstance<T>();
            track.name = name;
            m_Tracks.Add(track);
            return track;
        }

        /// <summary>
        /// Returns Playable.Null, as the track and shot assets here also do; Unity builds playables
        /// for the timeline's tracks and clips.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Null; }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { foreach (var t in m_Tracks) yield return new PlayableBinding { streamName = t.name, sourceObject = t }; }
        }
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCameraBase : UnityEngine.MonoBehaviour { }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase { }
}

namespace Cinemachine.Timeline
{
    using UnityEngine;
    using UnityEngine.Playables;

    public sealed class CinemachineShot : PlayableAsset
    {
        public ExposedReference<CinemachineVirtualCameraBase> VirtualCamera;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Null; }
    }

    public class CinemachineTrack : UnityEngine.Timeline.TrackAsset { }
}
