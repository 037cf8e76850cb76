/*
 * Serializable asset holding a map's width, height and a raw byte array.
 */
using UnityEngine;

/// <summary>
///  场景地图数据，仅提供参考
/// </summary>
[System.Serializable]
public class MapConfig : ScriptableObject
{
    [SerializeField]
    public int width;
    [SerializeField]
    public int height;
    [SerializeField]
    public byte[] data;
}
