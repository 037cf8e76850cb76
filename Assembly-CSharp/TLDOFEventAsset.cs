/*
 * Builds the depth-of-field clip's playable, resolving the exposed root object through the graph's
 * resolver and copying the focal length, aperture and curve into the behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TLDOFEventAsset : PlayableAsset
{
	public ExposedReference<GameObject> rootObject;

    public AnimationCurve curve;

    /// <summary>
    /// These defaults match the behaviour's own, 50 and 5.6.
    /// </summary>
    public float focalLength = 50.0f;
    public float focusDistance = 10.0f;
    public float aperture = 5.6f;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
	{
        var playabale = ScriptPlayable<TLDOFEvent>.Create(graph);
        var behaviour = playabale.GetBehaviour();
        behaviour.rootObject = rootObject.Resolve(graph.GetResolver());
        behaviour.focalLength = focalLength;
        behaviour.aperture = aperture;
        behaviour.curve = curve;
        return playabale;
    }
}
