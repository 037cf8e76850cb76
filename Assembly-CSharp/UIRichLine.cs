/*
 * Lays out one row of rich-text widgets and wires their input. AddNode appends a widget and its
 * layout info to two parallel lists, growing the row's total width and tallest height.
 * CreateNodeWidget must run after all nodes are added, since it uses those totals to place each
 * widget left to right. It then attaches optional text backgrounds, colliders, drag-scroll and
 * press-scale behaviour, and routes clicks to the owning label's NodeClickCallback. The static
 * curve, scale endpoints and offset vector are shared by every row.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRichLine
{
    /// <summary>
    /// Easing curve used for the release tween when a pressed node springs back.
    /// </summary>
    static AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0,0, -1.606284f, -1.606284f), new Keyframe(0.4998975f, -0.9955795f, -1.960803f, -1.960803f), new Keyframe(0.5030023f, -0.9954962f, 3.801933f, 3.801933f), new Keyframe(1,1,4.453877f, 4.453877f));
    /// <summary>
    /// Press tween endpoints: a touched node shrinks from full size to 90% in x and y.
    /// </summary>
    static Vector3 from = Vector3.one, to = new Vector3(0.9f, 0.9f, 1f);
    /// <summary>
    /// Scratch vector shared by all rows, rewritten for each widget just before it is assigned to
    /// that widget's localPosition.
    /// </summary>
    static Vector3 offset = Vector3.zero;

    public int LineIndex;
    public int Width;               //当前行的宽度总和
    public int Height;              //当前行的最大高度
    public UIHAlign algin = UIHAlign.UIAlign_AtLeft;        //行的横向排列方式

    public UIRichlabel richLabel;                           //所属label
    /// <summary>
    /// Kept index-aligned with mNodeInfo; AddNode is the only shown code that adds to either list,
    /// and it adds to both.
    /// </summary>
    protected List<UIRichlabel.RichWidget> mLindeNode = new List<UIRichlabel.RichWidget>();     //行的节点列表
    protected List<UIRichNodeInfo> mNodeInfo = new List<UIRichNodeInfo>();                       //所有节点的信息

    //添加节点
    public void AddNode(UIRichlabel.RichWidget node, UIRichNodeInfo nodeInfo)
    {
        mLindeNode.Add(node);
        mNodeInfo.Add(nodeInfo);

        UIWidget widget = node.widget;
        // Width sums every widget and Height keeps the tallest; e.g. widgets 40x20 and 60x32 give
        // Width 100 and Height 32. GetOffsetX and the vertical alignment below depend on these
        // totals.
        Width += widget.width;
        if (widget.height > Height)
            Height = widget.height;
    }

    //创建节点控件
    public void CreateNodeWidget(float offset_x, float offset_y)
    {
        // x starts at the row's horizontal alignment offset plus the caller's offset and advances
        // by each widget's width, so widgets sit edge to edge in the order they were added.
        float x = GetOffsetX() + offset_x;
        float y = 0f;
        for (int i = 0, imax = mLindeNode.Count; i < imax; i++)
        {
            UIRichlabel.RichWidget node = mLindeNode[i];
            UIWidget widget = node.widget;
            UIRichNodeInfo info = mNodeInfo[i];

            if (!info.layoutByUser)
            {
                // y is the drop from the row top: top gives 0, bottom gives -(Height - h), center
                // half of that; e.g. Height 30 and widget height 20 centred give y = -5.
                switch (info.align)
                {
                    case UIVAlign.UIAlign_AtCenter:
                        y = (Height - widget.height) * -0.5f;
                        break;
                    case UIVAlign.UIAlign_AtBottom:
                        y = (Height - widget.height) * -1;
                        break;
                    default:
                        y = 0;
                        break;
                }

                // Widgets are placed by their centre, hence the half width and half height;
                // continuing the example, the centre lands at offset_y - 5 - 10 = offset_y - 15,
                // the middle of a 30-high row.
                offset.Set(x + widget.width * 0.5f, offset_y + y - widget.height * 0.5f, 0f);
            }
            else
            {
                // A user-placed node takes its stored position as is, but x below still advances
                // past its width, so it keeps its slot in the row flow.
                offset = info.position;
            }
            widget.transform.localPosition = offset;

            //如果nodeInfo中定义了背景图，则设置背景图,背景图规则暂定为sliced
            if (!string.IsNullOrEmpty(info.bgAtlas) && !string.IsNullOrEmpty(info.bgSprite))
            {
                // Only label widgets get a background; for other widget types the bg fields are
                // not used.
                UILabel l = widget as UILabel;
                if (l != null)
                {
                    UIRichlabel.RichWidget sp = richLabel.getEmptyWidget(UIRichlabel.RichWidget.WidgetType.bgSprite);
                    UISprite sp_bg = sp.sp;
                    sp_bg.AtlasName = info.bgAtlas;
                    sp_bg.spriteName = info.bgSprite;
                    sp_bg.name = "bg";
                    sp_bg.type = UIBasicSprite.Type.Sliced;
                    // A bg size of 0 or less falls back to the label's own width or height.
                    sp_bg.width = info.bgWidth > 0 ? info.bgWidth : l.width;
                    sp_bg.height = info.bgHeight > 0 ? info.bgHeight : l.height;

                    // Two below the label's depth so the background draws behind the text.
                    int offset_g = l.depth - 2;
                    if (sp_bg.depth != offset_g)
                        sp_bg.depth = offset_g;

                    Transform t = sp_bg.transform;
                    // Parented to the label with zero local position and unit scale so it stays
                    // centred on the text and moves with it.
                    t.parent = widget.transform;
                    t.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    t.localPosition = Vector3.zero; //localpos设为（0,0,0）,在任何字号下都是完美匹配
                    t.localScale = Vector3.one;

                    sp.depth = node.depth - 2;
                    sp_bg.PerfectAfterLoad = false;     // 这里是为了修复在主城对话框中线背景图发现相差0.5像素的问题，这个问题是由于decthUpdate中的perfectsprite造成的
                }
            }

            x += widget.width;

            //如果有事件绑定，则设置碰撞区域和滚动事件的支持
            if (info.eventId >= 0)
            {
                // A node reused from an earlier layout keeps its collider; it is re-enabled and
                // resized to the widget's current bounds, with zero depth.
                if (node.collider != null)
                {
                    node.collider.enabled = true;
                    Bounds b = NGUIMath.CalculateRelativeWidgetBounds(node.widget.transform);
                    node.collider.center = b.center;
                    node.collider.size = new Vector3(b.size.x, b.size.y, 0f);
                }
                else
                {
                    NGUITools.AddWidgetCollider(widget.gameObject);
                    node.collider = widget.gameObject.GetComponent<BoxCollider>();
                }

                //事件的拖拽滚动支持
                if (info.scroll)
                {
                    // The drag-scroll component is created once per node and only re-enabled on
                    // later layouts.
                    UIDragScrollView sc = null;
                    if (node.dragScrollView == null)
                    {
                        sc = widget.gameObject.AddComponent<UIDragScrollView>();
                        node.dragScrollView = sc;
                    }
                    else
                    {
                        sc = node.dragScrollView;
                        sc.enabled = true;
                    }
                }

                //事件的手指接触形态缩放支持
                if (info.canScale)
                {
                    // Captured by the handlers below, so each layout pass gives the node fresh
                    // press state: Pressed is cleared when a drag starts, and Excuted lets the
                    // click fire at most once per release.
                    bool Pressed = false;
                    bool Excuted = false;

                    TweenScale scale = null;
                    if (node.scale == null)
                    {
                        scale = widget.gameObject.AddComponent<TweenScale>();
                        node.scale = scale;
                    }
                    else
                    {
                        scale = node.scale;
                        scale.enabled = true;
                    }

                    // The tween stays disabled until a press plays it; the from, to and duration
                    // set next are replaced on every press and release.
                    scale.enabled = false;      //默认是关闭缩放动画的

                    scale.from = new Vector3(1f, 1f, 1f);
                    scale.to = new Vector3(1.2f, 1.2f, 1f);
                    scale.duration = 0.08f;

                    UIEventListener listener = null;
                    if (node.listener == null)
                    {
                        listener = UIEventListener.Get(widget.gameObject);
                        node.listener = listener;
                    }
                    else
                    {
                        listener = node.listener;
                        listener.enabled = true;
                    }

                    // Assigning onPress replaces any handler from an earlier pass instead of
                    // adding a second one.
                    listener.onPress = delegate (GameObject o, bool b)
                    {
                        if (b == true)
                        {
                            Excuted = false;
                            Pressed = true;

                            scale.from = from;
                            scale.to = to;
                            scale.duration = 0.1f;

                            scale.method = TweenType.Linear;
                            // Press: shrink linearly from full size to 90% over 0.1 seconds.
                            scale.PlayForward();
                        }
                        else
                        {
                            scale.onfinishedCallBack = null;
                            if (Pressed)
                            {
                                // Release after a real press: the click is raised only when the
                                // reverse tween finishes, so the node visibly springs back first;
                                // a release after a drag just springs back with no click.
                                scale.onfinishedCallBack = delegate (bool forward)
                                {
                                    if (forward == false && Excuted == false)
                                    {
                                        Excuted = true;
                                        richLabel.NodeClickCallback(info.eventId, widget.gameObject, info.param);
                                    }
                                };
                            }

                            Pressed = false;

                            scale.duration = 0.2f;
                            scale.method = TweenType.None;
                            scale.animationCurve = animationCurve;
                            // Springs back over 0.2 seconds along the shared curve instead of a
                            // linear ease.
                            scale.PlayReverse();
                        }
                    };

                    listener.onDragStart = delegate (GameObject o)
                    {
                        Pressed = false;
                    };
                }
                else
                {
                    UIEventListener listener = null;
                    if (node.listener == null)
                    {
                        listener = UIEventListener.Get(widget.gameObject);
                        node.listener = listener;
                    }
                    else
                    {
                        listener = node.listener;
                        listener.enabled = true;
                    }

                    // Without press scaling the click is raised straight from onClick; this
                    // assignment also replaces any earlier handler.
                    listener.onClick = delegate (GameObject o)
                    {
                        richLabel.NodeClickCallback(info.eventId, widget.gameObject, info.param);
                    };
                }
            }
        }
    }

    float GetOffsetX()
    {
        switch (algin)
        {
            case UIHAlign.UIAlign_AtCenter:
                // E.g. label width 300 and row Width 200: center gives 50, right gives 100, left
                // 0; a row wider than the label gets a negative offset.
                return (richLabel.width - Width) * 0.5f;
            case UIHAlign.UIAlign_AtRight:
                return richLabel.width - Width;
            case UIHAlign.UIAlign_AtLeft:
            default:
                return 0f;
        }
    }

}
