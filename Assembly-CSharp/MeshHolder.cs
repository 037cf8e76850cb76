/*
 * ScriptableObject asset holding bone name strings and one mesh object reference.
 */
using UnityEngine;

public class MeshHolder : ScriptableObject
{
    public string[] BoneContent;
    public Object MeshContent;
}
