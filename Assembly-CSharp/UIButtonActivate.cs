/*
 * On click, sets target active or inactive to match state, and does nothing when there is no
 * target.
 */
using UnityEngine;

/// <summary>
/// Simple example script of how a button can be made to activate one or more objects.
/// </summary>

[UnityEngine.AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
    public GameObject target;
    public bool state = true;

    void OnClick () { if (target != null) NGUITools.SetActive(target, state); }
}
