/*
 * Binds a story timeline's exposed references to objects under its root, so the playable director
 * can resolve them when it plays. Two helpers copy a playable's outputs and a track's clips into
 * arrays. The main routine needs a PlayableDirector on the root. It first maps clip names to
 * transform paths from the config tables and assigns each matching shot's virtual camera. It then
 * binds the event track's clips to the root's event proxy or to the root itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class TimelineHelper {
    /// <summary>
    /// Copies the enumerated outputs into a fixed-size array by way of a list.
    /// </summary>
    public static PlayableBinding[] GetAssetOutputs(PlayableAsset asset) {
        List<PlayableBinding> outs = new List<PlayableBinding>(asset.outputs);

        return outs.ToArray();
    }

    public static TimelineClip[] GetTrackAllClips(TrackAsset asset) {
        List<TimelineClip> clips = new List<TimelineClip>(asset.GetClips());

        return clips.ToArray();
    }

    public static void InitCinemachineTrack(LuaInterface.LuaTable vCamConfigs, GameObject storyRoot,
        PlayableBinding cinemaTrackBinding, PlayableBinding eventTrackBinding) {
        PlayableDirector playableDirector = storyRoot.GetComponent<PlayableDirector>();
        // Without a director no reference can be set, so neither track is bound.
        if (!playableDirector) {
            return;
        }
        
        Cinemachine.Timeline.CinemachineTrack cinemachineTrack = cinemaTrackBinding.sourceObject as
            Cinemachine.Timeline.CinemachineTrack;
        if (cinemachineTrack) {
            Dictionary<string, string> path2ClipName2Path = new Dictionary<string, string>();
            // Entries that are not tables are skipped, and a repeated clipName makes Add throw, so
            // each shot name may appear only once in the config.
            foreach (object item in vCamConfigs.ToArray()) {
                LuaInterface.LuaTable myicem = item as LuaInterface.LuaTable;
                if (myicem != null) {
                    path2ClipName2Path.Add((string)myicem["clipName"], (string)myicem["transformPath"]);
                }
            }

            foreach (TimelineClip clip in GetTrackAllClips(cinemachineTrack)) {
                Cinemachine.Timeline.CinemachineShot shot = clip.asset as Cinemachine.Timeline.CinemachineShot;

                // Clips whose display name has no config entry keep their current binding.
                if (path2ClipName2Path.ContainsKey(clip.displayName)) {
                    // The path is relative to the story root, so "Cams/Shot1" finds child Cams and
                    // then its child Shot1.
                    Transform transform = storyRoot.transform.Find(path2ClipName2Path[clip.displayName]);
                    if (transform) {
                        Cinemachine.CinemachineVirtualCamera virtualCamera =
                            transform.GetComponent<Cinemachine.CinemachineVirtualCamera>();
                        if (virtualCamera) {
                            playableDirector.SetReferenceValue(shot.VirtualCamera.exposedName, virtualCamera);
                        }
                    }
                }
                
            }
        }
        

        TLEventProxy eventProxy = storyRoot.GetComponent<TLEventProxy>();
        PlayableTrack eventTrack = eventTrackBinding.sourceObject as PlayableTrack; 
        // The camera pass above has already run, even when this early return skips the events.
        if (!eventTrack)
            return;
        
        // Each clip is tested against every event asset type. Lua events get the proxy when the
        // story root has one, while colour fading and depth-of-field events get the story root.
        foreach (TimelineClip clip in GetTrackAllClips(eventTrack)) {
            {
                TLLuaEventAsset asset = clip.asset as TLLuaEventAsset;

                if (asset && eventProxy) {
                    playableDirector.SetReferenceValue(asset.eventProxy.exposedName, eventProxy);
                }
            }
            {
                TLColorFadingEventAsset asset = clip.asset as TLColorFadingEventAsset;

                if (asset) {
                    playableDirector.SetReferenceValue(asset.rootObject.exposedName, storyRoot);
                }
            }
            {
                TLDOFEventAsset asset = clip.asset as TLDOFEventAsset;

                if (asset) {
                    playableDirector.SetReferenceValue(asset.rootObject.exposedName, storyRoot);
                }
            }
        }
    }
}
