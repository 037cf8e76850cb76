/*
 * ScriptableObject asset holding the settings for one HUD text animation: curves for x/y/z offset,
 * alpha, scale, x/y/z rotation and camera scale, plus a Y rotation angle, start time and duration.
 */
using UnityEngine;
using LuaInterface;

public class HUDTextData : ScriptableObject
{
	public int type = 1;
	public string animationName;

	public float rotateYAngle = 0.0f;
	public float animationStartTime = 0.0f;

	//移动
	public AnimationCurve	xoffsetCurveList;
	public AnimationCurve	yoffsetCurveList;
	public AnimationCurve	zoffsetCurveList;

	//淡出
	public AnimationCurve	alphaCurveList;

	//缩放
	public AnimationCurve	scaleCurveList;

	//旋转
	public AnimationCurve	xrotCurveList;
	public AnimationCurve	yrotCurveList;
	public AnimationCurve	zrotCurveList;

	//camera
	public AnimationCurve	cameraScaleCurveList;

	public float			duration;
}
