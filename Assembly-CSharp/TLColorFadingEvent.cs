/*
 * Fades the screen to a colour through the HDRHelper on a Camera under rootObject. Play turns
 * fading on and sets the colour, and each frame sets the fading progress from the curve at the
 * clip's elapsed fraction. Pause or destroy turns fading off.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TLColorFadingEvent : PlayableBehaviour
{
	HDRHelper hdr;
	public GameObject rootObject = null;
	public Color color;
    float allTime = 0.0f;
    float passTime = 0.0f;

    public AnimationCurve curve;

	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		base.OnBehaviourPlay(playable, info);
		Camera cmr = rootObject.GetComponentInChildren<Camera>();
		if (cmr)
			hdr = cmr.GetComponent<HDRHelper>();
        allTime = (float)playable.GetDuration();
        passTime = 0.0f;
        if (hdr) {
			hdr.OpenColorFading = true;
			hdr.cf_fadingColor = color;
        }
	}
	public override void ProcessFrame(Playable playable,FrameData info,object playerData)
	{
		base.PrepareFrame(playable, info);
        passTime += info.deltaTime;

        if (hdr && passTime< allTime && curve != null)
        {
            // For example, a 2-second clip that has run for 0.5 seconds evaluates the curve at
            // 0.25.
            hdr.cf_fadingprogress = curve.Evaluate(passTime / allTime);
        }
	}
	public override void OnBehaviourPause(Playable playable, FrameData info)
	{
        base.OnBehaviourPause(playable, info);
        if (hdr)
        {
            hdr.OpenColorFading = false;
        }
	}
	public override void OnPlayableDestroy(Playable playable)
	{
        base.OnPlayableDestroy(playable);
		if (hdr) hdr.OpenColorFading = false;

	}
}
