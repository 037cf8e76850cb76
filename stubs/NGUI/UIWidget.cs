// Stand-in of the game's NGUI fork: the widget base classes. Widgets keep what is set on them;
// their panel gives them draw calls (see UIPanel).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIRect : MonoBehaviour
{
    protected Transform mTrans;
    protected bool mStarted = false;

    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    public virtual float alpha { get; set; } = 1f;

    protected virtual void Awake()
    {
        mTrans = transform;
    }

    protected virtual void OnEnable() { }

    protected virtual void OnDisable() { }

    protected void Start()
    {
        mStarted = true;
        OnStart();
    }

    public void Update()
    {
        if (!mStarted)
        {
            mStarted = true;
            OnStart();
        }
        OnUpdate();
    }

    protected virtual void OnStart() { }

    protected virtual void OnUpdate() { }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public enum WidgetType { Widget, Sprite, Label, Texture, Particle }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    protected UIPanel mPanel;
    protected bool mChanged = true;

    [NonSerialized] public UIDrawCall drawCall;
    /// <summary>The fork's hook: called with the widget's draw call when its panel gives it another one (null when none).</summary>
    public Action<UIDrawCall> onDrawCallChanged;
    public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols);
    /// <summary>Called after the widget fills its geometry, to change it.</summary>
    public OnPostFillCallback onPostFill;
    [NonSerialized] public bool ignoreBatch = false;
    [NonSerialized] public int groupIndex = -1;

    public virtual WidgetType widgetType { get { return WidgetType.Widget; } }

    public Color color
    {
        get { return mColor; }
        set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { if (mColor.a != value) { mColor.a = value; MarkAsChanged(); } }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
    }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(pivot); } }

    public virtual int width
    {
        get { return mWidth; }
        set { if (mWidth != value) { mWidth = Mathf.Max(2, value); MarkAsChanged(); } }
    }

    public virtual int height
    {
        get { return mHeight; }
        set { if (mHeight != value) { mHeight = Mathf.Max(2, value); MarkAsChanged(); } }
    }

    public virtual int depth
    {
        get { return mDepth; }
        set { if (mDepth != value) { mDepth = value; if (mPanel != null) mPanel.SetDirty(); } }
    }

    public UIRoot root { get { return GetComponentInParent<UIRoot>(); } }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null && gameObject.activeInHierarchy) CreatePanel();
            return mPanel;
        }
        set
        {
            if (mPanel == value) return;
            if (mPanel != null) mPanel.RemoveWidget(this);
            mPanel = value;
        }
    }

    /// <summary>
    /// Setting material, mainTexture or shader is silently ignored here, while NGUI's UIWidget
    /// throws NotImplementedException from these setters.
    /// </summary>
    public virtual Material material { get { return null; } set { } }
    public virtual Texture mainTexture { get { var m = material; return m != null ? m.mainTexture : null; } set { } }
    public virtual Shader shader { get { var m = material; return m != null ? m.shader : null; } set { } }
    public virtual Vector4 border { get { return Vector4.zero; } set { } }

    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }
    public bool hasChanged { get { return mChanged; } }

    /// <summary>The four corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] localCorners
    {
        // Each read builds and returns a new array, and worldCorners converts that fresh copy.
        // NGUI's widget instead fills and returns one array it keeps, so the array from an earlier
        // call changes on the next one.
        get
        {
            var offset = pivotOffset;
            float x0 = -offset.x * mWidth, y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            var c = localCorners;
            for (int i = 0; i < 4; i++) c[i] = cachedTransform.TransformPoint(c[i]);
            return c;
        }
    }

    public UIPanel CreatePanel()
    {
        if (mPanel == null)
        {
            mPanel = GetComponentInParent<UIPanel>();
            if (mPanel != null) mPanel.AddWidget(this);
        }
        return mPanel;
    }

    public void MarkAsChanged()
    {
        mChanged = true;
        if (mPanel != null) mPanel.SetDirty();
    }

    public void SetDirty() { MarkAsChanged(); }

    public virtual void MakePixelPerfect()
    {
        var pos = cachedTransform.localPosition;
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);
        cachedTransform.localPosition = pos;
    }

    public virtual void CheckNeedOpenWindow() { }

    /// <summary>The geometry of the widget, written into the buffers.</summary>
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

    protected override void OnEnable()
    {
        base.OnEnable();
        mChanged = true;
        CreatePanel();
    }

    protected override void OnUpdate()
    {
        if (mPanel == null) CreatePanel();
    }

    protected override void OnDisable()
    {
        if (mPanel != null) mPanel.RemoveWidget(this);
        mPanel = null;
        base.OnDisable();
    }

    protected virtual void OnDestroy()
    {
        if (mPanel != null) mPanel.RemoveWidget(this);
    }

    internal void AssignDrawCall(UIDrawCall dc)
    {
        if (drawCall == dc) return;
        drawCall = dc;
        if (onDrawCallChanged != null) onDrawCallChanged(dc);
    }

    internal void ClearChanged() { mChanged = false; }
}
