/*
 * Lays out a rich-text string as a row-by-row set of child NGUI labels and sprites. Setting text
 * marks the label dirty, and OnUpdate then runs Init: MiniHtmlParser splits the markup into text,
 * image and line-break nodes, and the atlases they need are requested. The atlas callback fills in
 * missing image sizes and flags a relayout. ReLayout then breaks the nodes into UIRichLine rows in
 * GenerateLine, places the rows from the pivot's top-left corner downward, and reports the size to
 * an optional Lua callback. Child widgets are recycled, first from this label's own list and then
 * from a static pool shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

public class UIRichlabel : UIWidget
{
    /// <summary>
    /// Shared by every instance and reset to zero length before each use. Callers finish reading a
    /// string out of it before another method reuses it.
    /// </summary>
    private static System.Text.StringBuilder tmpStringBuilder = new System.Text.StringBuilder();
    /// <summary>
    /// A single parser shared by all labels; Init clears it after each parse.
    /// </summary>
    private static MiniHtmlParser mRichParser = new MiniHtmlParser();
    /// <summary>
    /// Set by the layout-affecting setters and by the atlas callback in Init. OnUpdate consumes it
    /// by calling ReLayout.
    /// </summary>
    private bool mNeedReLayout = false;

    [HideInInspector]
    [SerializeField] protected int mLineInterval = 2;
    [HideInInspector]
    [SerializeField] private UIHAlign mAlign = UIHAlign.UIAlign_AtLeft;

    /// <summary>
    /// Starts true so the first OnUpdate parses whatever text was serialized.
    /// </summary>
    private bool mDirty = true;
    [HideInInspector]
    [SerializeField]
    protected string mText = string.Empty;
    /// <summary>
    /// Parsed nodes in document order. Init rebuilds this list, and GenerateLine turns it into
    /// rows.
    /// </summary>
    protected BetterList<UIRichNode> mRichNodeList = new BetterList<UIRichNode>();
    /// <summary>
    /// Atlas names collected from image nodes and text backgrounds, so they can be loaded in one
    /// getAtlases request.
    /// </summary>
    private List<string> mAtlasList = new List<string>();
    /// <summary>
    /// Static pool of detached widgets, keyed by widget type. It is created lazily in
    /// getEmptyWidget and refilled by OnDestroy, so it outlives individual labels.
    /// </summary>
    private static Dictionary<RichWidget.WidgetType, List<RichWidget>> WidgetPool = null;
    private static Transform widgetPoolTrans = null;
    [System.Serializable]
    [DoNotToLua]
    public class RichWidget
    {
        [DoNotToLua]
        public enum WidgetType
        {
            label,
            sprite,
            bgSprite,
            frameSprite
        }
        [DoNotToLua]
        public UIWidget widget = null;
        [DoNotToLua]
        public UILabel lb = null;
        [DoNotToLua]
        public UISprite sp = null;
        [DoNotToLua]
        public UIExFrameASprite fsp = null;
        [DoNotToLua]
        public WidgetType widgetType = WidgetType.label;
        /// <summary>
        /// True while the widget is placed in the current layout. ClearRichWidget resets it so
        /// getEmptyWidget can hand the widget out again.
        /// </summary>
        [DoNotToLua]
        public bool used = false;
        /// <summary>
        /// Offset added to the label's own depth. This keeps child ordering intact when the label's
        /// depth changes.
        /// </summary>
        [DoNotToLua]
        public int depth = 0;
        [DoNotToLua]
        public BoxCollider collider = null;
        [DoNotToLua]
        public UIDragScrollView dragScrollView = null;
        [DoNotToLua]
        public UIEventListener listener = null;
        [DoNotToLua]
        public TweenScale scale = null;
        [DoNotToLua]
        public Transform trans = null;
        [DoNotToLua]
        public TweenColorLetters tweenColors = null;
        [DoNotToLua]
        public TweenLetters tweenLetters = null;
    }
    [SerializeField]
    private List<RichWidget> mWidgetList = new List<RichWidget>();

    /// <summary>
    /// Rows built by the last GenerateLine; ClearWidget empties it.
    /// </summary>
    private List<UIRichLine> mLineList = new List<UIRichLine>();
    public int lineInterval
    {
        get
        {
            return mLineInterval;
        }
        set
        {
            // Unchanged values are ignored so no relayout is triggered needlessly.
            if (mLineInterval == value) return;
            mLineInterval = value;
            mNeedReLayout = true;
            forceRefresh();
        }
    }


    /// <summary>
    /// In play mode, children are cleared and moved under the shared pool transform so other labels
    /// can reuse them. In the editor they are destroyed instead. Lua callbacks are disposed before
    /// the base teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        mText = null;
        for (int i = 0, imax = mWidgetList.Count; i < imax; ++i)
        {
            RichWidget rw = mWidgetList[i];
            ClearRichWidget(rw);
            if (Application.isPlaying)
            {
                rw.trans.parent = widgetPoolTrans;
                WidgetPool[rw.widgetType].Add(rw);
            }
            else
            {
                GameObject.DestroyImmediate(rw.trans.gameObject);
            }
        }
        mWidgetList.Clear();
        if (mCallbackList != null)
        {
            foreach (var lf in mCallbackList.Values)
            {
                if (lf != null)
                    lf.Dispose();
            }
            mCallbackList.Clear();
            mCallbackList = null;
        }
        if (layoutCallback != null)
        {
            layoutCallback.Dispose();
            layoutCallback = null;
        }
        base.OnDestroy();
    }

    [DoNotToLua]
    public RichWidget getEmptyWidget(RichWidget.WidgetType t)
    {
        RichWidget rw = null;
        for (int i = 0, imax = mWidgetList.Count; i < imax; ++i)
        {
            RichWidget trw = mWidgetList[i];
            if (trw.widgetType == t && !trw.used)
            {
                if (trw.listener != null)
                {
                    trw.listener.Clear();
                }
                if (trw.scale != null)
                {
                    trw.scale.onfinishedCallBack = null;
                }
                trw.used = true;
                rw = trw;
                break;
            }
        }

        if (rw == null)
        {
            if (Application.isPlaying)
            {
                // The first request in play mode builds the pool. Any stale "RichWidgetPool"
                // object under the first UIRoot is destroyed, and a fresh inactive holder is
                // created, which keeps pooled widgets hidden.
                if (WidgetPool == null)
                {
                    Transform tr = UIRoot.list[0].transform.Find("RichWidgetPool");
                    if (tr != null)
                        GameObject.Destroy(tr.gameObject);
                    WidgetPool = new Dictionary<RichWidget.WidgetType, List<RichWidget>>();
                    WidgetPool.Add(RichWidget.WidgetType.sprite, new List<RichWidget>());
                    WidgetPool.Add(RichWidget.WidgetType.label, new List<RichWidget>());
                    WidgetPool.Add(RichWidget.WidgetType.bgSprite, new List<RichWidget>());
                    WidgetPool.Add(RichWidget.WidgetType.frameSprite, new List<RichWidget>());

                    GameObject go = new GameObject("RichWidgetPool");
                    Transform trans = go.transform;
                    trans.parent = UIRoot.list[0].transform;
                    trans.localPosition = Vector3.zero;
                    trans.localScale = Vector3.one;
                    trans.localRotation = Quaternion.identity;
                    widgetPoolTrans = trans;
                    go.SetActive(false);
                }

                if(WidgetPool[t].Count > 0)
                {
                    rw = WidgetPool[t][0];
                    WidgetPool[t].RemoveAt(0);
                    // A pooled entry whose transform has already been destroyed (for example, with
                    // its old parent) cannot be reused. It is discarded, and a new widget is
                    // created below.
                    if(rw.trans != null)
                    {
                        rw.trans.parent = cachedTransform;
                        rw.trans.localScale = Vector3.one;
                        mWidgetList.Add(rw);
                        rw.used = true;
                    }
                    else
                    {
                        if(rw.widget != null)
                        {
                            GameObject.Destroy(rw.widget.gameObject);
                        }
                        rw = null;
                    }
                }
            }
        }

        //没找到

        if (rw == null)
        {
            if (t == RichWidget.WidgetType.label)
            {
                UILabel lb = UILabel.CreateSilence(gameObject);
                rw = new RichWidget();
                rw.used = true;
                rw.widgetType = RichWidget.WidgetType.label;
                rw.lb = lb;
                rw.widget = lb;
                rw.trans = lb.transform;
                mWidgetList.Add(rw);
            }
            else if (t == RichWidget.WidgetType.bgSprite)
            {
                UISprite sp = UISprite.Create("img", gameObject);
                rw = new RichWidget();
                rw.used = true;
                rw.widgetType = RichWidget.WidgetType.bgSprite;
                rw.sp = sp;
                rw.widget = sp;
                rw.trans = sp.transform;
                mWidgetList.Add(rw);
            }
            else if (t == RichWidget.WidgetType.frameSprite)
            {
                UIExFrameASprite fsp = UIExFrameASprite.Create("frameImg", gameObject);
                rw = new RichWidget();
                rw.used = true;
                rw.widgetType = RichWidget.WidgetType.frameSprite;
                rw.fsp = fsp;
                // The frame sprite is also stored as sp, so sprite-setup code can treat both
                // sprite types through the same UISprite reference.
                rw.sp = fsp;
                rw.widget = fsp;
                rw.trans = fsp.transform;
                mWidgetList.Add(rw);
            }
            else
            {
                UISprite mSp = UISprite.Create("img", gameObject);
                rw = new RichWidget();
                rw.used = true;
                rw.widgetType = RichWidget.WidgetType.sprite;
                rw.sp = mSp;
                rw.widget = mSp;
                rw.trans = mSp.transform;
                mWidgetList.Add(rw);
            }
        }
        // Ensures recycled widgets that were disabled elsewhere become visible again.
        if (!rw.widget.enabled)
        {
            rw.widget.enabled = true;
        }
		return rw;
    }
    void forceRefresh()
    {
    }

    public UIHAlign align
    {
        get
        {
            return mAlign;
        }
        set
        {
            if (mAlign == value) return;
            mAlign = value;
            mNeedReLayout = true;
            forceRefresh();
        }
    }

    /// <summary>
    /// Returns null when no row exists yet. Callers then start the first row with NewLine.
    /// </summary>
    UIRichLine GetLastRichLine()
    {
        if (mLineList.Count == 0) return null;
        return mLineList[mLineList.Count - 1];
    }

    /// <summary>
    /// Appends a new empty row that inherits the current horizontal alignment and points back to
    /// this label.
    /// </summary>
    UIRichLine NewLine()
    {
        UIRichLine line = new UIRichLine();
        mLineList.Add(line);
        line.richLabel = this;
        line.algin = mAlign;
        return line;
    }

    /// <summary>
    /// Rebuilds all rows from mRichNodeList. Existing child widgets are released first, and with no
    /// nodes the label stays empty. Rows are then stacked downward, each row's height plus
    /// lineInterval below the previous one.
    /// </summary>
    void ReLayout()
    {
        if (!mNeedReLayout) return;
        mNeedReLayout = false;
        ClearWidget();
        if (mRichNodeList.size == 0) return;
        GenerateLine();

        float y = 0;
        float x = 0f;

        // x and y are the top-left corner relative to the pivot. For a Center pivot on a 200x100
        // label, x = -100 and y = 50, and the first row is placed there.
        if (pivot == Pivot.Center || pivot == Pivot.Top || pivot == Pivot.Bottom)
        {
            x = -0.5f*width;
        }
        else if (pivot == Pivot.BottomRight || pivot == Pivot.Right || pivot == Pivot.TopRight)
        {
            x = -1f * width;
        }


        if (pivot == Pivot.Center || pivot == Pivot.Left || pivot == Pivot.Right)
        {
            y = 0.5f * height;
        }
        else if (pivot == Pivot.Bottom || pivot == Pivot.BottomLeft || pivot == Pivot.BottomRight)
        {
            y = height;
        }

        for (int i = 0; i < mLineList.Count; ++i)
        {
            mLineList[i].CreateNodeWidget(x, y);
            int height = mLineList[i].Height;
            // A row with zero height (for example, an empty row left by a newline node) still
            // advances 18 pixels, so blank lines stay visible.
            if (height == 0)
            {
                height = 18;
            }
            y -= (height + mLineInterval);
        }

        if (layoutCallback != null)
        {
            // The callback receives the widest row, the sum of the row heights (excluding
            // lineInterval), and the row count.
            if (mLineList.Count > 0)
            {
                float minWidth = 0;
                float minHeight = 0;
                for (int i = 0; i < mLineList.Count; i++)
                {
                    minWidth = minWidth >= mLineList[i].Width ? minWidth : mLineList[i].Width;
                    minHeight += mLineList[i].Height;
                }
                layoutCallback.Call<UIRichlabel, float, float, int>(this, minWidth, minHeight, mLineList.Count);
            }
            else
            {
                layoutCallback.Call<UIRichlabel, int, int, int>(this, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Global switch shared by all labels. When false, isAlphabet always returns false, so text may
    /// break between any two characters.
    /// </summary>
    public static bool isWordWrapEnabled = false;

    /// <summary>
    /// Decides whether a character belongs to a word that must not be split. CJK ideographs in
    /// 0x4E00–0x9FBB and spaces are break points. Every other character, including digits and
    /// punctuation, counts as part of a word.
    /// </summary>
    bool isAlphabet(char ch)
    {
        if (!isWordWrapEnabled) return false;
        if (ch >= 0x4E00 && ch <= 0x9FBB || ch == ' ') //中文，汉字空格不处理
            return false;
        return true;
    }

    /// <summary>
    /// Returns how many characters of txtNode, starting at startIndex, fit into leftWidth pixels,
    /// using the per-character widths in textSizeList. Example with 10-pixel characters, "hello
    /// world" from index 0 and leftWidth 75: seven characters fit, ending at 'w'. Because 'w' and
    /// the following 'o' are both word characters, the count backs up to 6 ("hello "). A result of
    /// 0 tells GenerateLine to start a new row.
    /// </summary>
    int GetValidTextCount(UIRichText txtNode, int startIndex, int leftWidth)
    {
        int result = 0;
        float sumSize = 0;
        int size = txtNode.textSizeList.Count;
        int saveResult = 0;
        int validCount = 0;
        for (int i = startIndex; i < size; ++i)
        {
            sumSize += txtNode.textSizeList[i];
            if (sumSize > leftWidth)
            {
                break;
            }
            // saveResult holds the absolute index of the last character that fits, not a count.
            saveResult = i;
            result++;
        }

        validCount = result;
        // When nothing fits, or only the character at index 0 fits, the word and space adjustments
        // below are skipped.
        if (saveResult > 0)
        {
            if (isAlphabet(txtNode.text[saveResult]) && (saveResult + 1 < size && isAlphabet(txtNode.text[saveResult + 1])))
            {
                while (result > 0)
                {
                    if (isAlphabet(txtNode.text[saveResult]))
                    {
                        saveResult--;
                        result--;
                    }
                    else
                        break;
                } //处理英文要换行的情况
            }
            // A space right after the cut is pulled onto the current row, so the next row does not
            // start with a space.
            if (saveResult + 1 < size && txtNode.text[saveResult + 1] == ' ')
            {
                ++result;
            }

            if (result == 0 && leftWidth == width)
            {
                //解决非wordwrap模式下，一个字都放不下的情况
                result = validCount;
            }
        }
        return result;
    }
    /// <summary>
    /// Places one image node on the last row, creating a row if none exists. More than one sprite
    /// name makes a frame-animated sprite: the first name is shown at once, and the rest are queued
    /// as frames. The widget's depth offset is 1 above the node's own depth, or 1 when the depth is
    /// -1.
    /// </summary>
    UIRichLine CreateSpriteNode(UIRichImage imgNode)
    {
        RichWidget.WidgetType rwType = RichWidget.WidgetType.sprite;
        if (imgNode.spriteList.Count > 1)
        {
            rwType = RichWidget.WidgetType.frameSprite;
        }
        RichWidget richWidget = getEmptyWidget(rwType);
        UISprite newSprite = richWidget.sp;
        newSprite.AtlasName = imgNode.atlasName;
        newSprite.spriteName = imgNode.spriteList[0];
        if (rwType == RichWidget.WidgetType.frameSprite)
        {
            UIExFrameASprite frameSp = richWidget.fsp;
            for (int i = 1; i < imgNode.spriteList.Count; ++i)
            {
                frameSp.AddSprite(imgNode.spriteList[i]);
            }
            frameSp.mIntervalSec = imgNode.interval;
        }

        newSprite.PerfectAfterLoad = false;
        newSprite.width = imgNode.width;
        newSprite.height = imgNode.height;
        newSprite.type = imgNode.fillType;
        newSprite.transform.parent = transform;
        newSprite.ignoreBatch = imgNode.ignoreBatch;
        newSprite.mGray = imgNode.isgray;

        newSprite.transform.localRotation = Quaternion.Euler(0, 0, 0);
        // Sprites get offset +1 and labels +2 for the same node depth, so text draws above images
        // at the same level.
        richWidget.depth = imgNode.depth == -1 ? 1 : imgNode.depth + 1;

        int thisDepth = richWidget.depth + depth;
        if (newSprite.depth != thisDepth)
        {
            newSprite.depth = thisDepth;
        }

        var info = new UIRichNodeInfo();
        info.align = imgNode.align;
        info.eventId = imgNode.eventID;
        info.param = imgNode.param;
        info.scroll = imgNode.canScroll;
        info.canScale = imgNode.scale;
        info.layoutByUser = imgNode.hasPosition;
        info.position = imgNode.position;
        info.depth = imgNode.depth;
        // Images carry no background, which is signalled by empty names and -1 sizes.
        info.bgAtlas = string.Empty;
        info.bgSprite = string.Empty;
        info.bgWidth = -1;
        info.bgHeight = -1;
        UIRichLine curLine = GetLastRichLine();
        if (curLine == null)
        {
            curLine = NewLine();
        }
        curLine.AddNode(richWidget, info);
        return curLine;
    }

    UIRichLine CreateLabelNode(UIRichText txtNode, string txt)
    {
        tmpStringBuilder.Length = 0;
        tmpStringBuilder.AppendFormat("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                txtNode.stroke ? "[s]" : string.Empty,
                txtNode.underLine ? "[u]" : string.Empty,
                txtNode.fontStyle == FontStyle.Bold || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[b]" : "",
                txtNode.fontStyle == FontStyle.Italic || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[i]" : "",
                txt,
                txtNode.fontStyle == FontStyle.Italic || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[/i]" : "",
                txtNode.fontStyle == FontStyle.Bold || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[/b]" : "",
                txtNode.underLine ? "[/u]" : string.Empty,
                txtNode.stroke ? "[/s]" : string.Empty);
        RichWidget richWidget = getEmptyWidget(RichWidget.WidgetType.label);
        UILabel mLabel = richWidget.lb;
        mLabel.fontSize = txtNode.fontSize;
        mLabel.useBitmapFont = txtNode.useBitmap;
        mLabel.FontName = mLabel.useBitmapFont ? txtNode.bitmapFontName : txtNode.dynamicFontName;
        // Setting the text silently and then adjusting properties avoids triggering a full label
        // update for each change.
        mLabel.SilenceSetText(tmpStringBuilder.ToString());
        mLabel.color = txtNode.color;
        mLabel.effectColor = txtNode.effectColor;
        mLabel.effectStyle = txtNode.effectStyle;
        mLabel.mEffectDistance.x = txtNode.offsetX;
        mLabel.mEffectDistance.y = txtNode.offsetY;
        mLabel.effectOutlineDilate = txtNode.effectSize;
        mLabel.effectUnderlayDilate = txtNode.underlaySize;
        mLabel.fontSize = txtNode.fontSize;
        mLabel.applyGradient = txtNode.useGradient;

        if (mLabel.applyGradient)
        {
            mLabel.gradientTop = txtNode.topColor;
            mLabel.gradientBottom = txtNode.bottomColor;
        }
        if (txtNode.tweenColor)
        {
            richWidget.tweenColors = TweenColorLetters.BeginColorTween(
                mLabel.gameObject,
                txtNode.tweenColorDuration,
                (TweenColorLetters.AnimationLetterOrder)txtNode.tweenColorType,
                txtNode.tweenColorList);
        }
        if (txtNode.tweenLetters)
        {
            richWidget.tweenLetters = TweenLetters.BeginTween(mLabel.gameObject, txtNode.tweenLettersDuration, txtNode.tweenLettersType, txtNode.tweenLettersSl, txtNode.tweenLettersAlo
                , txtNode.tweenLettersOverlap, txtNode.tweenLettersRandomDurations, txtNode.tweenLettersRandomness, txtNode.tweenLettersOffsetRange, txtNode.tweenLettersPos, txtNode.tweenLettersRot, txtNode.tweenLettersScale, txtNode.tweenLettersAlpha);
            richWidget.tweenLetters.delay = txtNode.tweenLettersDelay;
        }

        richWidget.depth = txtNode.depth == -1 ? 2 : txtNode.depth + 2;
        tmpStringBuilder.Length = 0;
        // The absolute depth is the label's depth plus the offset. It is only written when it
        // differs, to avoid needless resorting.
        int d = richWidget.depth + depth;
        if (mLabel.depth != d)
        {
            mLabel.depth = d;
        }

        mLabel.transform.parent = transform;
        mLabel.transform.localScale = Vector3.one;
        mLabel.transform.localRotation = Quaternion.identity; //还是要复位 让文本在widget 内正确排序

        mLabel.MakePixelPerfect(); // input 的的大小会变为0
        if (mLabel.width == 0)
        {
            //很神奇的问题 第一次计算长度为0 第二次计算就正确了

            mLabel.MakePixelPerfect();
        }
        var info = new UIRichNodeInfo();

        info.align = txtNode.align;
        info.eventId = txtNode.eventID;
        info.param = txtNode.param;
        info.scroll = txtNode.canScroll;
        info.canScale = txtNode.scale;
        info.position = txtNode.position;
        info.layoutByUser = txtNode.hasPosition;
        info.depth = txtNode.depth;
        info.bgAtlas = txtNode.bgAtlas;
        info.bgSprite = txtNode.bgSprite;
        info.bgWidth = txtNode.bgWidth;
        info.bgHeight = txtNode.bgHeight;

        UIRichLine curLine = GetLastRichLine();
        if (curLine == null)
        {
            curLine = NewLine();
        }
        curLine.AddNode(richWidget, info);
        return curLine;
    }

    void GenerateLine()
    {
        for (int i = 0; i < mRichNodeList.size; ++i)
        {
            UIRichLine curLine = GetLastRichLine();
            if (curLine == null)
            {
                curLine = NewLine();
            }
            UIRichNode UINode = mRichNodeList[i];
            if (UINode.richType == UIRichNode.UIRichType.RichTypeText)
            {
                UIRichText txtNode = UINode as UIRichText;
                if (curLine.Width + UINode.width > width && !mRelayoutByUser)
                {
                    int leftWidth = 0;
                    int startIndex = 0;
                    int result = 0;
                    while (true)
                    {
                        // Recomputed on each pass because CreateLabelNode and NewLine change the
                        // current row's width.
                        leftWidth = width - curLine.Width;
                        result = GetValidTextCount(txtNode, startIndex, leftWidth);
                        if (result == 0)
                        {
                            curLine = NewLine();
                            // The next character is wider than a whole empty row, so no progress
                            // is possible. Layout stops here, and the remaining nodes are not
                            // placed.
                            if (txtNode.textSizeList[startIndex] > width)
                            {
                                return;   //这里是什么情况?预留个return 目前看来是图文混排，文字很长，而权限面板又很小。。加个return 免得进循环死机
                            }
                            continue;
                        }
                        tmpStringBuilder.Length = 0;
                        // ToString runs before CreateLabelNode is called, so CreateLabelNode's
                        // reuse of the shared builder cannot corrupt this segment.
                        curLine = CreateLabelNode(txtNode, tmpStringBuilder.Append(txtNode.text, startIndex, result).ToString());
                        tmpStringBuilder.Length = 0;
                        startIndex += result;
                        if (startIndex >= txtNode.text.Length) break;
                    }
                }
                else
                {
                    curLine = CreateLabelNode(txtNode, txtNode.text);
                }
            }
            else if (UINode.richType == UIRichNode.UIRichType.RichTypeImage)
            {
                UIRichImage imgRich = UINode as UIRichImage;
                if (curLine.Width + UINode.width > width && !mRelayoutByUser)
                {
                    curLine = NewLine();
                    // An image wider than the whole label is skipped, leaving the newly created
                    // row empty.
                    if (width < imgRich.width) continue;
                }
                curLine = CreateSpriteNode(imgRich);
            }
            else if (UINode.richType == UIRichNode.UIRichType.RichTypeNewLine)
            {
                curLine = NewLine();
            }
        }
    }

    public override int depth
    {
        get { return mDepth; }
        // Child widgets are updated before base.depth is changed, each to the new value plus its
        // own offset. In the editor, the panel is resorted and redrawn because no play-mode update
        // will do it.
        set
        {
            if (mDepth != value)
            {
                for (int i = 0, imax = mWidgetList.Count; i < imax; ++i)
                {
                    RichWidget rw = mWidgetList[i];
                    if (rw.used)
                    {
                        rw.widget.depth = (value + rw.depth);
                    }
                }
                if (!Application.isPlaying)
                {
                    if (panel != null)
                    {
                        panel.SortWidgets();
                        panel.RebuildAllDrawCalls();
                    }
                }
                base.depth = value;
            }
        }
    }

    /// <summary>
    /// Idle widgets are parked far outside the visible area instead of being deactivated.
    /// </summary>
    static Vector3 garbagePosition = new Vector3(-10000, -1000, 0);
    /// <summary>
    /// Returns a widget to the idle state. Its content is emptied, and its listener, collider,
    /// drag-scroll, tween and scale components are disabled. This way, a later reuse through
    /// getEmptyWidget starts with no visible leftovers or stray input.
    /// </summary>
    void ClearRichWidget(RichWidget rw)
    {
        rw.used = false;
        rw.widget.transform.localPosition = garbagePosition;

        if (rw.widgetType == RichWidget.WidgetType.label)
        {
            rw.lb.text = string.Empty;
            rw.lb.applyGradient = false;
        }
        else if (rw.widgetType == RichWidget.WidgetType.frameSprite)
        {
            rw.fsp.Clear();
        }
        else
        {
            rw.sp.AtlasName = string.Empty;
            rw.sp.spriteName = string.Empty;
        }


        if (rw.listener != null)
        {
            rw.listener.Clear();
            rw.listener.enabled = false;
        }

        if (rw.dragScrollView != null)
        {
            rw.dragScrollView.enabled = false;
        }

        if (rw.collider != null)
        {
            rw.collider.enabled = false;
        }

        if (rw.tweenColors != null)
        {
            rw.tweenColors.enabled = false;
        }

        if (rw.tweenLetters != null)
        {
            rw.tweenLetters.enabled = false;
        }

        if (rw.scale != null)
        {
            rw.scale.enabled = false;
        }
    }

    /// <summary>
    /// Releases all rows. In the editor, the child widgets are destroyed and forgotten. In play
    /// mode they are only cleared, so the next layout can reuse them.
    /// </summary>
    void ClearWidget()
    {
        mLineList.Clear();
        if (!Application.isPlaying)
        {
            foreach(RichWidget rw in mWidgetList)
            {
                if (rw != null && rw.widget != null && rw.widget.gameObject != null)
                {
                    GameObject.DestroyImmediate(rw.widget.gameObject);
                }
            }
            mWidgetList.Clear();
        }
        else
        {
            for (int i = 0, imax = mWidgetList.Count; i < imax; ++i)
            {
                RichWidget rw = mWidgetList[i];
                ClearRichWidget(rw);
            }
        }
    }

    /// <summary>
    /// Turns an image element into a node. Elements with no sprite name are dropped. The atlas is
    /// recorded for loading, and a node with an explicit position switches the whole label to user
    /// layout.
    /// </summary>
    void TypeSetImage(MiniHtmlParser.Data d)
    {
        UIRichImage imgNode = new UIRichImage();
        imgNode.InitAttr(d.atom_list);
        if (imgNode.spriteList.Count > 0 )
        {

            mRichNodeList.Add(imgNode);
            if (!mAtlasList.Contains(imgNode.atlasName))
            {
                mAtlasList.Add(imgNode.atlasName);
            }

            if (imgNode.hasPosition)
                mRelayoutByUser = true;
        }
        else
        {
            imgNode = null;
        }
    }


    /// <summary>
    /// A text background is loaded only when both its atlas and sprite name are set.
    /// </summary>
    void CheckTxtNodeAtlas(UIRichText txtNode)
    {
        if (!string.IsNullOrEmpty(txtNode.bgAtlas) && !string.IsNullOrEmpty(txtNode.bgSprite) && !mAtlasList.Contains(txtNode.bgAtlas))
        {
            mAtlasList.Add(txtNode.bgAtlas);
        }
    }

    [DoNotToLua]
    public void AddNewTextNode(UIRichText textNode)
    {
        mRichNodeList.Add(textNode);
    }

    /// <summary>
    /// Both the escaped two-character sequence backslash-n and real newlines are treated as line
    /// breaks. A newline node is added between segments, and empty segments create no text node.
    /// For example, "a\n\nb" splits into "a", "", "b", which yields text a, newline, newline, text
    /// b.
    /// </summary>
    void TypeSetText(string text, MiniHtmlParser.Data d)
    {
        //文本需要替换富文本字符
        if (text.Contains("\\n") || text.Contains("\n"))
        {
            string replaced = text.Replace("\\n", "\n");
            string[] newlines = replaced.Split(new char[] { '\n' });
            for (int j = 0; j < newlines.Length; ++j)
            {
                if (!string.IsNullOrEmpty(newlines[j]))
                {
                    UIRichText newLineNode = new UIRichText();
                    newLineNode.text = newlines[j];
                    newLineNode.richLabel = this;
                    newLineNode.InitAttr(d.atom_list);
                    CheckTxtNodeAtlas(newLineNode);
                    if (newLineNode.hasPosition)
                        mRelayoutByUser = true;
                }
                if (j < newlines.Length - 1)
                {
                    UIRichNewLine newLineEnd = new UIRichNewLine();
                    newLineEnd.InitAttr(d.atom_list);
                    mRichNodeList.Add(newLineEnd);
                }
            }
        }
        else
        {
            UIRichText txtNode = new UIRichText();
            txtNode.text = text;
            txtNode.richLabel = this;
            txtNode.InitAttr(d.atom_list);
            CheckTxtNodeAtlas(txtNode);
            if (txtNode.hasPosition)
                mRelayoutByUser = true;
        }
    }

    [DoNotToLua]
    public static UIRichlabel currentRichLabel = null;

    Dictionary<int, LuaFunction> mCallbackList = null;
    /// <summary>
    /// Disposes the Lua function before forgetting the id.
    /// </summary>
    public void RemoveCallback(int id)
    {
        if (mCallbackList != null && mCallbackList.ContainsKey(id))
        {
            mCallbackList[id].Dispose();
            mCallbackList.Remove(id);
        }
    }

    /// <summary>
    /// Registering an existing id replaces the stored function.
    /// </summary>
    public void AddCallback(int id, LuaFunction func)
    {
        if(mCallbackList == null)
        {
            mCallbackList = new Dictionary<int, LuaFunction>();
        }
        if(!mCallbackList.ContainsKey(id))
        {
            mCallbackList.Add(id, func);
        }
        else
        {
            mCallbackList[id] = func;
        }
    }


    bool mRelayoutByUser = false;

    [DoNotToLua]
    public void NodeClickCallback(int id, GameObject o, string param)
    {
        if (mCallbackList != null && mCallbackList.ContainsKey(id) && mCallbackList[id] != null)
        {
            mCallbackList[id].Call<GameObject, string>(o, param);
        }
    }

    public LuaFunction layoutCallback = null;

    /// <summary>
    /// Creates a GameObject named "Richlabel" under parent, copying its layer and resetting its
    /// local transform. The label is given the next free depth, the size, and the text. Text is set
    /// last, and parsing and layout wait for OnUpdate.
    /// </summary>
    static public UIRichlabel Create(GameObject parent, string text, int width, int height)
    {
        GameObject go = new GameObject();
        go.name = "Richlabel";

        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }

        UIRichlabel richLabel = go.AddComponent<UIRichlabel>();
        richLabel.depth = NGUITools.CalculateNextDepth(parent);
        richLabel.width = width;
        richLabel.height = height;
        richLabel.text = text;

        return richLabel;
    }

    /// <summary>
    /// Runs only while mDirty is set. It rebuilds mRichNodeList from mText: parser entries without
    /// text data become images, the rest become text. It then requests the needed atlases. An empty
    /// text instead clears the existing widgets and skips loading.
    /// </summary>
    void Init()
    {
        if (!mDirty) return;
        // Static reference set before parsing and again in the atlas callback, so code run during
        // node setup can reach the label being built.
        currentRichLabel = this;
        mRichNodeList.Clear();
        mRelayoutByUser = false;
        mDirty = false;
        if (!string.IsNullOrEmpty(mText))
        {
            BetterList<MiniHtmlParser.Data> dataList = mRichParser.Parse(text);
            for(int i = 0, imax = dataList.size; i < imax; ++i)
            {
                MiniHtmlParser.Data d = dataList[i];
                if (string.IsNullOrEmpty(d.data))
                {
                    TypeSetImage(d); 
                }
                else
                {
                    TypeSetText(d.data, d);
                }
            }
            mRichParser.Clear();
        }
        else
        {
            ClearWidget();
            return;
        }

		ResCommon.instance.getAtlases (mAtlasList, delegate(){
            currentRichLabel = this;
            for (int i = 0, imax = mRichNodeList.size; i < imax; ++i)
            {
                if (mRichNodeList[i].richType == UIRichNode.UIRichType.RichTypeImage)
                {
                    UIRichImage imgNode = mRichNodeList[i] as UIRichImage;
                    // Images without an explicit size take the sprite's padded size, scaled by the
                    // atlas pixel size. An odd result is rounded up to even; for example, a
                    // 23-pixel sprite at pixelSize 1 becomes 24.
                    if (imgNode.width == 0 || imgNode.height == 0)
                    {
		                UIAtlas atlas = ResCommon.instance.getAtlas (null, imgNode.atlasName, null, false);
                        if (atlas != null)
                        {
                            UISpriteData sprite = atlas.GetSprite(imgNode.spriteList[0]);
                            if (sprite != null)
                            {
                                int width = Mathf.RoundToInt(atlas.pixelSize * (sprite.width + sprite.paddingLeft + sprite.paddingRight));
                                int height = Mathf.RoundToInt(atlas.pixelSize * (sprite.height + sprite.paddingTop + sprite.paddingBottom));
                                if ((width & 1) == 1) ++width;
                                if ((height & 1) == 1) ++height;
                                imgNode.width = width;
                                imgNode.height = height;
                            }
                        }
                    }
                }
            }
            // Layout is requested only once the atlases are available, so image sizes are known
            // before GenerateLine measures rows.
            mNeedReLayout = true;
		});
    }


    public string text
    {
        get
        {
            return mText;
        }
        set
        {
            // Null or identical text is ignored and does not trigger a reparse.
            if (value == null || mText == value) return;
            // The HTML line break is turned into a newline here, so TypeSetText handles both forms
            // in the same way.
            if (value.Contains("<br>"))
            {
                tmpStringBuilder.Length = 0;
                tmpStringBuilder.Append(value);
                mText = tmpStringBuilder.Replace("<br>", "\n").ToString();
                tmpStringBuilder.Length = 0;
            }
            else
            {
                mText = value;
            }
            mDirty = true;
            forceRefresh();
        }
    }
    /// <summary>
    /// Parsing runs before layout in the same update, so a relayout flagged inside Init's atlas
    /// callback is applied as soon as that flag is set.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (mDirty) Init();
        if (mNeedReLayout) ReLayout();
    }
}
