/*
 * Each time the clip starts playing, passes the clip's event name and parameters to the assigned
 * proxy, if one is set.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TLLuaEvent:PlayableBehaviour
{
	public string eventName;
	public string eventParams;
	public TLEventProxy eventProxy;

	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		QLog.Log("[TLLuaEvent]OnBehaviourPlay, {0}", eventProxy);
		if (eventProxy != null)
		{
			eventProxy.FireEvent(eventName, eventParams);
		}
	}

}
