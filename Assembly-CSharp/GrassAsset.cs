/*
 * Serializable record tying an asset index to a prefab path and the bundles it depends on.
 */
using UnityEngine;


[System.Serializable]
public class GrassAsset
{
    public int index;
    public string prefabPath;           //prefab的路径
    public string fbxBundle;            //fbx依赖的bundle
    public string matBundle;            //material依赖的bundle
    public string texBundle;            //texture依赖的bundle
}
