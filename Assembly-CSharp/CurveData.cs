/*
 * An asset that stores one named AnimationCurve along with changed and created flags.
 */
using UnityEngine;

/// <summary>
/// 用于序列化的curve对象
/// </summary>
[System.Serializable]
public class CurveData : ScriptableObject
{
    public string cname;
    public AnimationCurve curve;

    public bool bChanged;
    public bool bCreate;
}
