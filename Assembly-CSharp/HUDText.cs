/*
 * Plays a short curve-driven animation on a UI object. Position offsets, rotation, uniform scale,
 * widget alpha and a child camera's orthographic size are each sampled from an optional
 * AnimationCurve at the real seconds since start, and applied relative to the pose cached when it
 * began. Every enabled instance sits in a static list that UpdateHudText advances once per frame,
 * and the begin overloads configure an object and sample its first frame at once. When the time
 * passes duration the animation stops and the Lua callback, if any, is called once. With lerp
 * above zero, a begin that arrives while the previous animation still runs keeps the old curves
 * and blends from them into the new ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

public class HUDText : MonoBehaviour
{
	public LuaInterface.LuaFunction luaCallBack = null;
	public AnimationCurve xoffsetCurveList = null;
	public AnimationCurve yoffsetCurveList = null;
	public AnimationCurve zoffsetCurveList = null;
	public AnimationCurve alphaCurveList = null;
	public AnimationCurve scaleCurveList = null;
	public AnimationCurve xrotCurveList = null;
	public AnimationCurve yrotCurveList = null;
	public AnimationCurve zrotCurveList = null;
	public AnimationCurve cameraScaleCurveList = null;

	/// <summary>
	/// Curves of the interrupted animation: begin copies the current curves here when lerp is above
	/// zero, and DoCurve reads them only while needLerp is set.
	/// </summary>
	AnimationCurve m_PrevXoffsetCurveList = null;
	AnimationCurve m_PrevYoffsetCurveList = null;
	AnimationCurve m_PrevZoffsetCurveList = null;
	AnimationCurve m_PrevAlphaCurveList = null;
	AnimationCurve m_PrevScaleCurveList = null;
	AnimationCurve m_PrevXrotCurveList = null;
	AnimationCurve m_PrevYrotCurveList = null;
	AnimationCurve m_PrevZrotCurveList = null;
	AnimationCurve m_PrevCameraScaleCurveList = null;

	public int type = 1;
	public float duration = 3.0f;
	public string animationName = string.Empty;

	public float rotateYAngle = 0.0f;

	public float animationStartTime = 0.0f;

	// 根据lerp这个参数确定播放动画时的插值时间百分比
	public float lerp = 0f;

	/// <summary>
	/// Rate of the interrupted animation's clock during a blend, set on the first update after
	/// begin as time left over (duration * lerp): 2 s left, new duration 4 and lerp 0.5 give 1.
	/// </summary>
	float lerpSpeed = 1.0f;

	float startTime = 0f;

	/// <summary>
	/// Pose captured by CacheAttr; offsets and rotation angles are added to it, and ResetToBegin
	/// restores position, scale, alpha and camera size from it.
	/// </summary>
	Vector3 oriPos ;
	Vector3 oriScale;
	Vector3 oriRot;
	float	oriAlpha;
	
	UIWidget widget = null;
	Camera  sceneCam = null;
	float oriCamScale = 0f;

	bool callBack = false;

	/// <summary>
	/// Frame of the last OnUpdate in play mode, so begin, ResetToBegin and UpdateHudText can all
	/// call it in one frame while the animation advances only once.
	/// </summary>
	int curFrame = -1;

	Transform cacheTrans;

	bool stoped = false;

	/// <summary>
	/// Real time of the last sampled frame; begin takes lastCurveTime - startTime as the point
	/// where the previous animation was interrupted.
	/// </summary>
	float lastCurveTime = 0f;
	/// <summary>
	/// Blend state: lastAnimationPassTime is the old animation's clock, starting at the
	/// interruption point lastAnimationEndTime and running up to lastDuration;
	/// lastAnimationLeftTime is the old duration minus that point.
	/// </summary>
	float lastAnimationPassTime = 0f;
	float lastDuration = 0f;

	float lastAnimationEndTime = 0f;
	float lastAnimationLeftTime = 0f;

	bool needLerp = false;

	bool needRecalLerp = false;

	/// <summary>
	/// Each enabled HUDText at most once, kept by OnEnable and OnDisable.
	/// </summary>
	static private BetterList<HUDText> sHUDTextList = new BetterList<HUDText>();

	/// <summary>
	/// Set by OnDisable so UpdateHudText knows the list may have shifted during an update.
	/// </summary>
	static bool hasRemoved = false;

	bool pause = false;

	/// <summary>
	/// Real time, so the curves ignore Time.timeScale; the blend clock instead advances by
	/// Time.deltaTime.
	/// </summary>
	float GetTime()
	{
		return Time.realtimeSinceStartup;
	}

	void OnDestroy()
	{
		if(luaCallBack != null)
		{
			luaCallBack.Dispose();
			luaCallBack = null;
		}
	}

	/// <summary>
	/// Returns to the cached pose and replays from the start, so the callback can fire again.
	/// </summary>
	public void Restart()
	{
		ResetToBegin ();
		callBack = false;
	}

	void Start()
	{
		CacheAttr ();
	}

	bool cached = false;
	[DoNotToLua]
	public void CacheAttr(bool force = false)
	{
		if(cached && !force)
		{
			return;
		}
		cached = true;

		startTime = GetTime ();

		oriPos = transform.localPosition;
		oriScale = transform.localScale;
		oriRot = transform.localRotation.eulerAngles;

		widget = GetComponent<UIWidget>();
		cacheTrans = transform;

		if(widget != null)
			oriAlpha = widget.alpha;

		sceneCam = GetComponentInChildren<Camera> ();
		if (sceneCam != null)
		{
			oriCamScale = sceneCam.orthographicSize;
		}
	}

	void ResetToBegin()
	{
		startTime = GetTime ();
		
		stoped = false;
		callBack = false;

		transform.localPosition = oriPos;
		transform.localScale = oriScale;
		if (widget != null)
			widget.alpha = oriAlpha;

		if (sceneCam != null)
		{
			sceneCam.orthographicSize = oriCamScale;
		}

		OnUpdate ();
	}

	public static void UpdateHudText()
	{
		hasRemoved = false;
		// An update can disable instances, through the Lua callback for example, which shifts the
		// list; the loop then starts over at index 0, and in play mode the per-frame guard in
		// OnUpdate keeps already updated instances from advancing twice.
		for(int i = 0 ; i < sHUDTextList.size ; ++i)
		{
			sHUDTextList[i].OnUpdate();
			if(hasRemoved)
			{
				hasRemoved = false;
				i = -1;
			}
		}
	}

	void OnEnable()
	{
		if(!sHUDTextList.Contains(this))
		{
			sHUDTextList.Add(this);
		}
	}

	void OnDisable()
	{
		if(sHUDTextList.Contains(this))
		{
			sHUDTextList.Remove(this);
		}
		hasRemoved = true;
	}

	void OnUpdate()
	{
		// Caches here too, in case an update runs before Start.
		CacheAttr ();

		if (Application.isPlaying)
		{
			if (curFrame == Time.frameCount)
			{
				return;
			}
			curFrame = Time.frameCount;
		}

		if(stoped)
		{
			return;
		}

		if (needRecalLerp)
		{
			needRecalLerp = false;
			// duration is by now the new animation's, since the begin overloads set it before
			// their first OnUpdate; this flag is only set when lerp is above zero.
			lerpSpeed = lastAnimationLeftTime / (duration * lerp);
		}

		float nowTime = GetTime ();

		// Both times must exceed duration, so the first frame past the end still samples the
		// curves and shows their final values, and the next frame stops. With duration 3 and
		// frames at 2.9, 3.05 and 3.1, the curves are sampled at 3.05 and the animation stops at
		// 3.1.
		if (nowTime - startTime > duration && lastCurveTime - startTime > duration)
		{
			if(!callBack && luaCallBack != null)
			{
				callBack = true;
				luaCallBack.Call();
			}

			stoped = true;
			return;
		}

		lastCurveTime = nowTime;

		if (needLerp)
		{
			lastAnimationPassTime += Time.deltaTime * lerpSpeed;
			// The blend ends once the old clock reaches the old duration, where t is about 1.
			if (lastAnimationPassTime >= lastDuration)
			{
				needLerp = false;
			}
		}
		
		DoCurve ();
	}


	void DoCurve()
	{
		float passTime = 0.0f;
		float xOffset = 0;
		float yOffset = 0;
		float zOffset = 0;
		float xRotation = 0;
		float yRotation = 0;
		float zRotation = 0;
		float alpha = 1.0f;
		float scale = 1.0f;
		float camScale = 1.0f;
		Vector3 tarOffset = Vector3.zero;
		Vector3 tarRot = Vector3.zero;

		// New curves are sampled at real seconds since startTime.
		passTime = lastCurveTime - startTime;

		if (xoffsetCurveList != null)
		{
			xOffset = xoffsetCurveList.Evaluate(passTime);
		}
		if (yoffsetCurveList != null)
		{
			yOffset = yoffsetCurveList.Evaluate(passTime);
		}
		if (zoffsetCurveList != null)
		{
			zOffset = zoffsetCurveList.Evaluate(passTime);
		}

		float t = 0f;
		if (needLerp)
		{
			// t is the share of the old animation's remaining time used up. Interrupted at 1 of 3
			// s, an old clock at 2 gives (2 - 1) / 2 = 0.5. Old curves are read at the old clock,
			// so the weight moves from the old values to the new.
			t = Mathf.Max(0f, ((lastAnimationPassTime - lastAnimationEndTime) / lastAnimationLeftTime));
		}

		if (needLerp)
		{
			if (m_PrevXoffsetCurveList != null)
			{
				xOffset = Mathf.Lerp(m_PrevXoffsetCurveList.Evaluate(lastAnimationPassTime), xOffset, t);
			}
			if (m_PrevYoffsetCurveList != null)
			{
				yOffset = Mathf.Lerp(m_PrevYoffsetCurveList.Evaluate(lastAnimationPassTime), yOffset, t);
			}
			if (m_PrevZoffsetCurveList != null)
			{
				zOffset = Mathf.Lerp(m_PrevZoffsetCurveList.Evaluate(lastAnimationPassTime), zOffset, t);
			}
		}

		if (xoffsetCurveList != null || yoffsetCurveList != null || zoffsetCurveList != null)
		{
			tarOffset.Set(xOffset, yOffset, zOffset);
			// Turns the offset about the Y axis, skipping near-zero angles; the normalized vector
			// times its length rotates the same as the vector itself.
			if (Mathf.Abs(rotateYAngle) > 0.01f)
			{
				Quaternion qq = Quaternion.Euler(0, rotateYAngle, 0);
				tarOffset = qq * (tarOffset.normalized) * (tarOffset.magnitude);
			}
			cacheTrans.localPosition = oriPos + tarOffset;
		}

		if (xrotCurveList != null)
		{
			xRotation = xrotCurveList.Evaluate(passTime);
		}
		if (yrotCurveList != null)
		{
			yRotation = yrotCurveList.Evaluate(passTime);
		}
		if (zrotCurveList != null)
		{
			zRotation = zrotCurveList.Evaluate(passTime);
		}
		if (needLerp)
		{
			if (m_PrevXrotCurveList != null)
			{
				xRotation = Mathf.Lerp(m_PrevXrotCurveList.Evaluate(lastAnimationPassTime), xRotation, t);
			}
			if (m_PrevYrotCurveList != null)
			{
				yRotation = Mathf.Lerp(m_PrevYrotCurveList.Evaluate(lastAnimationPassTime), yRotation, t);
			}
			if (m_PrevZrotCurveList != null)
			{
				zRotation = Mathf.Lerp(m_PrevZrotCurveList.Evaluate(lastAnimationPassTime), zRotation, t);
			}
		}


		if (xrotCurveList != null || yrotCurveList != null || zrotCurveList != null)
		{
			// Rotation curves add Euler degrees to the cached angles.
			tarRot.x = oriRot.x + xRotation;
			tarRot.y = oriRot.y + yRotation;
			tarRot.z = oriRot.z + zRotation;
			cacheTrans.localRotation = Quaternion.Euler(tarRot);
		}

		
		if(widget != null && alphaCurveList != null)
		{
			alpha = alphaCurveList.Evaluate(passTime);
			if (needLerp && ( m_PrevAlphaCurveList != null))
			{
				alpha = Mathf.Lerp(m_PrevAlphaCurveList.Evaluate(lastAnimationPassTime), alpha, t);
			}
			// Negative curve values are clamped to 0.
			widget.alpha = Mathf.Max(0f, alpha);
		}

		if( sceneCam != null && cameraScaleCurveList != null )
		{
			camScale = cameraScaleCurveList.Evaluate(passTime);
			if (needLerp && ( m_PrevCameraScaleCurveList != null))
			{
				camScale = Mathf.Lerp(m_PrevCameraScaleCurveList.Evaluate(lastAnimationPassTime), camScale, t);
			}
			// The camera curve adds to the cached orthographic size.
			sceneCam.orthographicSize = oriCamScale + camScale;
		}

		if(scaleCurveList != null)
		{
			scale = scaleCurveList.Evaluate(passTime);
			if (needLerp && ( m_PrevScaleCurveList != null))
			{
				scale = Mathf.Lerp(m_PrevScaleCurveList.Evaluate(lastAnimationPassTime), scale, t);
			}
			// Scale is absolute and uniform, not multiplied by the cached scale.
			cacheTrans.localScale = Vector3.one * scale;
		}
	}

	/// <summary>
	/// Fetches or adds the component and readies it to play. If lerp is above zero and the previous
	/// animation is still within its duration, the cached origin is kept and a blend is set up;
	/// otherwise the current transform is cached as the new origin. Either way the stop and
	/// callback flags are cleared.
	/// </summary>
	static public HUDText begin(GameObject obj)
	{
		HUDText com = obj.GetComponent<HUDText>();
		if (com == null) com = obj.AddComponent<HUDText>();

		bool needReCache = true;

		if(com.lerp > 0f)
		{
			com.m_PrevXoffsetCurveList = com.xoffsetCurveList;
			com.m_PrevYoffsetCurveList = com.yoffsetCurveList;
			com.m_PrevZoffsetCurveList = com.zoffsetCurveList;
			com.m_PrevAlphaCurveList = com.alphaCurveList;
			com.m_PrevScaleCurveList = com.scaleCurveList;
			com.m_PrevXrotCurveList = com.xrotCurveList;
			com.m_PrevYrotCurveList = com.yrotCurveList;
			com.m_PrevZrotCurveList = com.zrotCurveList;
			com.m_PrevCameraScaleCurveList = com.cameraScaleCurveList;

			float pt = (com.lastCurveTime - com.startTime);
			// Only an unfinished animation is blended; an ended one has nothing left to fade from.
			if ( pt < com.duration)
			{
				com.lastAnimationPassTime = pt;
				com.lastDuration = com.duration;
				com.needLerp = true;

				com.lastAnimationEndTime = pt;
				com.lastAnimationLeftTime = com.duration - pt;

				needReCache = false;

				// Restarts the clock for the new curves without recaching, so offsets stay
				// relative to the first origin.
				com.startTime = com.GetTime();
				com.needRecalLerp = true;
			}
			else
			{
				com.needLerp = false;
			}
		}

		if (needReCache)
		{
			com.CacheAttr(true);
		}

		com.callBack = false;
		com.stoped = false;

		return com;
	}

	static public HUDText begin(GameObject obj, float duration, AnimationCurve xOffsetCur, AnimationCurve yOffsetCur, AnimationCurve zOffsetCur, AnimationCurve scaleCur, AnimationCurve xRotationCur, AnimationCurve yRotationCur, AnimationCurve zRotationCur, AnimationCurve alphaCur, LuaInterface.LuaFunction cal)
	{
		HUDText com = begin(obj);
		com.luaCallBack = cal;
		com.duration = duration;
		com.xoffsetCurveList = xOffsetCur;
		com.yoffsetCurveList = yOffsetCur;
		com.zoffsetCurveList = zOffsetCur;
		com.xrotCurveList = xRotationCur;
		com.yrotCurveList = yRotationCur;
		com.zrotCurveList = zRotationCur;
		com.alphaCurveList = alphaCur;
		com.scaleCurveList = scaleCur;
		// Sampling right away applies the start values before the frame renders.
		com.cameraScaleCurveList = null;

		com.OnUpdate ();

		return com;
	}

	/// <summary>
	/// Unlike the public overloads, this one always recaches the origin and never sets up a blend.
	/// </summary>
	static HUDText begin(GameObject obj, float duration, AnimationCurve xOffsetCur, AnimationCurve yOffsetCur, AnimationCurve zOffsetCur, AnimationCurve scaleCur, AnimationCurve xRotationCur, AnimationCurve yRotationCur, AnimationCurve zRotationCur, AnimationCurve alphaCur, AnimationCurve camScale, LuaInterface.LuaFunction cal)
	{
		HUDText com = obj.GetComponent<HUDText>();
		if (com == null) com = obj.AddComponent<HUDText>();
		com.CacheAttr (true);
		com.callBack = false;
		com.stoped = false;
		com.luaCallBack = cal;
		com.duration = duration;
		com.xoffsetCurveList = xOffsetCur;
		com.yoffsetCurveList = yOffsetCur;
		com.zoffsetCurveList = zOffsetCur;
		com.xrotCurveList = xRotationCur;
		com.yrotCurveList = yRotationCur;
		com.zrotCurveList = zRotationCur;
		com.alphaCurveList = alphaCur;
		com.scaleCurveList = scaleCur;
		com.cameraScaleCurveList = camScale;

		com.OnUpdate ();

		return com;
	}

	static public HUDText begin(GameObject obj, float duration, AnimationCurve xCur, AnimationCurve yCur, AnimationCurve scaleCur, AnimationCurve alphaCur, LuaInterface.LuaFunction cal)
	{
		// Z offset and rotations get no curves, and this goes through the overload that can blend.
		return begin(obj, duration, xCur, yCur, null, scaleCur, null, null, null, alphaCur, cal);
	}

	static public HUDText begin(GameObject obj, float duration, AnimationCurve xCur, AnimationCurve yCur, AnimationCurve camScale, LuaInterface.LuaFunction cal)
	{
		// Only x and y offsets and camera size; this goes through the overload without blending.
		return begin(obj, duration, xCur, yCur, null, null, null, null, null, null, camScale, cal);
	}

	/// <summary>
	/// Stop the animation.
	/// </summary>

	public void stop()
	{
		// Leaves the current pose as it is and skips the callback; a later begin or Restart clears
		// this flag.
		stoped = true;
	}
}
