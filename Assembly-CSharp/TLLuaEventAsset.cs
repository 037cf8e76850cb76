/*
 * Builds the script-event clip's playable, resolving the proxy component through the graph's
 * resolver and copying the event name and parameters into the behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TLLuaEventAsset : PlayableAsset {
	public string eventName;
	public string eventParams;

	public ExposedReference<TLEventProxy>eventProxy;

	public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
	{
		var playabale = ScriptPlayable<TLLuaEvent>.Create(graph);
		var behaviour = playabale.GetBehaviour();
		behaviour.eventProxy = eventProxy.Resolve(graph.GetResolver());
		behaviour.eventName = eventName;
		behaviour.eventParams = eventParams;
		return playabale;
	}
}
