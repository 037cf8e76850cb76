/*
 * GrassNode builds a transform matrix from a Transform, scaling y by height. GrassGroup holds a
 * fixed-length matrix array tagged with an asset index and bounds. GrassData stores the asset and
 * group lists together as one asset.
 */
using UnityEngine;
using System.Collections.Generic;

public class GrassNode
{
    public Matrix4x4 matrix;
    public Color topColor;
    public Color buttomColor;
    public Vector3 position;
    public float height = 1.0f;
    public GrassGPUManager.ShowLevel showLevel = GrassGPUManager.ShowLevel.High;


    public GrassNode(Transform tf)
    {
        matrix = Matrix4x4.zero;
        Vector3 tfScale = tf.lossyScale;
        // Field initializers run before the constructor body, so height is 1.0 here and the y
        // scale stays as is, e.g. 2 stays 2.
        tfScale.y *= height;
        matrix.SetTRS(tf.position, tf.rotation, tfScale);

        topColor = new Color(0, 0, 0, 1);
        buttomColor = new Color(0, 0, 0, 1);
        position = tf.position;
    }
}

[System.Serializable]
public class GrassGroup
{
    public int assetIndex;
    public Vector3 position;
    public float boundRadius;
    public int index;
    public int count;
    public Matrix4x4[] matrixArray;

    public GrassGroup(int _index, int _count)
    {
        index = _index;
        count = _count;
        // The array length is fixed at count, and every entry starts as an all-zero matrix until
        // it is filled.
        matrixArray = new Matrix4x4[_count];
    }
}

public class GrassData : ScriptableObject
{
    public List<GrassAsset> mGrassAssetList = new List<GrassAsset>();
    public List<GrassGroup> mGrassGroupList = new List<GrassGroup>();
}
