/*
 * Draws a polyline as an NGUI sprite: each pair of consecutive points in posList becomes its own
 * quad, lineWidth wide, textured with drawingUVs and tinted with drawingColor. Add, Remove and
 * ClearPos edit the points and call MarkAsChanged so OnFill runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILine : UISprite {
    [SerializeField]
    private List<Vector3> posList;
    private int mLineWidth;
    
    /// <summary>
    /// New lines start with two points, the origin and (1, 1, 1), and a width of 1.
    /// </summary>
    public UILine()
    {
        List<Vector3> list = new List<Vector3>();
        list.Add(Vector3.zero);
        list.Add(Vector3.one);
        posList = list;
        mLineWidth = 1;
    }

    /// <summary>
    /// 添加一个坐标点
    /// </summary>
    public void Add(Vector3 pos)
    {
        posList.Add(pos);
        MarkAsChanged();
    }

    public void Remove(int index)
    {
        // Indices at or past the end are ignored.
        if (posList.Count > index)
        {
            posList.RemoveAt(index);
            MarkAsChanged();
        }
    }

    /// <summary>
    /// 线宽
    /// </summary>
    public int lineWidth
    {
        get
        {
            return mLineWidth;
        }
        set
        {
            if (mLineWidth != value)
            {
                mLineWidth = value;
                // A width change only sets dirty, while point edits call MarkAsChanged.
                dirty = true;
            }
        }
    }

    /// <summary>
    /// Creates a child named "Line" at the parent's origin with a new UILine; unlike the sprite
    /// Create helpers it does not copy the parent's layer.
    /// </summary>
    public UILine Create(GameObject parent)
    {
        GameObject go = new GameObject();
        go.name = "Line";
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

        }
        UILine line = go.AddComponent<UILine>();
        return line;
    }

    /// <summary>
    /// 清除所有坐标点
    /// </summary>
    public void ClearPos()
    {
        posList.Clear();
        MarkAsChanged();
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        Texture tex = mainTexture;
        if (tex == null) return;

        // The sprite is looked up by spriteName only when none is cached.
        if (mSprite == null)
        {
            if (atlas == null)
            {
                return;
            }
            mSprite = atlas.GetSprite(spriteName);
        }
        if (mSprite == null)
        {
            return;
        }

        if (posList.Count < 2)
        {
            return;
        }

        Rect outer = new Rect(mSprite.x, mSprite.y, mSprite.width, mSprite.height);
        Rect inner = new Rect(mSprite.x + mSprite.borderLeft, mSprite.y + mSprite.borderTop,
            mSprite.width - mSprite.borderLeft - mSprite.borderRight, mSprite.height - mSprite.borderBottom - mSprite.borderTop);

        // mOuterUV and mInnerUV are refreshed from the sprite rect and its borders, while the
        // quads below take their UVs from drawingUVs.
        mOuterUV = NGUIMath.ConvertToTexCoords(outer, tex.width, tex.height, true);
        mInnerUV = NGUIMath.ConvertToTexCoords(inner, tex.width, tex.height, true);
        
        // The vertex count before this fill, passed to onPostFill as the start of this widget's
        // vertices.
        int count = verts.size;

        Vector4 mDrawingUV = drawingUVs;
        Color32 mDrawingColor = drawingColor;
        for (int cc = 0; cc < posList.Count - 1; ++cc)
        {
            Vector3 firstPos = posList[cc];
            Vector3 secondPos = posList[cc+1];
            Vector3 tangent = (secondPos - firstPos).normalized;

            // Crossing with Vector3.forward gives the in-plane normal. From (0,0,0) to (10,0,0)
            // the direction (1,0,0) becomes (0,-1,0), and width 4 gives corners (0,-2), (0,2),
            // (10,2), (10,-2). N points give N-1 separate quads with no joins.
            tangent = Vector3.Cross(tangent, Vector3.forward);

            verts.Add(firstPos + tangent * (float)lineWidth * 0.5f);
            verts.Add(firstPos - tangent * (float)lineWidth * 0.5f);
            verts.Add(secondPos - tangent * (float)lineWidth * 0.5f);
            verts.Add(secondPos + tangent * (float)lineWidth * 0.5f);

            uvs.Add(new Vector2(mDrawingUV.x, mDrawingUV.y));
            uvs.Add(new Vector2(mDrawingUV.x, mDrawingUV.w));
            uvs.Add(new Vector2(mDrawingUV.z, mDrawingUV.w));
            uvs.Add(new Vector2(mDrawingUV.z, mDrawingUV.y));

            cols.Add(ref mDrawingColor);
            cols.Add(ref mDrawingColor);
            cols.Add(ref mDrawingColor);
            cols.Add(ref mDrawingColor);
        }

        if (onPostFill != null)
        {
            onPostFill(this, count, verts, uvs, cols);
        }
    }
}
