/*
 * Asset holding DynamicBone settings: base stiffness, damping, elasticity, inert and radius
 * values, each with a curve, plus force, gravity and end offset or length, and a change flag.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
[Serializable]
public class DynamicBoneTemplateAsset : ScriptableObject
{

    public float _Stiffness = 0.01f;
    /// <summary>
    /// This curve and the others like it default to a flat 1 from 0 to 1.
    /// </summary>
    public AnimationCurve _StiffnessCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f) });
    public float _Damping = 0.28f;
    public AnimationCurve _DampingCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f) });
    public float _Elasticity = 0.045f;
    public AnimationCurve _ElasticityCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f) });
    public float _Inert;
    public AnimationCurve _InertCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f) });
    public float _Radius;
    public AnimationCurve _RadiusCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f) });
    public Vector3 _Force = Vector3.zero;
    public Vector3 _Gravity = Vector3.zero;
    public Vector3 _EndOffset = Vector3.zero;
    public float _EndLength = 0.0f;

    /// <summary>
    /// This is private and not marked for serialization, so Unity does not save it. It changes only
    /// through SetHasChange.
    /// </summary>
    private bool _hasChange = false;
    public bool HasChange()
    {
        return _hasChange;
    }
    public void SetHasChange(bool hasChange)
    {
        _hasChange = hasChange;
    }

}
