/*
 * Builds the colour-fading clip's playable, resolving the exposed root object through the graph's
 * resolver and copying the colour and curve into the new behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TLColorFadingEventAsset : PlayableAsset 
{
	public Color color;
	public ExposedReference<GameObject> rootObject;
    public AnimationCurve curve;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
	{
		var playabale = ScriptPlayable<TLColorFadingEvent>.Create(graph);
		var behaviour = playabale.GetBehaviour();
		behaviour.rootObject = rootObject.Resolve(graph.GetResolver());
		behaviour.color = color;
        behaviour.curve = curve;
		return playabale;
	}
}
