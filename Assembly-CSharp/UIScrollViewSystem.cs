/*
 * Shows a long list of cells through a render texture: the cells are laid out away from the panel,
 * and only the visible ones are bound to pooled template copies. Init puts a clip widget on the
 * panel, measures where it falls on screen, then moves it to a parking point, taking a render
 * camera and a raycast camera along as children. Scrolling moves that clip over fixed cell
 * positions; the cells themselves stay put. UpdateSelf, run through the static
 * UpdateAllScrollView, applies pending layout, plays tweens started by Press, Drag and the
 * Move/Scroll methods, and then runs WrapContent, which binds nodes to cells and calls the Lua
 * callbacks. Update turns the render camera off while nothing changes, so the texture keeps
 * showing its last frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LuaInterface;
using System;

// pingpong滑动框架
public class UIScrollViewSystem : MonoBehaviour
{
    #region 全局变量
    /// <summary>
    /// Registry of live views that the static Adapt and Update loops walk. Awake adds an entry and
    /// OnEnable adds only if missing, so the first enable after Awake does not add it twice;
    /// OnDisable and OnDestroy remove it.
    /// </summary>
    static List<UIScrollViewSystem> scrollViewList = new List<UIScrollViewSystem>();
    public enum Movement
    {
        Horizontal,
        Vertical,
    }

    public enum MovemenType
    {
        Elastic,
        Clamped
    }

    public enum CheckType
    {
        ByVisible, ByPage
    }

    /// <summary>
    /// Press calls the Lua global OverallOnClickCall with the view's GameObject only when this flag
    /// and the view's own isReaponseClose are both true.
    /// </summary>
    public static bool GlobalOpenReaponseClose = false;
    #endregion

#region 成员变量
    /// <summary>
    /// Scales the glide time that Press simulates on release. For example, a simulated decay of
    /// about 3.4 s becomes a tween of about 1.0 s, and Press never lets it drop below 0.3 s.
    /// </summary>
    [NonSerialized]
    public float ReduceAcce = 0.3f;

    public bool isReaponseClose = true;

    /// <summary>
    /// UITexture created by Init at the panel's original spot; it shows mRenderTexture, so the user
    /// sees the parked content through it.
    /// </summary>
    private UITexture targetTexture;

    /// <summary>
    /// Taken with RenderTexture.GetTemporary in Init and given back with ReleaseTemporary in
    /// AdaptScreenSize and OnDestroy.
    /// </summary>
    private RenderTexture mRenderTexture;

    private Transform mTrans;

    private Camera mCamera;

    private Transform mCameraTrans;

    /// <summary>
    /// The moving window. Its localPosition is the scroll position, and because both cameras are
    /// its children, they follow every change to it.
    /// </summary>
    private Transform mClipTrans;

    [SerializeField]
    private Movement mMovement = Movement.Vertical;

    /// <summary>
    /// Its width and height equal the panel's clip size. Every page, bound, dock and visibility
    /// calculation divides by them or offsets by half of them.
    /// </summary>
    private UIWidget mClipWidget;

    private LuaFunction mMoveStopCallBack;

    private LuaFunction onPress;

    private LuaFunction onUPdateItem;

    private LuaFunction mOnCellInvisible;

    private LuaFunction mClipMoveCallBack;

    private LuaFunction mOnRelease;

    private LuaFunction mOnScroll;
    /// <summary>
    /// Set whenever the clip or the cell data changes. UpdateSelf calls WrapContent only while it
    /// is set and WrapContent clears it; IsCameraShouldBeUpdated also reads it to keep the camera
    /// awake.
    /// </summary>
    private bool dirty = true;
    /// <summary>
    /// Means cell positions and pages are stale. ReCalCellList clears it, and it is set by cell
    /// count or size changes and by DeleteCell.
    /// </summary>
    private bool needRecalCell = false;
#endregion

    #region 移动相关
    /// <summary>
    /// True while a tween is running. UpdateSelf advances it, and ScrollNext and ScrollPrevious
    /// return early while it is set, so taps during a step are ignored.
    /// </summary>
    private bool mShouldMove = false;

    /// <summary>
    /// Velocity along the scroll axis, in clip-local units per second. UpdateSelf smooths it while
    /// dragging, and Press decays it on release to predict the glide.
    /// </summary>
    private float mMoveSpeed = 0;

    public MovemenType movementType = MovemenType.Elastic;

    /// <summary>
    /// The border settings are kept so that Init can call OpenBorderTransparent again after
    /// AdaptScreenSize rebuilds the texture.
    /// </summary>
    private bool mOpenBorderTransparent = false;

    private float mBorderTop;
    private float mBorderDown;
    private float mBorderLeft;
    private float mBorderRigth;
    #endregion

    #region 其他
    /// <summary>
    /// UpdateSelf calls Init once, lazily, while this is false; Create calls Init directly.
    /// </summary>
    private bool mBInit = false;

    /// <summary>
    /// Set to -200 times scrollIndex, so each view's content sits in its own z slice. The render
    /// camera's near and far planes of -0.1 and 0.1 then take in only a thin band around its own
    /// plane.
    /// </summary>
    private float zDepth = 0;
    private UICamera uiCamera = null;

    private Vector3 mLastTouchPos = Vector3.zero;
    private Transform touchRaycastCamTrans;

    private bool bHasMask = false;
    private Camera touchRaycastCam;

    /// <summary>
    /// Taken from the shared freeIndex pool in Awake and returned in OnDestroy, so a later view
    /// reuses the same z slice.
    /// </summary>
    private int scrollIndex = 0;

    /// <summary>
    /// Pool of unused indices. It is refilled 30 at a time and handed out from its end: the first
    /// view gets 29, the next 28, and after 30 views the batch 30 to 59 is added and 59 is handed
    /// out.
    /// </summary>
    static List<int> freeIndex = new List<int>();
    static int issuedIndexCount = 0;
    #endregion

#region 页面相关
    [SerializeField]
    private GameObject mTemplateObj;

    private UIWidget templateWidget;

    /// <summary>
    /// Requested cell count. ResetCellNum applies it in UpdateSelf, WantMove or the SetCell
    /// methods, then sets it back to the real size.
    /// </summary>
    private int mCellCountToSet;
    #endregion

#region 属性
    /// <summary>
    /// A null value, or an object without a UIWidget, is ignored, and the previous template stays
    /// in place.
    /// </summary>
    public GameObject templateObj
    {
        get
        {
            return mTemplateObj;
        }
        set
        {
            if (value == null)
            {
                return;
            }
            UIWidget widget = value.GetComponent<UIWidget>();
            if (widget == null)
            {
                return;
            }
            mTemplateObj = value;
            templateWidget = widget;
        }
    }

    public Movement movement
    {
        set
        {
            mMovement = value;
        }
        get
        {
            return mMovement;
        }
    }

    /// <summary>
    /// The getter returns the cells actually laid out, while the setter only stores a request.
    /// After setting 10 on an empty list, the getter still returns 0 until the next UpdateSelf or
    /// move call applies the request.
    /// </summary>
    public int CellCount
    {
        get
        {
            return mCellList.size;
        }
        set
        {
            mCellCountToSet = value;
        }
    }
    #endregion
#region 内部类
    /// <summary>
    /// One entry from SetDictionary or Create: a child object name and the component type name to
    /// fetch from it.
    /// </summary>
    private class kvPaire
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// A pooled instance of the template. table holds the components found through Dic and is
    /// appended to the Lua callback arguments after the GameObject and the index.
    /// </summary>
    private class ChildNode
    {
        public bool active
        {
            get
            {
                return obj.activeInHierarchy;
            }
            set
            {
                obj.SetActive(value);
            }
        }
        public UIWidget widget;
        public Transform trans;
        public GameObject obj;
        public Cell cell;
        public object[] table;
        public List<UIWidget> widgets = new List<UIWidget>();
        public UIScrollViewSystem parent;
    }


    /// <summary>
    /// Layout record that exists for every index, whether or not it is displayed. node is non-null
    /// only while WrapContent or CheckCellVisible has a template copy bound to it.
    /// </summary>
    private class Cell
    {
        public float height;
        public float width;
        public ChildNode node;//当前绑定的UI
        public int index;
        public Vector2 position;// 位置 cell的中心点
        /// <summary>
        /// Derived in ReCalCellList from the cell's leading edge divided by the clip length along
        /// the scroll axis, truncated toward zero.
        /// </summary>
        public int page;//当前cell的页数 从0开始
        /// <summary>
        /// While true, the next visibility pass repositions and resizes the bound node and calls
        /// onUPdateItem; UpdateCell clears it again.
        /// </summary>
        public bool forceUpdate = true;//强制刷新，立刻
    }
#endregion

    /// <summary>
    /// Unbound template copies. giveBackCell appends to it, and GetFreeNode removes from its front.
    /// </summary>
    private List<ChildNode> mFreeCellItemList = new List<ChildNode>();//缓存的ChildNode

    private BetterList<Cell> mCellList = new BetterList<Cell>();//每个spawnobj的数据

    private List<kvPaire> Dic = new List<kvPaire>();

    /// <summary>
    /// Size given to newly appended cells. When it is left at zero, Init copies the template
    /// widget's size into it.
    /// </summary>
    public Vector2 cellDefaultSize = Vector2.zero;

    #region 默认函数
    private Cell lastCell
    {
        get
        {
            if (mCellList.size == 0)
            {
                return null;
            }
            return mCellList[mCellList.size - 1];
        }
    }

    private Cell firstCell
    {
        get
        {
            if (mCellList.size == 0)
            {
                return null;
            }
            return mCellList[0];
        }
    }

    /// <summary>
    /// Creates a new template copy first if the pool is empty, so the call never returns null. The
    /// node is reactivated before it is handed out.
    /// </summary>
    private ChildNode GetFreeNode()
    {
        ChildNode node = null;
        if (mFreeCellItemList.Count == 0)
        {
            InitGameObject();
        }
        node = mFreeCellItemList[0];
        mFreeCellItemList.RemoveAt(0);
        if (!(node.obj.activeInHierarchy))
        {
            node.obj.SetActive(true);
        }
        return node;
    }

    void OnDisable()
    {
        if (scrollViewList.Contains(this))
        {
            scrollViewList.Remove(this);
        }
    }

    /// <summary>
    /// Switching the camera on here makes a re-enabled view render a fresh frame instead of showing
    /// its old texture.
    /// </summary>
    void OnEnable()
    {
        if (!scrollViewList.Contains(this))
        {
            scrollViewList.Add(this);
        }
        Try2EnableCamera(true);
    }

    //播放VFX时需要板载子节点播放
    void Update()
    {
        if (!rtCacheEnabled) {
            // 取消滚动条的缓存机制
            return;
        }
        // 屏幕容器的改变事件由lua层设置
        if (IsCameraShouldBeUpdated()) {
            // bForceWakeUpCamera, set by OnChildrenChanged, is a one-shot request: it is cleared
            // once the camera has been asked to turn on.
            Try2EnableCamera(true);
            bForceWakeUpCamera = false;
        }
        else {
            // An off request right after a turn-on is swallowed once inside Try2EnableCamera, so
            // the camera renders at least one more frame before stopping.
            Try2EnableCamera(false);
        }

        // 对于ipad pro发生旋转的时候 需要重置 ScrollView
        if (UIScrollViewSystem.lastScreenWidth != Screen.width || UIScrollViewSystem.lastScreenHeight != Screen.height) {
            // The last screen size is stored in statics shared by all views. The first enabled
            // view whose Update sees the change rebuilds every view and updates the statics, so
            // the other views skip it in the same frame.
            QLog.Log("[UIScrollViewSystem] AdaptAllScrollView due to screen size changed.");
            AdaptAllScrollView();
            UIScrollViewSystem.lastScreenWidth = Screen.width;
            UIScrollViewSystem.lastScreenHeight = Screen.height;
        }
    }

    private static int lastScreenWidth = 0;
    private static int lastScreenHeight = 0;

    private void FixedUpdate()
    {
    }

    [DoNotToLua]
    public static void AdaptAllScrollView() {
        // Entries whose objects were destroyed compare equal to null in Unity and are skipped.
        for (int i = 0; i < scrollViewList.Count; ++i) {
            UIScrollViewSystem scrollView = scrollViewList[i];
            if (scrollView == null) {
                continue;
            }
            // 只有启动的滚动条才有效， 关闭状态下的滚动条可能还存在老的截图，设置新的截图会导致画面错误
            if (scrollView.enabled) {
                scrollView.AdaptScreenSize();
            }
        }
    }

    // 从Component层传过来
    // 对于非cache状态下的滚动条 需要走lua去主动更新
    // 强制更新
    public static void UpdateAllScrollView() {
        // The only caller of UpdateSelf here. A disabled view is skipped, so its tween, layout and
        // binding pause until it is enabled again.
        for (int i = 0; i < scrollViewList.Count; ++i) {
            UIScrollViewSystem scrollView = scrollViewList[i];
            if (scrollView == null) {
                continue;
            }
            if (scrollView.enabled) {
                scrollView.UpdateSelf();
            }
        }
    }

    // 暂时废弃不用
    // 设置子节点要执行的组件
    public void SetDictionary(string dic)
    {
        // The input is split on ':' into entries and each entry on '|' into a child name and a
        // type name; for example, "Title|UILabel:Icon|UISprite" adds two pairs. Pairs are appended
        // rather than replaced, and only nodes created later by InitGameObject look them up.
        if (!string.IsNullOrEmpty(dic))
        {
            string[] items = dic.Split(':');
            for (int i = 0; i < items.Length; ++i)
            {
                if (string.IsNullOrEmpty(items[i]))
                {
                    continue;
                }
                string[] keyvalue = items[i].Split('|');
                kvPaire pair = new kvPaire();
                pair.key = keyvalue[0];
                pair.value = keyvalue[1];
                Dic.Add(pair);
            }
        }
    }

    [DoNotToLua]
    private GameObject GetChild(GameObject go, string name)
    {
        // GetComponentsInChildren with true includes go itself and inactive children. The first
        // transform in that order whose name matches wins.
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }
        Transform[] ts = go.GetComponentsInChildren<Transform>(true);
        for (int i = 0, imax = ts.Length; i < imax; ++i)
        {
            Transform t = ts[i];
            if (t != null && t.name.Equals(name))
            {
                return t.gameObject;
            }
        }
        return null;
    }

    // 初始化模板对象
    private void InitGameObject()
    {
        // Scale and rotation are saved because assigning transform.parent keeps the world
        // transform, which would otherwise change the copy's local values under the new parent.
        GameObject item = (GameObject)Instantiate(templateObj);
        Vector3 scale = item.transform.localScale;
        Quaternion rotation = item.transform.localRotation;
        item.transform.parent = base.gameObject.transform;
        item.transform.localScale = scale;
        item.transform.localRotation = rotation;

        // 拖拽相关代码
        item.AddComponent<UIDragScrollView>();

        item.SetActive(true);
        item.name = "FreeCell";
        // The collider lets NGUI raycasts from the view's UICamera hit the cell for presses and
        // drags.
        NGUITools.AddWidgetCollider(item);

        ChildNode node = new ChildNode();
        node.trans = item.transform;
        node.obj = item;
        node.parent = this;
        node.widget = item.GetComponent<UIWidget>();

        // The components are collected in Dic order, but pairs whose child is not found are
        // skipped, so a table entry's position can shift when a child is missing.
        if (Dic.Count > 0)
        {
            List<object> tableList = new List<object>();
            for (int i = 0, imax = Dic.Count; i < imax; ++i)
            {
                kvPaire pair = Dic[i];
                GameObject go = GetChild(item, pair.key);
                if (go != null)
                {
                    Component tmpItem = go.GetComponent(pair.value);
                    tableList.Add(tmpItem);
                }
            }
            node.table = tableList.ToArray();
        }

        // A new copy goes straight to the free pool, parked out of view, and GetFreeNode takes it
        // from there.
        giveBackCell(node);

    }

    /// <summary>
    /// The invisible callback fires only when the node is being released from a cell. The node is
    /// then parked four clip lengths away across the scroll axis from the clip's start point,
    /// outside the render camera's view; for a horizontal view with a 400-high clip, that is 1600
    /// below.
    /// </summary>
    private void giveBackCell(ChildNode node, Cell cell = null)
    {
        if (cell != null)
        {
            OnCellInvisible(node.obj, cell);
        }

        node.obj.name = "FreeCell";
        node.obj.transform.localPosition = movement == Movement.Horizontal ? mOriClipStartPos + new Vector3(0f, mClipWidget.height * -4, 0) : mOriClipStartPos + new Vector3(mClipWidget.width * -4, 0f, 0f);
        mFreeCellItemList.Add(node);
    }

    /// <summary>
    /// Each setter here stores a Lua function that OnDestroy disposes. mClipMoveCallBack fires at
    /// the end of every WrapContent pass, mOnScroll fires on each tween step that is not the last,
    /// and mOnRelease fires on release in Press.
    /// </summary>
    public void SetClipMoveCallBack(LuaFunction lf)
    {
        mClipMoveCallBack = lf;
    }

    public void SetCellInvisibleCallBack(LuaFunction lf)
    {
        mOnCellInvisible = lf;
    }

    public void SetMoveStopCallBack(LuaFunction lf)
    {
        mMoveStopCallBack = lf;
    }

    public void SetOnReleaseCallBack(LuaFunction lf)
    {
        mOnRelease = lf;
    }

    public void SetOnScrollCallBack(LuaFunction lf)
    {
        mOnScroll = lf;
    }

    void Awake()
    {
        // Seeds the shared last screen size, so Update does not treat the first frame as a
        // resolution change.
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        mTrans = base.transform;
        scrollViewList.Add(this);
        GetFreeScrollViewIndex();
    }

    private void GetFreeScrollViewIndex()
    {
        // Refills are numbered from issuedIndexCount, so indices handed out earlier never collide
        // with new ones.
        if (freeIndex.Count == 0)
        {
            for (int i = 0; i < 30; ++i)
            {
                freeIndex.Add(issuedIndexCount + i);
            }
            issuedIndexCount += 30;
        }
        scrollIndex = freeIndex[freeIndex.Count - 1];
        freeIndex.RemoveAt(freeIndex.Count - 1);
    }



    void Init()
    {
        // Set before the early returns below, so UpdateSelf does not retry an Init that stopped
        // partway.
        mBInit = true;//初始化完成，mTrans.parent为画布父节点
        mStopScrollView = false;
        UIPanel panel = base.GetComponent<UIPanel>();
        panel.gameObject.layer = LayerMask.NameToLayer("UI");//设置剪切节点的layer
        if (panel == null)
        {
            return;
        }
        panel.rebuildBoundingBox = true;
        // The first UIRoot's activeHeight sets both the parking distance and the cap on render
        // texture height.
        int height = UIRoot.list[0].activeHeight;
        Vector3 moveDistance = Vector3.zero;
        // zDepth为下一个scrollview的偏移量
        zDepth = -200 * scrollIndex;
        // The parking offset is across the scroll axis, so content grows along the axis and away
        // from the panel. With activeHeight 720, a horizontal view's clip parks 3600 below and a
        // vertical view's clip parks 3600 to the left.
        if (movement == Movement.Horizontal)
        {
            moveDistance = new Vector3(0, -height * 5, 0);
        }
        else
        {
            moveDistance = new Vector3(-height * 5, 0, 0);
        }
        if (UICamera.list.size == 0)
        {
            return;
        }
        if (templateObj != null)
        {
            templateWidget = templateObj.GetComponent<UIWidget>();
            templateObj.transform.parent = base.transform;
        }
        Camera uiCam = UICamera.list[0].GetComponent<Camera>();
        // This adds to the current z rather than setting it, which is why AdaptScreenSize puts z
        // back to 0 before running Init again.
        mTrans.localPosition = mTrans.localPosition + new Vector3(0, 0, zDepth);

        // 临时raycast使用的Camera
        {
            // Culling mask 0 means this camera renders nothing. It only serves ScreenToWorldPoint
            // in Press and Drag and acts as uiCamera's inputCamera.
            GameObject rayCameraObj = new GameObject("touchRaycastCam");
            touchRaycastCamTrans = rayCameraObj.transform;
            rayCameraObj.SetActive(false);
            touchRaycastCam = rayCameraObj.AddComponent<Camera>();
            touchRaycastCam.cullingMask = 0;
            touchRaycastCam.depth = -20;
            touchRaycastCam.nearClipPlane = -0.1f;
            touchRaycastCam.farClipPlane = 0.1f;
            touchRaycastCam.orthographicSize = cameraOrthographicSize;//default as 1
            touchRaycastCam.orthographic = true;
            touchRaycastCam.useOcclusionCulling = false;
        }


        //目标UITexture
        GameObject target = new GameObject("renderTexture");
        targetTexture = target.AddComponent<UITexture>();

        // The mask shader takes priority over border transparency, and the saved border settings
        // are re-applied through OpenBorderTransparent.
        if (this.bHasMask)
            targetTexture.shader = ResCommon.instance.findShader("Unlit/CameraRenderMask");
        else if (mOpenBorderTransparent)
        {
            OpenBorderTransparent(mBorderTop, mBorderDown, mBorderLeft, mBorderRigth);
        }
        else
            targetTexture.shader = ResCommon.instance.findShader("Unlit/CameraRender");

        Transform targetTrans = target.transform;
        targetTrans.parent = mTrans;
        targetTrans.localScale = Vector3.one;
        targetTrans.localPosition = Vector3.zero;

        Vector3[] corners = panel.localCorners;

        GameObject clipGameObject = new GameObject("clipWidget");
        mClipWidget = clipGameObject.AddComponent<UIWidget>();
        mClipTrans = mClipWidget.transform;
        mClipTrans.parent = mTrans;
        mClipTrans.localScale = Vector3.one;
        // Panel local corners 0 and 2 are bottom-left and top-right, so their midpoint is the
        // panel centre. z is then flattened to 0.
        mClipTrans.localPosition = corners[0] + (corners[2] - corners[0]) * 0.5f;
        mClipTrans.localPosition = new Vector3(mClipTrans.localPosition.x, mClipTrans.localPosition.y, 0);
        mClipWidget.width = (int)(corners[2].x - corners[0].x);
        mClipWidget.height = (int)(corners[2].y - corners[0].y);
        // Captured while the clip still sits on the panel, so the display texture is placed where
        // the clip was and not where it parks.
        Vector3 textureOriPos = mClipTrans.position;
        GameObject cameraGameObject = new GameObject("renderUICamera");

        // loscene中用来管理捕获input生命周期 使用
        uiCamera = cameraGameObject.AddComponent<UICamera>();
        uiCamera.inputCamera = touchRaycastCam;
        mCameraTrans = uiCamera.transform;
        // Parenting to UIRoot first and then to the clip, with parent assignments that keep world
        // transforms, gives the camera a world scale equal to the UIRoot's.
        mCameraTrans.parent = UIRoot.list[0].transform;
        mCameraTrans.localScale = Vector3.one;
        mCameraTrans.localPosition = Vector3.zero;

        mCameraTrans.parent = mClipTrans; // 放在裁切节点下用来管理裁切的截图
        mCameraTrans.localPosition = Vector3.zero;

        touchRaycastCamTrans.parent = UIRoot.list[0].transform;
        touchRaycastCamTrans.localScale = Vector3.one;
        touchRaycastCamTrans.localPosition = Vector3.zero;

        touchRaycastCamTrans.parent = mClipTrans; // 放在裁切节点下用来管理裁切的截图
        touchRaycastCamTrans.localPosition = new Vector3(touchRaycastCamTrans.localPosition.x, touchRaycastCamTrans.localPosition.y, 0);

        mCamera = cameraGameObject.GetComponent<Camera>();
        mCamera.orthographicSize = cameraOrthographicSize;
        mCamera.depth = -10;
        mCamera.clearFlags = CameraClearFlags.SolidColor;
        mCamera.backgroundColor = new Color(0, 0, 0, 0);
        mCamera.nearClipPlane = -0.1f;
        mCamera.farClipPlane = 0.1f;
        mCamera.orthographic = true;
        mCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
        mCamera.useOcclusionCulling = false;
        mCamera.allowHDR = false;
        mCamera.allowMSAA = false;

        Vector3 leftBottomInViewport = mCamera.WorldToViewportPoint(mClipWidget.transform.position);

        Vector3 clipPosInUI = uiCam.ViewportToWorldPoint(leftBottomInViewport);

        targetTrans.position = textureOriPos;
        targetTexture.width = mClipWidget.width;
        targetTexture.height = mClipWidget.height;

        Vector3[] mWidgetCorners = mClipWidget.worldCorners;
        // Screen corners are measured with the main UI camera before the clip moves away, so they
        // describe the area the texture will cover.
        Vector3 LBScreenPoint = uiCam.WorldToScreenPoint(mWidgetCorners[0]);
        Vector3 RTScreenPoint = uiCam.WorldToScreenPoint(mWidgetCorners[2]);
        bool flipX = false;
        Vector2 horizontalFlipUV = Vector2.zero;
        // When the clip is narrower than it is tall on screen, the capture is widened to a square
        // and the texture shows only its middle. For a 200x400 pixel clip, the uvRect becomes x
        // 0.25 with width 0.5.
        if (RTScreenPoint.x - LBScreenPoint.x < RTScreenPoint.y - LBScreenPoint.y)
        {
            flipX = true;
            float heightPixel = Mathf.Abs(RTScreenPoint.y - LBScreenPoint.y);
            float widthPixel = Mathf.Abs(RTScreenPoint.x - LBScreenPoint.x);
            horizontalFlipUV = new Vector2((heightPixel - widthPixel) / heightPixel * 0.5f, widthPixel / heightPixel);
            RTScreenPoint.x = LBScreenPoint.x + heightPixel;
        }
        int screenHeight = Screen.height;
        int screenWidth = Screen.width;
        // Normalised screen rectangle. Its height fraction sizes the camera, and its width and
        // height fractions size the render texture.
        Rect screenRect = new Rect(LBScreenPoint.x / screenWidth, LBScreenPoint.y / screenHeight, (RTScreenPoint.x - LBScreenPoint.x) / screenWidth, (RTScreenPoint.y - LBScreenPoint.y) / screenHeight);

        // If the clip covers 40% of the screen height, the orthographic size becomes 0.4 times
        // cameraOrthographicSize, so the camera frames just the clip.
        mCamera.orthographicSize = screenRect.height * cameraOrthographicSize;

        // With activeHeight 640 on a 2560x1440 screen, the height is capped at 1280 and the width
        // becomes 2560*1280/1440, about 2275, keeping the aspect ratio.
        screenHeight = Mathf.Min((int)(UIRoot.list[0].activeHeight * 2.0f), screenHeight); //不必超过2倍容器的高度
        screenWidth = Screen.width * screenHeight / Screen.height;//保证宽高比的剪切情况下

        // Fractions times the capped size, rounded to the nearest pixel, with a 16-bit depth
        // buffer.
        mRenderTexture = RenderTexture.GetTemporary((int)(screenRect.width * screenWidth + 0.5f), (int)(screenRect.height * screenHeight + 0.5f), 16);
        // A 1280-high target on a 1440-high screen (ratio 0.89) uses Point filtering. On a
        // 2160-high screen the ratio is 0.59, which is below 0.8, so Bilinear smooths the upscale.
        mRenderTexture.filterMode = screenHeight / (float)Screen.height < 0.8 ? FilterMode.Bilinear : FilterMode.Point;
        if (ResCommon.instance.OpenScrollViewTextureAntiAliasing)
        {
            mRenderTexture.antiAliasing = 2;
        }


        // Moves the clip, and with it both cameras, to the parking point. mOriClipStartPos becomes
        // the zero of every scroll offset from here on.
        mClipTrans.localPosition = moveDistance;
        mOriClipStartPos = mClipTrans.localPosition;
        mOriClipStartWordPos = mClipTrans.position;
        corners = UIRoot.list[0].GetComponent<UIPanel>().worldCorners;

        // The UIRoot panel corners are mapped through viewport space into raycast camera world
        // space. UpdatePos later measures the moving clip against them.
        for (int i = 0; i < 4; ++i)
        {
            corners[i] = touchRaycastCam.ViewportToWorldPoint(uiCam.WorldToViewportPoint(corners[i]));
            mScreenPanelCorners[i] = corners[i];
        }

        mWidgetCorners = mClipWidget.worldCorners;
        // The clip's world corners at the parking point. UpdatePos offsets them by how far the
        // panel has moved since Init.
        Array.Copy(mWidgetCorners, mClipWidgetCorners, 4);


        // Clipping is done by the texture crop instead. AdaptScreenSize restores SoftClip before
        // measuring again.
        panel.clipping = UIDrawCall.Clipping.None;

        // The template sits on the clip centre because ReCalCellList takes each cell's cross-axis
        // coordinate from the template's position.
        templateObj.transform.position = mClipWidget.transform.position;
        // minBounds holds the clip's leading edge: the left edge for horizontal, the top edge for
        // vertical. Only that axis is set, and ReCalCellList stacks cells from it.
        if (movement == Movement.Horizontal)
        {
            minBounds.x = mClipTrans.localPosition.x - mClipWidget.width / 2;
        }
        else
        {
            minBounds.y = mClipTrans.localPosition.y + mClipWidget.height / 2;
        }

        // The camera is given the render texture here. If that throws, the exception is rethrown
        // with the texture size added to the message.
        try
        {
            mCamera.targetTexture = mRenderTexture;//设置渲染到当前rt
        }
        catch (Exception e)
        {
            throw new Exception(string.Format("{0} width = {1} height = {2}", e.Message, mRenderTexture.width, mRenderTexture.height));
        }

        targetTexture.mainTexture = mRenderTexture;
        if (flipX)
        {
            targetTexture.uvRect = new Rect(horizontalFlipUV.x, 0, horizontalFlipUV.y, 1);
        }
        templateObj.SetActive(false);

        // 加入touchRaycastCam在屏幕中的覆盖区域(使用touchRaycastCam映射到rt上 效果会更加准确)
        uiCamera.raycastRect.x = Mathf.Max(0f, ((mClipWidgetCorners[0].x - corners[0].x) / (corners[2].x - corners[0].x)) * Screen.width);
        uiCamera.raycastRect.y = Mathf.Max(0f, ((mClipWidgetCorners[0].y - corners[0].y) / (corners[2].y - corners[0].y)) * Screen.height);
        uiCamera.raycastRect.z = Mathf.Max(0f, ((mClipWidgetCorners[2].x - corners[0].x) / (corners[2].x - corners[0].x)) * Screen.width);
        uiCamera.raycastRect.w = Mathf.Max(0f, ((mClipWidgetCorners[2].y - corners[0].y) / (corners[2].y - corners[0].y)) * Screen.height);

        if (cellDefaultSize == Vector2.zero && templateWidget != null)
        {
            cellDefaultSize.x = templateWidget.width;
            cellDefaultSize.y = templateWidget.height;
        }

        // Baselines for UpdatePos's movement checks and for JustOpend's frame window.
        oriPanelWorldPos = mTrans.position;
        lastWorldPos = mTrans.position;
        initFrameCount = Time.frameCount;
    }

    [DoNotToLua]
    public static bool ScreenSizeDirty = false;
    void AdaptScreenSize() {
        // 清除之前的截图 销毁相关组件
        mCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(mRenderTexture);
        targetTexture.mainTexture = null;
        GameObject.Destroy(mClipWidget.gameObject);
        GameObject.Destroy(targetTexture.gameObject);

        // 先保证页面显示在原理UICamera的可视区域内，避免init时计算出错
        UIPanel panel = base.GetComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        Vector3 textureOriPos = mTrans.localPosition;
        textureOriPos.z = 0f;
        mTrans.localPosition = textureOriPos;
        ResetAllFlag();// 将子节点数据缓存缓存 强制刷新出来
        // The first visible index is read before Init moves the clip back to its start, and the
        // forced MoveTo then returns to the same cell without a tween.
        int firstIndex = GetFirstCellIndex();
        Init();
        if (bHasMask) SetMaskTexture(maskTexture);
        MoveTo(firstIndex, true);
    }

    // 更新ScreenBox的Bound 拖拽滚动反弹效果需要用到
    private Vector3 lastWorldPos = Vector3.zero;
    private Vector3 oriPanelWorldPos = Vector3.zero;
    void UpdatePos()
    {
        // This only runs when the panel root has moved in world space. The raycast camera is
        // shifted by the opposite local offset, and raycastRect is rebuilt from the Init-time
        // corners plus the total move.
        if ((mTrans.position - lastWorldPos).sqrMagnitude > 1e-9f)
        {
            // shrink the touchRaycastCam
            {
                Vector3 lastPos = mTrans.position;
                Vector3 newPos = touchRaycastCamTrans.localPosition + mTrans.InverseTransformPoint(lastWorldPos) - mTrans.InverseTransformPoint(lastPos);
                newPos.z = 0; // 归零
                touchRaycastCamTrans.localPosition = newPos;
            }
            Vector3 move = mTrans.position - oriPanelWorldPos;
            Vector3[] newCorners = new Vector3[4];
            newCorners[0].x = mClipWidgetCorners[0].x + move.x;
            newCorners[0].y = mClipWidgetCorners[0].y + move.y;
            newCorners[2].x = mClipWidgetCorners[2].x + move.x;
            newCorners[2].y = mClipWidgetCorners[2].y + move.y;

            uiCamera.raycastRect.x = Mathf.Max(0f, ((newCorners[0].x - mScreenPanelCorners[0].x) / (mScreenPanelCorners[2].x - mScreenPanelCorners[0].x)) * NGUITools.screenSize.x);
            uiCamera.raycastRect.y = Mathf.Max(0f, ((newCorners[0].y - mScreenPanelCorners[0].y) / (mScreenPanelCorners[2].y - mScreenPanelCorners[0].y)) * NGUITools.screenSize.y);

            uiCamera.raycastRect.z = Mathf.Max(0f, ((newCorners[2].x - mScreenPanelCorners[0].x) / (mScreenPanelCorners[2].x - mScreenPanelCorners[0].x)) * NGUITools.screenSize.x);
            uiCamera.raycastRect.w = Mathf.Max(0f, ((newCorners[2].y - mScreenPanelCorners[0].y) / (mScreenPanelCorners[2].y - mScreenPanelCorners[0].y)) * NGUITools.screenSize.y);
        }
        lastWorldPos = mTrans.position;
    }

    //直接初始化一个右，并让它隐藏掉，移到最右端，如果要显示，则移到对应index点
    public void ScrollNext()
    {
        // Pending count and layout are applied first. The method returns when there are no cells,
        // when the content is no longer than the clip, when the last cell's trailing edge is
        // already inside the clip, or while a tween runs.
        WantMove();

        //同一个频次点击只能生效一次
        if (lastCell == null
             || (movement == Movement.Horizontal && (maxBounds.x - minBounds.x <= mClipWidget.width 
             || lastCell.position.x + lastCell.width / 2f <= mClipTrans.localPosition.x + mClipWidget.width / 2))
            || (movement == Movement.Vertical && (minBounds.y - maxBounds.y <= mClipWidget.height
            || (lastCell.position.y - lastCell.height / 2f >= mClipTrans.localPosition.y - mClipWidget.height / 2)))
            || mShouldMove)
        {
            return;
        }

        // Finds the first cell whose leading edge is at or past the clip's leading edge and steps
        // by its size. With a 600-wide clip at x 0 and 200-wide cells, cell 0's left edge -300
        // qualifies, giving a move of +200.
        for (int i = 0; i < mCellList.size; ++i)
        {
            Cell cell = mCellList[i];
            if ((movement == Movement.Horizontal && mClipTrans.localPosition.x - (cell.position.x - cell.width / 2f) <= mClipWidget.width / 2)
            || (movement == Movement.Vertical && cell.position.y + cell.height / 2f - mClipTrans.localPosition.y <= mClipWidget.height / 2))
            {
                if (movement == Movement.Horizontal)
                {
                    moveDistance = cell.width;
                }
                else
                {
                    moveDistance = cell.height * -1;
                }
                break;
            }
        }
        // The move is set up as a 0.2 s tween with scrollTweenType, and UpdateSelf plays it.
        // needDock is cleared so AutoDock does not override the step.
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = 0.2f;
        tweenType = scrollTweenType;
        dirty = true;
    }

    private void WantMove()
    {
        // Cell count and layout are normally applied in UpdateSelf. Applying them here lets a move
        // issued in the same frame as a data change use fresh positions.
        if (mCellCountToSet != mCellList.size)
        {
            ResetCellNum(mCellCountToSet);
        }
        if (needRecalCell)
        {
            ReCalCellList();
        }
    }

    public void ScrollPrevious()
    {
        // Mirrors ScrollNext: it finds the same first aligned cell, then steps back by the size of
        // the cell before it.
        WantMove();

        if (firstCell == null
             || (movement == Movement.Horizontal && (maxBounds.x - minBounds.x <= mClipWidget.width 
             || (firstCell.position.x - firstCell.width / 2f >= mClipTrans.localPosition.x - mClipWidget.width / 2)))
            || (movement == Movement.Vertical && (minBounds.y - maxBounds.y <= mClipWidget.height 
            || (firstCell.position.y + firstCell.height / 2f <= mClipTrans.localPosition.y + mClipWidget.height / 2)))
            || mShouldMove)
        {
            return;
        }

        for (int i = 0; i < mCellList.size; ++i)
        {
            Cell cell = mCellList[i];
            if ((movement == Movement.Horizontal && mClipTrans.localPosition.x - (cell.position.x - cell.width / 2f) <= mClipWidget.width / 2)
            || (movement == Movement.Vertical && cell.position.y + cell.height / 2f - mClipTrans.localPosition.y <= mClipWidget.height / 2))
            {
                // The first cell is already aligned, so there is nothing earlier to step to.
                if (i == 0)
                {
                    return;
                }
                cell = mCellList[i - 1];
                if (movement == Movement.Horizontal)
                {
                    moveDistance = cell.width * -1;
                }
                else
                {
                    moveDistance = cell.height;
                }
                break;
            }
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = 0.2f;
        tweenType = scrollTweenType;
        dirty = true;
    }

    public void MoveToMin()
    {
        MoveToMin(false);
    }


    public void MoveToMin(bool force)
    {
        WantMove();

        // During the first justFrameCount frames after Init, or before the first wrap, moves are
        // applied at once instead of tweened.
        if (JustOpend())
        {
            force = true;
        }

        if (firstCell == null
            || ((movement == Movement.Horizontal && firstCell.position.x - firstCell.width / 2 >= mClipTrans.localPosition.x - mClipWidget.width / 2) 
            || (movement == Movement.Vertical && firstCell.position.y + firstCell.height / 2 <= mClipTrans.localPosition.y + mClipWidget.height / 2)))
        {
            return;
        }

        // The distance puts the first cell's leading edge on the clip's leading edge. With the
        // first cell's left edge at -300, a clip width of 600 and the clip at 500, the distance is
        // -300+300-500 = -500.
        if (movement == Movement.Horizontal)
        {
            moveDistance = firstCell.position.x - firstCell.width / 2 + mClipWidget.width / 2 - mClipTrans.localPosition.x;
        }
        else
        {
            moveDistance = firstCell.position.y + firstCell.height / 2 - mClipWidget.height / 2 - mClipTrans.localPosition.y;
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;

        if (force)
        {
            tweenDuration = 0f;
        }
        else
        {
            tweenDuration = 0.2f;
        }
        tweenType = scrollTweenType;
        dirty = true;
    }

    public void ForceToStop(bool stillCallBack)
    {
        // Stops any tween and zeroes the pending distance. The stop callback fires only if asked
        // for and a callback is set.
        mShouldMove = false;
        moveDistance = 0;
        if (stillCallBack && mMoveStopCallBack != null)
        {
            mMoveStopCallBack.Call();
        }
    }

    // 设置子对象宽度
    // index1开始
    public void SetCellWidth(int index, int width)
    {
        // Indices from 0 to CellCount-1 are accepted, after any pending count is applied. Setting
        // an unchanged width returns without marking anything.
        if (mCellCountToSet != mCellList.size)
        {
            ResetCellNum(mCellCountToSet);
        }
        if (index >= mCellList.size || index < 0)
        {
            return;
        }

        Cell cell = mCellList[index];

        if (cell.width == width)
            return;

        cell.width = width;
        // The cell is marked for refresh and the whole layout for recalculation, because a size
        // change shifts every later cell.
        cell.forceUpdate = true;
        needRecalCell = true;
        dirty = true;
    }

    public void SetCellHeight(int index, int height)
    {
        if (mCellCountToSet != mCellList.size)
        {
            ResetCellNum(mCellCountToSet);
        }
        if (index >= mCellList.size || index < 0)
        {
            return;
        }

        Cell cell = mCellList[index];

        if (cell.height == height)
            return;

        cell.height = height;
        cell.forceUpdate = true;
        needRecalCell = true;
        dirty = true;
    }

    public void MoveToMax()
    {
        MoveToMax(false);
    }


    public void MoveToMax(bool force)
    {
        // Same flow as MoveToMin, but it aligns the last cell's trailing edge with the clip's
        // trailing edge, and returns when the content fits inside the clip.
        WantMove();

        if (JustOpend())
        {
            force = true;
        }

        if (firstCell == null
            || ((movement == Movement.Horizontal && (maxBounds.x - minBounds.x <= mClipWidget.width
            || (lastCell.position.x + lastCell.width / 2f <= mClipTrans.localPosition.x + mClipWidget.width / 2)))
            || (movement == Movement.Vertical && (minBounds.y - maxBounds.y <= mClipWidget.height
            || (lastCell.position.y - lastCell.height / 2f >= mClipTrans.localPosition.y - mClipWidget.height / 2)))))
        {
            return;
        }
        if (movement == Movement.Horizontal)
        {
            // With content from -300 to 1700 and a 600-wide clip at 0, the distance is 1700-300-0
            // = 1400.
            moveDistance = lastCell.position.x + lastCell.width / 2 - mClipWidget.width / 2 - mClipTrans.localPosition.x;
        }
        else
        {
            moveDistance = lastCell.position.y - lastCell.height / 2 + mClipWidget.height / 2 - mClipTrans.localPosition.y;
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        if (force)
        {
            tweenDuration = 0f;
        }
        else
        {
            tweenDuration = 0.2f;
        }
        tweenType = scrollTweenType;
        dirty = true;
    }

    public void MoveTo(int index)
    {
        MoveTo(index, false);
    }

    public void MoveTo(int index, bool force)
    {
        WantMove();

        if (JustOpend())
        {
            force = true;
        }

        // Out-of-range indices, an empty list and content that fits inside the clip all leave the
        // view unmoved.
        if (index >= mCellList.size || index < 0 || firstCell == null)
        {
            return;
        }

        if ((movement == Movement.Horizontal && maxBounds.x - minBounds.x <= mClipWidget.width)
            || movement == Movement.Vertical && minBounds.y - maxBounds.y <= mClipWidget.height)
        {
            return;
        }

        Cell cell = mCellList[index];
        if (movement == Movement.Horizontal)
        {
            // Aligns the cell's leading edge with the clip's leading edge, and hands over to
            // MoveToMin or MoveToMax when that would go past either end. With 200-wide cells and a
            // 600 clip starting at -300, index 4 moves the clip to 800, while index 9 would need
            // 1800 > 1400 and goes to MoveToMax.
            moveDistance = cell.position.x - cell.width / 2 + mClipWidget.width / 2 - mClipTrans.localPosition.x;
            float localx = moveDistance + mClipTrans.localPosition.x;
            if (localx < firstCell.position.x - firstCell.width / 2 + mClipWidget.width / 2)
            {
                MoveToMin(force);
                return;
            }
            if (localx > lastCell.position.x + lastCell.width / 2 - mClipWidget.width / 2)
            {
                MoveToMax(force);
                return;
            }
        }
        else
        {
            moveDistance = cell.position.y + cell.height / 2 - mClipWidget.height / 2 - mClipTrans.localPosition.y;
            float localy = moveDistance + mClipTrans.localPosition.y;
            if (localy > firstCell.position.y + firstCell.height / 2 - mClipWidget.height / 2)
            {
                MoveToMin(force);
                return;
            }
            if (localy < lastCell.position.y - lastCell.height / 2 + mClipWidget.height / 2)
            {
                MoveToMax(force);
                return;
            }
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        if (force)
        {
            tweenDuration = 0f;
        }
        else
        {
            tweenDuration = 0.2f;
        }
        tweenType = scrollTweenType;
        dirty = true;
    }

    public int GetFirstCellIndex()
    {
        // Returns the index of the first cell whose leading edge is at or past the clip's leading
        // edge, or 0 if there is none.
        for (int i = 0; i < mCellList.size; ++i)
        {
            Cell cell = mCellList[i];
            if ((movement == Movement.Horizontal && mClipTrans.localPosition.x - (cell.position.x - cell.width / 2f) <= mClipWidget.width / 2)
            || (movement == Movement.Vertical && cell.position.y + cell.height / 2f - mClipTrans.localPosition.y <= mClipWidget.height / 2))
            {
                return cell.index;
            }
        }

        return 0;
    }

    void OnDestroy()
    {
        if (scrollViewList.Contains(this))
        {
            scrollViewList.Remove(this);
        }

        if (maskTexture != null)
        {
            Destroy(maskTexture);
            maskTexture = null;
        }

        // The texture is released before the Lua functions are disposed and the cell nodes have
        // their references dropped. The template copies themselves are children of this object and
        // go with it.
        RenderTexture.ReleaseTemporary(mRenderTexture);
        if (onUPdateItem != null)
        {
            onUPdateItem.Dispose();
            onUPdateItem = null;
        }
        if (mClipMoveCallBack != null)
        {
            mClipMoveCallBack.Dispose();
            mClipMoveCallBack = null;
        }
        if (mMoveStopCallBack != null)
        {
            mMoveStopCallBack.Dispose();
            mMoveStopCallBack = null;
        }
        if (mOnCellInvisible != null)
        {
            mOnCellInvisible.Dispose();
            mOnCellInvisible = null;
        }
        if (mOnRelease != null)
        {
            mOnRelease.Dispose();
            mOnRelease = null;
        }
        if (mOnScroll != null)
        {
            mOnScroll.Dispose();
            mOnScroll = null;
        }
        if (onPress != null)
        {
            onPress.Dispose();
            onPress = null;
        }

        mFreeCellItemList.Clear();

        for (int i = 0; i < mCellList.size; ++i)
        {
            Cell cell = mCellList.buffer[i];
            if (cell != null)
            {
                ChildNode node = cell.node;
                if (node != null)
                {
                    node.table = null;
                    node.obj = null;
                    node.trans = null;
                    node.cell = null;
                    node.parent = null;
                    node.widget = null;
                }
            }
            mCellList.buffer[i] = null;
        }

        mStopScrollView = false;
        GameObject.Destroy(touchRaycastCam.gameObject);
        touchRaycastCam = null;

        mCellList.Clear();
        mCellList = null;
        mTrans = null;
        templateObj = null;
        Dic = null;
        readyToHide.Destroy();
        readyToHide = null;
        readyToShow.Destroy();
        readyToShow = null;
        // 把index归还出去
        freeIndex.Add(scrollIndex);
    }

    private void OnCellInvisible(GameObject item, Cell cell)
    {
        // The callback gets the GameObject, the cell index and any Dic components. forceUpdate is
        // cleared only when a callback is set.
        if (mOnCellInvisible != null)
        {
            tmp.Clear();
            tmp.Add(item.gameObject);
            tmp.Add(cell.index);
            if (cell.node.table != null)
            {
                tmp.AddRange(cell.node.table);
            }
            mOnCellInvisible.LazyCall(tmp.ToArray());
            cell.forceUpdate = false;
        }
    }

    // 页数是有由大到小排列的，需要在layoutcell的基础上额外指定page
    private void ReCalCellList()
    {
        // Page and position values are recalculated from scratch. An empty list returns early and
        // keeps the old bounds.
        needRecalCell = false;
        if (mCellList.size == 0)
        {
            return;
        }
        maxPage = 0;
        Vector3 templatePos = templateObj.transform.localPosition;
        if (movement == Movement.Horizontal)
        {
            // Cells are stacked rightward from the clip's left edge. With a 600 clip at x 0 and
            // 200-wide cells, cell 0 is centred at -200 on page 0, cell 2's left edge 100 gives
            // page 0.67, truncated to 0, and cell 3's left edge 300 gives page 1.
            float nowPos = minBounds.x;

            for (int i = 0; i < mCellList.size; ++i)
            {
                Cell cell = mCellList[i];
                cell.position.y = templatePos.y;
                //叠加每个大小的一半
                cell.position.x = nowPos + cell.width * 0.5f;
                nowPos += cell.width;

                maxPage = ((cell.position.x - cell.width * 0.5f) - minBounds.x) / mClipWidget.width;
                cell.page = (int)maxPage;
            }
        }
        else
        {
            // Cells are stacked downward from the clip's top edge. With an 800 clip at y 0 and
            // 100-high cells, cell 0 is centred at 350 on page 0, and cell 8's top at -400 gives
            // page 1.
            float nowPos = minBounds.y;
            for (int i = 0; i < mCellList.size; ++i)
            {
                Cell cell = mCellList[i];
                cell.position.x = templatePos.x;
                cell.position.y = nowPos - cell.height * 0.5f;
                nowPos -= cell.height;

                maxPage = (minBounds.y - (cell.position.y + cell.height * 0.5f)) / mClipWidget.height;
                cell.page = (int)maxPage;
            }
        }

        // maxPage keeps the last cell's float page, which WrapContent uses to clamp NowPage.
        Cell lastCell = mCellList[mCellList.size - 1];
        maxBounds.x = lastCell.position.x + lastCell.width / 2;
        maxBounds.y = lastCell.position.y - lastCell.height / 2;

        // The clip position where the last cell's trailing edge meets the clip's trailing edge.
        // For ten 200-wide cells in a 600 clip, that is 1700+300-600+0 = 1400; for twenty 100-high
        // cells in an 800 clip, it is 0-(400+1600-800) = -1200.
        maxMovePos.x = maxBounds.x - minBounds.x - mClipWidget.width + mOriClipStartPos.x;
        maxMovePos.y = mOriClipStartPos.y - (minBounds.y - maxBounds.y - mClipWidget.height);
    }

    [DoNotToLua]
    public void OnDragStart()
    {
        // Records the clip position, so UpdateSelf can derive drag speed from how far the clip
        // moves between updates.
        mDragging = true;
        mLastClipPos = mClipTrans.localPosition;
    }

    [DoNotToLua]
    public void OnDragEnd()
    {
        mDragging = false;
    }

    [DoNotToLua]
    public void Drag(Vector2 delta)
    {
        // The touch is converted through the raycast camera into render-camera local space, the
        // same space Press uses for mLastTouchPos, and only the scroll-axis component is kept.
        Vector3 firstPos = UICamera.currentTouch.pos;
        firstPos = touchRaycastCam.ScreenToWorldPoint(firstPos);
        firstPos = mCameraTrans.InverseTransformPoint(firstPos);

        Vector3 move = firstPos - mLastTouchPos;
        mLastTouchPos = firstPos;
        if (movement == Movement.Horizontal)
        {
            move.y = 0;
            move.z = 0;
        }
        else
        {
            move.x = 0;
            move.z = 0;
        }

        // In Clamped mode, the clip centre is kept between positions that align the first and last
        // cells with the clip's edges, and speed is zeroed if the clip is already outside them.
        if (movementType == MovemenType.Clamped)
        {
            //上边界
            float maxY = firstCell.position.y + firstCell.height / 2 - mClipWidget.height / 2f;
            //右边界
            float maxX = lastCell.position.x + lastCell.width / 2 - mClipWidget.width / 2f;
            //左边界
            float minX = firstCell.position.x - firstCell.width / 2 + mClipWidget.width / 2f;
            //下边界
            float minY = Mathf.Min(firstCell.position.y + firstCell.height / 2 - mClipWidget.height / 2f, lastCell.position.y - lastCell.height / 2 + mClipWidget.height / 2f);
            if (movement == Movement.Horizontal && (mClipTrans.localPosition.x < minX || mClipTrans.localPosition.x > maxX)
                || movement == Movement.Vertical && (mClipTrans.localPosition.y < minY || mClipTrans.localPosition.y > maxY))
            {
                mMoveSpeed = 0;
            }
            dirty = true;
            Vector3 now = mClipTrans.localPosition - move;

            // When the content is narrower than the clip, both limits collapse to their midpoint,
            // which centres the content.
            if (minX > maxX)
            {
                float median = (minX + maxX) / 2;
                minX = median;
                maxX = median;
                now.x = median;
            }

            now.y = Mathf.Max(minY, Mathf.Min(now.y, maxY));
            now.x = Mathf.Max(minX, Mathf.Min(now.x, maxX));
            mClipTrans.localPosition = now;
        }
        else
        {
            dirty = true;
            // In Elastic mode there is no limit while dragging; overshoot is corrected on release
            // through needDock and AutoDock. StopScrollView freezes dragging in this mode only.
            if (!mStopScrollView)
                mClipTrans.localPosition -= move;
        }
    }

    private void AutoDockWithCell()
    {
        // Starts a tween from the current position whose end is adjusted by DockWithCell. On the
        // first wrap the tween is instant; otherwise it lasts 0.5 s.
        moveStart = Time.realtimeSinceStartup;
        moveStartPos = mClipTrans.localPosition;
        mShouldMove = true;
        tweenDuration = firstWrap ? 0 : 0.5f;
        tweenType = scrollTweenType;
        DockWithCell();
    }

    private void DockWithCell()
    {
        // Predicts the clip's leading edge at the end of the move and snaps it to the nearer
        // boundary of the cell containing it. For a cell spanning 200 to 400, an edge at 350 moves
        // +50 to 400, and an edge at 250 moves -50 to 200.
        float endMoveYPos = moveStartPos.y + moveDistance;
        float endMoveXPos = moveStartPos.x + moveDistance;
        float px = endMoveXPos - mClipWidget.width / 2;
        float py = endMoveYPos + mClipWidget.height / 2;
        for (int i = 0; i < mCellList.size; ++i)
        {
            Cell cell = mCellList[i];
            if (movement == Movement.Horizontal)
            {
                if (cell.position.x + cell.width / 2 > px && cell.position.x - cell.width / 2 < px)
                {
                    if (cell.position.x < px && i < mCellList.size - 1)
                    {
                        // cell position 代表cell的中心点
                        moveDistance += cell.width / 2 - (px - cell.position.x);
                    }
                    else
                    {
                        moveDistance -= cell.width / 2 - (cell.position.x - px);
                    }
                    break;
                }
            }
            else
            {
                // Vertically, for a cell spanning 0 to -100, a top edge at -30 snaps up to 0,
                // while an edge at -70 snaps to the next cell's top at -100. The last cell always
                // snaps to its own top.
                if (cell.position.y + cell.height / 2 > py && cell.position.y - cell.height / 2 < py)
                {
                    if (cell.position.y > py && i < mCellList.size - 1)
                    {
                        cell = mCellList[i + 1];
                        moveDistance += cell.position.y + cell.height / 2 - py;
                    }
                    else
                    {
                        moveDistance += cell.position.y + cell.height / 2 - py;
                    }
                    break;
                }
            }
        }
        mShouldMove = true;
    }

    //拖拽时最大可以移动的距离
    private float GetMovementDistance(float distance)
    {
        // Caps a move so the total distance from mOriginPos stays within maxMoveDistance, keeping
        // the sign. With a limit of 10000, 9800 already travelled and a request of 500, it returns
        // 200.
        int orgMove = 0;
        float normalMove = 0f;
        if (movement == Movement.Horizontal)
        {
            if (distance > 0)
            {
                orgMove = 1;
                normalMove = maxMoveDistance - (moveStartPos.x - mOriginPos.x);
            }
            else
            {
                orgMove = -1;
                normalMove = maxMoveDistance - (mOriginPos.x - moveStartPos.x);
            }
        }
        else
        {
            if (distance > 0)
            {
                orgMove = 1;
                normalMove = maxMoveDistance - (moveStartPos.y - mOriginPos.y);
            }
            else
            {
                orgMove = -1;
                normalMove = maxMoveDistance - (mOriginPos.y - moveStartPos.y);
            }
        }
        normalMove = Math.Min(normalMove, Math.Abs(distance));
        normalMove *= orgMove;

        return normalMove;
    }

    [DoNotToLua]
    public void Press(bool pressed)
    {
        //如果配置了按住后松开自动关闭滚动条的话，松开时找到鼠标所处的UIDepth(该UIDepth对应排序后的某个UI)，并找到相应的OnClickCall的Lua方法
        if (GlobalOpenReaponseClose && isReaponseClose)
        {
            // The global Lua call fires on both press and release.
            LuaScriptMgr.Instance.CallLuaFunction<GameObject>("OverallOnClickCall", this.gameObject);
        }
        if (onPress != null)
        {
            onPress.Call<bool>(pressed);
        }

        if (pressed)
        {
            // Pressing stops any glide or tween and stores the touch in render-camera local space
            // as the baseline for Drag.
            mMoveSpeed = 0;
            mShouldMove = false;
            mLastTouchPos = UICamera.currentTouch.pos;
            mLastTouchPos = touchRaycastCam.ScreenToWorldPoint(mLastTouchPos);
            mLastTouchPos = mCameraTrans.InverseTransformPoint(mLastTouchPos);
            mOriginPos = mClipTrans.localPosition;
        }
        else
        {
            mShouldMove = true;
            // A release slower than one unit per second ends without a glide.
            if (Mathf.Abs(mMoveSpeed) < 1)
            {
                mMoveSpeed = 0;
                mShouldMove = false;
            }
            // The loop simulates the decay frame by frame. At 1/60 s each step multiplies speed by
            // about 0.967, so a release at 1000 runs for about 206 steps (3.43 s) and covers about
            // 490 units; ReduceAcce 0.3 then makes the tween about 1.03 s.
            float factor = Time.unscaledDeltaTime;
            mMoveSpeed *= Mathf.Pow(0.135f, factor);
            tweenDuration = 0;
            moveDistance = 0;
            while (Mathf.Abs(mMoveSpeed) >= 1)
            {
                tweenDuration += factor;
                moveDistance += mMoveSpeed * factor;
                mMoveSpeed *= (Mathf.Pow(0.135f, factor));
            }
            tweenDuration *= ReduceAcce;
            tweenDuration = Mathf.Max(0.3f, tweenDuration);
            moveStart = Time.realtimeSinceStartup;
            moveStartPos = mClipTrans.localPosition;
            if (Mathf.Abs(moveDistance) < 0.01)
            {
                mShouldMove = false;
            }
            tweenType = scrollTweenType;
            // If the predicted end falls outside 0 to content length minus clip length, needDock
            // is set with an instant linear tween, and AutoDock then picks the end to bounce to. A
            // glide from 1300 by 491 reaches 1791, which is at least 1400, so it docks.
            if (movement == Movement.Horizontal)
            {
                float maxMove = maxBounds.x - minBounds.x - mClipWidget.width;
                float finalMove = moveStartPos.x - mOriClipStartPos.x + moveDistance;
                if(finalMove >= maxMove || finalMove <= 0){
                    needDock = true;
                    tweenDuration = 0f;
                    tweenType = TweenType.Linear;
                }
            }
            else
            {
                float maxMove = minBounds.y - maxBounds.y - mClipWidget.height;
                float finalMove = mOriClipStartPos.y - moveStartPos.y - moveDistance;
                if (finalMove >= maxMove || finalMove <= 0)
                {
                    needDock = true;
                    tweenDuration = 0f;
                    tweenType = TweenType.Linear;
                }
            }
            // Snapping to a cell boundary only happens when the glide stays inside the bounds and
            // autoDock is on.
            if (!needDock && autoDock)
            {
                DockWithCell();
            }

            if (mOnRelease != null)
            {
                // The callback receives the predicted final offset from the start position along
                // the scroll axis.
                if (movement == Movement.Horizontal)
                {
                    mOnRelease.Call<float>(moveDistance + mClipTrans.localPosition.x - mOriClipStartPos.x);
                }
                else
                {
                    mOnRelease.Call<float>(moveDistance + mClipTrans.localPosition.y - mOriClipStartPos.y);
                }
            }
        }

        // Any press or release wakes the camera, so the texture follows the touch straight away.
        Try2EnableCamera(true);
    }

    private void AutoDock()
    {
        // Returns to the start or goes to the far end, depending on where the current move would
        // have ended. With maxMovePos.x 1400 and a start of 0, predicted ends below 700 go back to
        // 0 and the rest go to 1400; content shorter than the clip always returns to the start.
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        if (movement == Movement.Horizontal)
        {
            if (moveStartPos.x + moveDistance < (maxMovePos.x - mOriClipStartPos.x) / 2 || maxBounds.x - minBounds.x < mClipWidget.width)
            {
                moveDistance = mOriClipStartPos.x - moveStartPos.x;
            }
            else
            {
                moveDistance = maxMovePos.x - moveStartPos.x;
            }
        }
        else
        {
            if (moveStartPos.y + moveDistance > (mOriClipStartPos.y - (minBounds.y - maxBounds.y - mClipWidget.height)) / 2 || minBounds.y - maxBounds.y < mClipWidget.height)
            {
                moveDistance = mOriClipStartPos.y - moveStartPos.y;
            }
            else
            {
                moveDistance = maxMovePos.y - moveStartPos.y;
            }
        }
        tweenDuration = firstWrap ? 0 : 0.5f;//firstTime不需要dock时间
        tweenType = scrollTweenType;
    }
    private float Lerp(float from, float to, float factor)
    {
        return from * (1f - factor) + to * factor;
    }
    private void UpdateSelf()
    {
        // Order matters: layout is applied before docking and tweening, so AutoDock and the tween
        // read positions for the current cell count.
        if (!mBInit)
        {
            Init();
        }
        // StopScrollView also pauses tracking of panel movement for touch mapping.
        if (!mStopScrollView)
            UpdatePos();
        if (mCellCountToSet != mCellList.size)
        {
            ResetCellNum(mCellCountToSet);
        }
        if (needRecalCell)
        {
            ReCalCellList();
        }
        if (needDock)
        {
            AutoDock();
        }
        if (mShouldMove)
        {
            // t is the elapsed fraction: with a 0.2 s tween, 0.1 s elapsed gives 0.5 before
            // easing. A zero duration jumps straight to 1 and ends the tween this call.
            float t = tweenDuration == 0f ? 1 : (Time.realtimeSinceStartup - moveStart) / tweenDuration;
            if (t >= 1f)
            {
                mShouldMove = false;
                t = 1f;
            }

            float val = Tween.tweenTo(t, tweenType);
            Vector3 pos = Vector3.zero;
            if (movement == Movement.Horizontal)
            {
                pos.x = moveDistance;
            }
            else
            {
                pos.y = moveDistance;
            }

            mClipTrans.localPosition = moveStartPos + pos * val;

            if (!mShouldMove)
            {
                // moveDistance is cleared when the tween ends, so a later AutoDock or DockWithCell
                // does not add a leftover distance.
                moveDistance = 0;
                if (mMoveStopCallBack != null)
                {
                    mMoveStopCallBack.Call();
                }
            }
            else
            {
                dirty = true;
                //position changed
                if (mOnScroll != null)
                {
                    mOnScroll.Call();
                }
            }
        }
        else if (mDragging)
        {
            // While dragging without a tween, speed moves toward the latest per-second velocity
            // with weight deltaTime*10, about 0.17 at 60 fps; a 5-unit move in 1/60 s gives a
            // sample of 300.
            float deltaTime = Time.unscaledDeltaTime;
            Vector3 delta = mClipTrans.localPosition - mLastClipPos;
            delta /= deltaTime;
            if (movement == Movement.Horizontal)
            {
                mMoveSpeed = Mathf.Lerp(mMoveSpeed, delta.x, deltaTime * 10);
            }
            else
            {
                mMoveSpeed = Mathf.Lerp(mMoveSpeed, delta.y, deltaTime * 10);
            }
        }
        mLastClipPos = mClipTrans.localPosition;
        // WrapContent runs only when something changed since the last pass.
        if (dirty)
        {
            WrapContent();
        }
    }

    public static UIScrollViewSystem Create(GameObject parent, Vector2 v_size, Vector2 c_size, int c_num, UIScrollViewSystem.Movement moveMent, GameObject templateObj, LuaFunction updateFunc, string dic, float cameraOrthographicSize, bool haskMask)
    {
        // Builds a soft-clipped UIPanel root of size v_size under parent, sets up the component
        // and runs Init at once. The dic string uses the same format as SetDictionary.
        GameObject scrollViewRoot = new GameObject("UIScrollView");
        Transform parentTrans = scrollViewRoot.transform;
        parentTrans.parent = parent.transform;
        parentTrans.localScale = Vector3.one;
        parentTrans.localPosition = Vector3.zero;
        UIPanel panel = scrollViewRoot.AddComponent<UIPanel>();
        panel.rebuildBoundingBox = true;
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.clipSoftness = new Vector2(4f, 4f);
        panel.baseClipRegion = new Vector4(0, 0, v_size.x, v_size.y);
        UIScrollViewSystem view = scrollViewRoot.AddComponent<UIScrollViewSystem>();
        view.templateObj = templateObj;
        view.cellDefaultSize = c_size;
        view.onUPdateItem = updateFunc;// controller getcell and then call it
        view.movement = moveMent;
        view.CellCount = c_num;
        view.cameraOrthographicSize = cameraOrthographicSize;
        if (!string.IsNullOrEmpty(dic))
        {
            string[] items = dic.Split(':');
            for (int i = 0; i < items.Length; ++i)
            {
                if (string.IsNullOrEmpty(items[i]))
                {
                    continue;
                }
                string[] keyvalue = items[i].Split('|');
                kvPaire pair = new kvPaire();
                pair.key = keyvalue[0];
                pair.value = keyvalue[1];
                view.Dic.Add(pair);
            }
        }
        view.bHasMask = haskMask;
        view.Init();
        return view;
    }
    public void ResetCellNum(int cell_count)
    {
        // A null template or negative count is ignored, and an equal count does nothing.
        if (templateObj == null || cell_count < 0)
        {
            return;
        }

        if (cell_count == mCellList.size)
        {
            return;
        }
        if (mCellList.size > cell_count)
        {
            // Trims from the end, returning each bound node to the pool through giveBackCell.
            for (int i = 0, imax = mCellList.size - cell_count; i < imax; ++i)
            {
                RemoveCell(mCellList.size - 1);
            }
        }
        else
        {
            // New cells take cellDefaultSize and start marked for refresh; AppendCell numbers them
            // after the current last index.
            for (int i = 0, imax = cell_count - mCellList.size; i < imax; ++i)
            {
                Cell cell = new Cell();
                cell.height = cellDefaultSize.y;
                cell.width = cellDefaultSize.x;
                cell.node = null;
                cell.forceUpdate = true;
                AppendCell(cell);
            }
        }
        needRecalCell = true;
        // Syncs the pending request to the real size, so CellCount reads back the same value.
        mCellCountToSet = mCellList.size;
    }

    public void Refresh()
    {
        // Marks every cell for refresh and requests a wrap; bound cells then get onUPdateItem
        // again on the next update.
        ResetAllFlag();
        dirty = true;
    }

    private void RemoveCell(int index)
    {
        // Indices at or past the end are ignored. A bound node gets the invisible callback and
        // goes back to the pool.
        if (index >= mCellList.size)
        {
            return;
        }
        Cell cell = mCellList[index];
        if (cell.node != null)
        {
            giveBackCell(cell.node, cell);
            cell.node = null;
        }
        mCellList.RemoveAt(index);
    }

    private void AppendCell(Cell cell)
    {
        // The new cell's index follows the last cell's index, or 0 for an empty list.
        cell.index = mCellList.size > 0 ? mCellList[mCellList.size - 1].index + 1 : 0;
        mCellList.Add(cell);
    }

    public void DeleteCell(int index)
    {
        // Cells after the removed one are renumbered to their new list position and the layout is
        // recalculated. needDock then pulls the view back inside the bounds if the list got
        // shorter.
        RemoveCell(index);
        for (int i = index; i < mCellList.size; ++i)
        {
            mCellList[i].index = i;
        }
        mCellCountToSet = mCellList.size;
        needRecalCell = true;
        ResetAllFlag();
        needDock = true;
    }

    private void ResetAllFlag()
    {
        for (int i = 0; i < mCellList.size; ++i)
        {
            mCellList[i].forceUpdate = true;
        }
    }

    //readyToShow和readyToHide存的元素数不会超过5个，通过他们来提高性能
    private BetterList<ChildNode> readyToHide = new BetterList<ChildNode>();
    /// <summary>
    /// Lowering size pops an element without clearing it. WrapContent empties both lists before it
    /// returns.
    /// </summary>
    private BetterList<Cell> readyToShow = new BetterList<Cell>();

    // 一定得每一帧去调用,位置测算函数
    // 这个函数会做覆盖舞台区域的检测，判断哪些应evoke出来，哪些应归还
    // pageinrange 是处于当前page上下浮动多少可以显示的范围
    private void WrapContent()
    {
        dirty = false;

        if (mCellList.size == 0)
        {
            return;
        }
        // The page is the clip offset divided by the clip length, clamped to between 0 and
        // maxPage. A horizontal clip at 900 with a width of 600 is on page 1.5.
        mOriClipStartWordPos = mClipTrans.position;

        float page = 0;
        //起始裁切位置
        if (movement == Movement.Horizontal)
        {
            page = (mClipTrans.localPosition.x - mOriClipStartPos.x) / mClipWidget.width;
        }
        else
        {
            page = (mOriClipStartPos.y - mClipTrans.localPosition.y) / mClipWidget.height;
        }
        page = Mathf.Max(0f, page);
        page = Mathf.Min(maxPage, page);
        NowPage = page;
        Vector3 clipCorners = mClipWidget.transform.localPosition;
        Vector3 minp = clipCorners;
        minp.x = minp.x - mClipWidget.width / 2;
        minp.y = minp.y - mClipWidget.height / 2;

        Vector3 maxp = clipCorners;
        maxp.x = maxp.x + mClipWidget.width / 2;
        maxp.y = maxp.y + mClipWidget.height / 2;
        // A full bounds check runs on the first frames after Init and after a ByPage pass hands
        // over. CheckCellVisible binds nodes but never releases them, and mode then goes back to
        // ByPage.
        if (JustOpend() || checkType == CheckType.ByVisible)
        {
            for (int i = 0; i < mCellList.size; ++i)
            {
                CheckCellVisible(mCellList[i], minp, maxp);
            }
            checkType = CheckType.ByPage;
        }
        else
        {
            // The pages are ints, so the midpoint is truncated (pages 0 and 7 give 3). Below it
            // the scan runs from the last cell backward; otherwise it runs from index 0 forward.
            bool first = page < (mCellList[0].page + mCellList[mCellList.size - 1].page) / 2;//从下标为0开始查看
            int step = first ? -1 : 1;
            int start = first ? mCellList.size - 1 : 0;
            for (int i = start; i < mCellList.size && i >= 0; i += step)
            {
                Cell cell = mCellList[i];
                //在上下pageInRange范围内的
                if ((cell.page >= page && cell.page <= page + pageInRange)
                        || (cell.page <= page && cell.page >= page - pageInRange))
                {
                    // With pageInRange 2, pageOutRange 4 and page 3.4, cells on pages 2 to 5 are
                    // bound, pages 8 and above are released, and pages 0, 1, 6 and 7 are left
                    // alone unless the check below switches to ByVisible.
                    if (cell.node == null)
                    {
                        readyToShow.Add(cell);
                    }
                    else if (cell.forceUpdate)
                    {
                        cell.node.trans.localPosition = cell.position;
                        cell.node.obj.name = cell.index.ToString();
                        cell.node.widget.width = (int)cell.width;
                        cell.node.widget.height = (int)cell.height;
                        UpdateCell(cell.node.obj, cell.index);
                    }
                    else if (Vector3.SqrMagnitude(new Vector2(cell.node.trans.localPosition.x, cell.node.trans.localPosition.y) - cell.position) > 0.001f)
                    {
                        cell.node.trans.localPosition = cell.position;
                    }
                }//在RangeOut外的
                else if (cell.page > page + pageOutRange || cell.page < page - pageOutRange)
                {
                    if (cell.node != null)
                    {
                        OnCellInvisible(cell.node.obj, cell);
                        readyToHide.Add(cell.node);
                        cell.node = null;
                    }
                }
                else if (!BoundsIntersects(cell, minp, maxp))
                {
                    if (IsCellWidgetInBounds(cell, minp, maxp))//为预加载spawnobj准备的，若此spawnobj的widget虽然在裁剪区域外，但是页面没有在其中，则表明其在下一个页面才显示，不需要再往下进行判断，直接按照预加载情况刷新。
                    {
                        checkType = CheckType.ByVisible;
                        dirty = true;
                        break;
                    }
                }
            }

            // New bindings reuse nodes released in this same pass first, which avoids parking them
            // and pulling them back, and only then take from the free pool.
            for (int i = 0; i < readyToShow.size; ++i)
            {
                Cell cell = readyToShow[i];

                ChildNode newNode = null;//跨越多页时，可能触发多个readyToReuse节点，重用顺序如下：readyToReuse->freelist->resources

                //选取readyToReuse数组最后一个值复用
                if (readyToHide.size == 0)
                {
                    newNode = GetFreeNode();
                }
                else
                {
                    newNode = readyToHide[readyToHide.size - 1];
                    readyToHide.size -= 1;//redeuce it, but not remove it, glue up new values instead
                }

                cell.node = newNode;
                cell.node.obj.transform.localPosition = cell.position;
                cell.node.obj.name = cell.index.ToString();
                cell.node.widget.width = (int)cell.width;
                cell.node.widget.height = (int)cell.height;

                UpdateCell(cell.node.obj, cell.index);
            }

            // Released nodes that no cell reused are parked and pooled. The cell was already
            // reported invisible when it was released.
            while (readyToHide.size > 0)
            {
                giveBackCell(readyToHide[readyToHide.size - 1], null);
                readyToHide.size -= 1;
            }
            readyToShow.Clear();//虽然unity的clear并不会清除buffer的值 其实直接改变size也没有问题 但谨慎起见还是保留此操作
            readyToHide.Clear();
        }
        firstWrap = false;
        if (mClipMoveCallBack != null)
        {
            mClipMoveCallBack.Call();
        }
    }

    private bool JustOpend()
    {
        // True until the first wrap finishes or until justFrameCount frames have passed since
        // Init, whichever lasts longer.
        return firstWrap || (Time.frameCount - initFrameCount) < justFrameCount;
    }

    private bool IsCellWidgetInBounds(Cell cell, Vector3 minp, Vector3 maxp)
    {
        // Checks whether the bound widget's centre lies inside the clip rectangle grown by half
        // the widget's size; an unbound cell returns false.
        if (cell.node == null || cell.node.widget == null)
        {
            return false;
        }

        Vector3 widgetPos = cell.node.widget.transform.localPosition;
        float pw = cell.node.widget.width / 2;
        float ph = cell.node.widget.height / 2;

        if (widgetPos.x < minp.x - pw || widgetPos.x > maxp.x + pw || widgetPos.y < minp.y - ph || widgetPos.y > maxp.y + ph)
        {
            return false;
        }

        return true;
    }

    private bool BoundsIntersects(Cell cell, Vector3 minp, Vector3 maxp)
    {
        // Overlap is strict, so a cell whose edge exactly touches the clip edge counts as not
        // visible.
        if (cell.position.x + cell.width / 2 <= minp.x || cell.position.x - cell.width / 2 >= maxp.x
            || cell.position.y + cell.height / 2 <= minp.y || cell.position.y - cell.height / 2 >= maxp.y)
        {
            return false;
        }
        return true;
    }

    private void CheckCellVisible(Cell cell, Vector3 minp, Vector3 maxp)
    {
        // Cells that overlap the clip get a node, from the pool if needed. Cells outside keep any
        // node they already have and are only refreshed or repositioned.
        if (BoundsIntersects(cell, minp, maxp))
        {
            if (cell.node != null)
            {
                if (cell.forceUpdate)
                {
                    cell.node.trans.localPosition = cell.position;
                    cell.node.obj.name = cell.index.ToString();
                    cell.node.widget.width = (int)cell.width;
                    cell.node.widget.height = (int)cell.height;
                    UpdateCell(cell.node.obj, cell.index);
                }
                else if (Vector3.SqrMagnitude(new Vector2(cell.node.trans.localPosition.x, cell.node.trans.localPosition.y) - cell.position) > 0.001f)
                {
                    cell.node.trans.localPosition = cell.position;
                }
            }
            else
            {
                cell.node = GetFreeNode();
                cell.node.trans.localPosition = cell.position;
                cell.node.obj.name = cell.index.ToString();
                cell.node.widget.width = (int)cell.width;
                cell.node.widget.height = (int)cell.height;
                UpdateCell(cell.node.obj, cell.index);
            }
        }
        else
        {
            if (cell.node != null)
            {
                //移除每一个Cell，执行OnCellInVisible函数，跟layout无关，只跟裁剪有关
                if (cell.forceUpdate)
                {
                    cell.node.trans.localPosition = cell.position;
                    cell.node.obj.name = cell.index.ToString();
                    cell.node.widget.width = (int)cell.width;
                    cell.node.widget.height = (int)cell.height;
                    UpdateCell(cell.node.obj, cell.index);
                }
                else if (Vector3.SqrMagnitude(new Vector2(cell.node.trans.localPosition.x, cell.node.trans.localPosition.y) - cell.position) > 0.001f)
                {
                    cell.node.trans.localPosition = cell.position;
                }
            }
        }
    }

    public void UpdateAll()
    {
        ResetAllFlag();
        dirty = true;
    }

    public void UpdateCellIndex(int index)
    {
        // Out-of-range indices are ignored. The refresh happens on the next wrap, and only if the
        // cell is bound then.
        if (index >= mCellList.size || index < 0)
        {
            return;
        }
        Cell cell = mCellList[index];
        if (cell == null)
        {
            return;
        }
        cell.forceUpdate = true;
        dirty = true;
    }

    private void UpdateCell(GameObject item, int index)
    {
        // forceUpdate is cleared even when no callback is set. The argument list is built in the
        // shared tmp list, and ToArray gives LazyCall its own copy.
        if (mCellList.size > index)
        {
            Cell cell = mCellList[index];
            cell.forceUpdate = false;
            if (onUPdateItem != null)
            {
                tmp.Clear();
                tmp.Add(item.gameObject);
                tmp.Add(index);
                if (cell.node.table != null)
                {
                    tmp.AddRange(cell.node.table);
                }
                onUPdateItem.LazyCall(tmp.ToArray());
            }
        }
    }



    // 可以强制打开
    void Try2EnableCamera(bool on) {
        // 不对非rt管理的滚动条处理
        if (!rtCacheEnabled) {
            return;
        }
        if (mCamera == null) {
            return;
        }

        // While IsThereAnyVFXNodeInSV reports true, the camera is forced on and the delay flag is
        // left as it is.
        if (this.IsThereAnyVFXNodeInSV()) {
            if (mCamera != null && !mCamera.enabled) {
                mCamera.enabled = true;
            }
            return;
        }

        // A turn-on sets bDelayOneFrame2TurnOff, and the first later off request only clears it. A
        // change on frame N keeps the camera on through N+1, and it turns off on N+2 if the view
        // stays idle.
        if (on) {
            if (!mCamera.enabled) {
                mCamera.enabled = true;
                bDelayOneFrame2TurnOff = true;
                bPrintLogIfSVChangedButCantNotCacheAsRT = true;
            }
        }
        else {
            if (bDelayOneFrame2TurnOff) {
                bDelayOneFrame2TurnOff = false;
            }
            else {
                if (mCamera.enabled) {
                    mCamera.enabled = false;
                    bPrintLogIfSVChangedButCantNotCacheAsRT = true;
                }
            }
        }
    }

    private bool IsThereAnyVFXNodeInSV() {
        bool isTextureRTChange = false;
        // Returns whatever IsObjectChange reports. The log flag is only reset here.
        if (this.IsObjectChange()) {
            // some objects change, so rt may change
            if (this.bPrintLogIfSVChangedButCantNotCacheAsRT) {
                this.bPrintLogIfSVChangedButCantNotCacheAsRT = false;
            }
            isTextureRTChange = true;
        }

        return isTextureRTChange;
    }

    // 循环查找所有子节点 看是否存在vfx节点 存在就需要立刻更新
    private bool bShouldChange = false;
    //改成先看相机是否应该被更新
    private bool IsObjectChange() {
        // 仅在UI动作过程才尝试重新寻找
        // 找特效节点这里需要GC
        if(IsCameraShouldBeUpdated()){
            // Scans children for UIDepthHelper only while the view is active. When idle, the last
            // result stands, so a helper found on the last active scan keeps the camera on.
            var child = gameObject.GetComponentsInChildren<UIDepthHelper>();
            if (child.Any()) {
                bShouldChange = true ;
            }
            else {
                bShouldChange = false;
            }
        }
        return bShouldChange;
    }

    // MonoBehaviour声明周期内 记录的一些刷新状态
    private bool bForceWakeUpCamera { get; set; }
    [DoNotToLua]
    public void OnChildrenChanged() {
        // 强制刷新滚动区域 防止其他组件重新刷新了 滚动区域不会有active变化
        bForceWakeUpCamera = true;
    }

    // 推迟关闭
    private void PostponeTurnoff() {
        // Sets lastDisableTime to now plus the larger of rtCacheFirstDelay and two frames; with no
        // delay at 0.016 s per frame, that is now plus 0.032.
        lastDisableTime = Time.realtimeSinceStartup + Mathf.Max(rtCacheFirstDelay, Time.deltaTime * 2);
    }

    // 其他情况均应该刷新
    // mask使用
    private bool IsCameraShouldBeUpdated()
    {
        // Any pending wake request, screen change, unwrapped change, tween or drag keeps the
        // render camera on.
        return bForceWakeUpCamera ||
        ScreenSizeDirty ||
        dirty ||
        mShouldMove ||
        mDragging;
    }
    
    public bool rtCacheEnabled {
        get {
            return this._rtCacheEnabled;
        }
        // When false, Update and Try2EnableCamera do nothing, so the camera stays in whatever
        // state it is in.
        set {
            this._rtCacheEnabled = value;
        }
    }

    // 循环关闭的次数
    public int rtCacheBackoffSectionNum {
        get {
            return this._rtCacheBackoffSectionNum;
        }
        set {
            // Values below 2 become 1, so a setting of 0 reads back as 1.
            _rtCacheBackoffSectionNum = value > 1 ? value : 1;
        }
    }

    // 循环关闭每次相机延长目标关闭的时间
    public float rtCacheBackoffTime {
        get {
            return this._rtCacheBackoffTime;
        }
        set {
            // Zero or negative values fall back to 0.033.
            _rtCacheBackoffTime = value > 0 ? value : 0.033f;
        }
    }

    // change camera status until last delay ends in realtime
    public float rtCacheFirstDelay {
        get {
            return this._rtCacheFirstDelay;
        }
        set {
            // Negative values become 0.
            _rtCacheFirstDelay = value > 0 ? value : 0f;
        }
    }

    // entity private
    private bool _rtCacheEnabled = true;
    private int _rtCacheBackoffSectionNum = 60; // 开启关闭模式2Hz 32帧内
    private float _rtCacheBackoffTime = 0.033f;
    [System.NonSerialized, DoNotToLua]
    public int lastDrawCallNum;
    private float _rtCacheFirstDelay = 0f;
    private float lastDisableTime;

    //delay at least two frames and at lease last delay ends
    private bool bCanTurnOffCam = false;
    private bool bDelayOneFrame2TurnOff = false;
    private bool bPrintLogIfSVChangedButCantNotCacheAsRT = true;
    private int backoffIdx = 1;
    #endregion

    #region Mask使用模式

    /// <summary>
    /// Kept so AdaptScreenSize can apply the mask again after Init creates a new display texture.
    /// </summary>
    private Texture maskTexture = null;

    public void SetMaskTexture(Texture tex)
    {
        maskTexture = tex;

        if (targetTexture != null)
        {
            // 设置真实的纹理
            Material material = targetTexture.drawCall != null ? targetTexture.drawCall.dynamicMaterial : targetTexture.material;
            if (material != null)
            {
                material.SetTexture("_MaskTex", tex);
            }
        }
    }

    public void OpenBorderTransparent(float top, float down, float left, float right)
    {
        // Does nothing until Init has created the texture. Once it has, the settings are stored so
        // later rebuilds apply them again.
        if (targetTexture != null)
        {
            mOpenBorderTransparent = true;
            mBorderTop = top;
            mBorderDown = down;
            mBorderLeft = left;
            mBorderRigth = right;
            targetTexture.shader = ResCommon.instance.findShader("Unlit/CameraRenderAlphaBlend");
            targetTexture.InitBorderTransparent(top, down, left, right);
        }

    }
    #endregion

    public void StopScrollView()
    {
        // Freezes Elastic dragging and UpdatePos; tweens and wraps still run, and Init clears the
        // flag.
        mStopScrollView = true;
    }

    public void StartScrollView()
    {
        mStopScrollView = false;
    }


    #region 以页数为依据来剪切的参数(当有子节点的大小不是模板节点大小的整数倍时，基本上不可用，而且主动滑动切换页数也基本不可用)
    //判断剪切方法的类型
    public CheckType checkType = CheckType.ByPage;
    //显示的显示的页数范围
    public int pageInRange = 2;
    //移除的页数范围
    public int pageOutRange = 4;
    #endregion

    #region 自动居中的参数
    //自动居中
    public bool autoDock = true;
    //最大滚动时间
    public float maxScrollTime = 2.0f;
    //最小滚动时间
    public float minScrollTime = 0.3f;
    //移动类型
    public TweenType scrollTweenType = TweenType.Expo_EaseOut;
    #endregion

    #region 反弹参数
    //最大移动距离(反弹机制)
    public float maxMoveDistance = 10000f;
    // 原始点
    private Vector3 mOriginPos = Vector3.zero;
    #endregion

    #region 呈现参数
    //过渡帧之后滚动条为静态
    public int justFrameCount = 30;
    //打开ui的时间，过渡帧使用（固定帧数）
    private int initFrameCount;

    //clip 起始点
    private Vector3 mOriClipStartPos = Vector3.zero;
    /// <summary>
    /// Refreshed at the start of each WrapContent pass.
    /// </summary>
    private Vector3 mOriClipStartWordPos = Vector3.zero;
    //上一次Clip的位置,用于判断是否发生移动，控制页眉页脚
    private Vector3 mLastClipPos = Vector3.zero;
    /// <summary>
    /// Set in Init: the screen panel corners in raycast camera space, and the clip's world corners
    /// at the parking point.
    /// </summary>
    private Vector3[] mScreenPanelCorners = new Vector3[4];
    private Vector3[] mClipWidgetCorners = new Vector3[4];
    //相机缩放比例（mClipWidget的高度/该值应该等于相机的正交投影的orthographicSize）
    private float cameraOrthographicSize = 1.0f;   
    #endregion

    /// <summary>
    /// End position for AutoDock and the far end of the content, computed in ReCalCellList.
    /// </summary>
    private Vector3 maxMovePos = Vector3.zero;

    //当前停留页数
    [NonSerialized, DoNotToLua]
    public float NowPage = 0;
    //最大页数
    float maxPage = 0;

    #region 移动参数
    /// <summary>
    /// Length in seconds of the current tween; zero makes UpdateSelf apply the whole move in one
    /// step.
    /// </summary>
    private float tweenDuration = 1.0f;

    TweenType tweenType = TweenType.Expo_EaseOut;

    private float springTime = 1.5f;

    private Vector3 moveStartPos = Vector3.zero;

    /// <summary>
    /// The clip's leading edge at Init, from which cells are stacked.
    /// </summary>
    private Vector2 minBounds = Vector2.zero;

    /// <summary>
    /// The trailing edge of the last cell, in clip-local space, from ReCalCellList.
    /// </summary>
    private Vector2 maxBounds = Vector2.zero;

    //正在拖拽中
    bool mDragging = false;

    //正在移动
    private float moveStart = 0;

    //移动距离
    private float moveDistance = 0f;

    #endregion

    #region 其他参数
    /// <summary>
    /// Makes the next UpdateSelf run AutoDock, which replaces any pending distance with a move to
    /// one end.
    /// </summary>
    bool needDock = false;

    //每次打开UI都是回到初始位置
    private bool firstWrap = true;

    private bool mStopScrollView = false;
    #endregion

    // DataPool
    List<object> tmp = new List<object>();
}
