/*
 * Editor helper that stores a painted grass group's sphere and metadata. When mShowBounds is set,
 * it draws that sphere as a translucent gizmo, brighter and more opaque while mSelected. Both
 * flags are NonSerialized, so they are not saved with the scene.
 */
using UnityEngine;
using System;

public class GrassPaintGroup : MonoBehaviour
{
    #region public field
    public Vector3 mCenter;     //中心
    public float mRadius;       //半径
    public int mGroupID;        //一个组里最多200个草，结果可能1个草都没有
    public int mGrassCount;    //草数量（范围内prefab上非null的grass数量）
    public int mGrassPrefabID = -1; //大量草的预制体ID
    public string mGrassPath;   //文件路径
    #endregion
    //其余参数
    [NonSerialized]
    public bool mSelected;      //是否被选中
    [NonSerialized]
    public bool mShowBounds;    //显示选框

    #region private field
    private Color mColorNormal = new Color(0.4f, 0.7f, 0.2f, 0.2f);
    private Color mColorSelect = new Color(0.1f, 1.0f, 0.2f, 0.5f);     //选中显示颜色修改
    #endregion

    void OnDrawGizmos()
    {
        if (mShowBounds)
        {
            //是否选中显示
            Gizmos.color = mSelected ? mColorSelect : mColorNormal;
            //绘制球
            Gizmos.DrawSphere(mCenter, mRadius);
        }
    }
}
