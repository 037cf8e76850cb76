// Stand-in of the game's NGUI fork: panels, draw calls and the UI root. A panel hands its widgets
// draw calls in depth order each LateUpdate, numbering their render queues from its starting queue;
// nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public static List<UIPanel> list = new List<UIPanel>();

    /// <summary>The fork's per-frame hook for the real-time recorder, called once a frame from the panels' update.</summary>
    public static voidDelegate profilerUpdate;

    public List<UIWidget> widgets = new List<UIWidget>();
    public List<UIDrawCall> drawCalls = new List<UIDrawCall>();
    public int startingRenderQueue = 3000;
    /// <summary>The fork's flag: the panel works out its widgets' bounding box again.</summary>
    public bool rebuildBoundingBox = false;
    /// <summary>
    /// This stub never gives this to the draw calls, whereas NGUI's panel copies it to its draw
    /// calls' sorting order.
    /// </summary>
    public int sortingOrder = 0;
    public Vector2 clipSoftness = new Vector2(4f, 4f);

    [SerializeField] int mDepth = 0;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    /// <summary>
    /// Set in several places but never read here: every LateUpdate refills all draw calls, while
    /// NGUI's panel rebuilds only when marked so.
    /// </summary>
    bool mRebuild = true;

    public int depth
    {
        get { return mDepth; }
        set { if (mDepth != value) { mDepth = value; SetDirty(); } }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { if (mClipping != value) { mClipping = value; SetDirty(); } }
    }

    public bool hasClipping { get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; } }

    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; SetDirty(); }
    }

    public Vector4 finalClipRegion
    {
        get { return hasClipping ? mClipRange : new Vector4(0f, 0f, GetWindowSize().x, GetWindowSize().y); }
    }

    /// <summary>The corners of the clip region in the panel's space: bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] localCorners
    {
        get
        {
            var cr = finalClipRegion;
            float x0 = cr.x - 0.5f * cr.z, y0 = cr.y - 0.5f * cr.w, x1 = x0 + cr.z, y1 = y0 + cr.w;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    /// <summary>The corners of the clip region in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            var cr = finalClipRegion;
            float x0 = cr.x - 0.5f * cr.z, y0 = cr.y - 0.5f * cr.w, x1 = x0 + cr.z, y1 = y0 + cr.w;
            var t = cachedTransform;
            return new[] { t.TransformPoint(x0, y0, 0f), t.TransformPoint(x0, y1, 0f), t.TransformPoint(x1, y1, 0f), t.TransformPoint(x1, y0, 0f) };
        }
    }

    public void SetDirty() { mRebuild = true; }

    public void SortWidgets() { widgets.Sort((a, b) => a.depth.CompareTo(b.depth)); }

    public void RebuildAllDrawCalls() { mRebuild = true; FillDrawCalls(startingRenderQueue); }

    public void AddWidget(UIWidget w)
    {
        if (!widgets.Contains(w)) widgets.Add(w);
        mRebuild = true;
    }

    public void RemoveWidget(UIWidget w)
    {
        if (widgets.Remove(w))
        {
            var dc = w.drawCall;
            w.AssignDrawCall(null);
            if (dc != null)
            {
                drawCalls.Remove(dc);
                UIDrawCall.Destroy(dc);
            }
        }
        mRebuild = true;
    }

    /// <summary>The size of the screen in UI units under this panel's root.</summary>
    public Vector2 GetWindowSize()
    {
        var rt = GetComponentInParent<UIRoot>();
        var size = NGUITools.screenSize;
        if (rt != null) size *= rt.GetPixelSizeAdjustment(Mathf.RoundToInt(size.y));
        return size;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!list.Contains(this)) list.Add(this);
        list.Sort((a, b) => a.depth.CompareTo(b.depth));
        mRebuild = true;
    }

    protected override void OnDisable()
    {
        list.Remove(this);
        foreach (var w in widgets.ToArray()) w.AssignDrawCall(null);
        foreach (var dc in drawCalls) UIDrawCall.Destroy(dc);
        drawCalls.Clear();
        base.OnDisable();
    }

    void LateUpdate()
    {
        if (list.Count == 0 || list[0] != this) return;
        if (profilerUpdate != null) profilerUpdate();
        list.RemoveAll(p => p == null);
        list.Sort((a, b) => a.depth.CompareTo(b.depth));
        // Only the first panel's startingRenderQueue is read, and later panels continue its count;
        // NGUI's panels can start at or keep their own queue through their render-queue setting.
        int rq = startingRenderQueue;
        foreach (var p in list.ToArray()) rq = p.FillDrawCalls(rq);
    }

    int FillDrawCalls(int rq)
    {
        widgets.RemoveAll(w => w == null);
        var sorted = widgets.FindAll(w => w.enabled && w.gameObject.activeInHierarchy);
        sorted.Sort((a, b) => a.depth.CompareTo(b.depth));
        // This stub gives each widget its own draw call, whereas NGUI's panel batches neighbouring
        // widgets that share a material into one draw call and builds its mesh.
        foreach (var w in sorted)
        {
            var dc = w.drawCall;
            if (dc == null)
            {
                dc = UIDrawCall.Create(this, w.material);
                drawCalls.Add(dc);
                w.AssignDrawCall(dc);
            }
            dc.baseMaterial = w.material;
            dc.clipping = mClipping;
            dc.renderQueue = rq++;
            w.ClearChanged();
        }
        mRebuild = false;
        return rq;
    }
}

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }

    public static List<UIDrawCall> activeList = new List<UIDrawCall>();

    public UIPanel panel;
    public Clipping clipping;
    public Material baseMaterial;
    /// <summary>The fork's hook: called with the render queue each time the panel sets it.</summary>
    public Action<int> onRenderQueueChanged;

    int mRenderQueue;
    MeshRenderer mRenderer;
    Material mDynamicMat;

    public int renderQueue
    {
        get { return mRenderQueue; }
        set
        {
            mRenderQueue = value;
            if (mDynamicMat != null) mDynamicMat.renderQueue = value;
            if (onRenderQueueChanged != null) onRenderQueueChanged(value);
        }
    }

    public Material dynamicMaterial
    {
        get
        {
            if (mDynamicMat == null && baseMaterial != null) mDynamicMat = new Material(baseMaterial) { renderQueue = mRenderQueue };
            return mDynamicMat;
        }
    }

    public static UIDrawCall Create(UIPanel panel, Material mat)
    {
        var go = new GameObject("_UIDrawCall [" + (mat != null ? mat.name : "none") + "]");
        go.layer = panel.gameObject.layer;
        var dc = go.AddComponent<UIDrawCall>();
        dc.mRenderer = go.AddComponent<MeshRenderer>();
        dc.panel = panel;
        dc.baseMaterial = mat;
        activeList.Add(dc);
        return dc;
    }

    public static void Destroy(UIDrawCall dc)
    {
        if (dc == null) return;
        activeList.Remove(dc);
        UnityEngine.Object.Destroy(dc.gameObject);
    }

    public bool RendererEnable() { return mRenderer != null && mRenderer.enabled; }

    public void DisableMeshRenderer() { if (mRenderer != null) mRenderer.enabled = false; }
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public static List<UIRoot> list = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.Flexible) return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
            if (scalingStyle == Scaling.ConstrainedOnMobiles && !Application.isMobilePlatform) return Screen.height;
            return manualHeight;
        }
    }

    public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

    public float GetPixelSizeAdjustment(int height)
    {
        height = Mathf.Max(2, height);
        return (float)activeHeight / height;
    }

    void OnEnable() { list.Add(this); }

    void OnDisable() { list.Remove(this); }
}
