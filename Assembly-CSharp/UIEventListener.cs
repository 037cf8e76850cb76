/*
 * Receives NGUI event messages sent to its game object and forwards each one first to a C#
 * delegate and then to a Lua function, with most events passed on only while the object's 3D or 2D
 * collider is enabled. Get attaches a listener to an object, or reuses the one already there, and
 * callers then assign handlers to its public fields. OnPress and OnDrag share posArray and preDis
 * to turn a two-finger drag into scroll deltas; OnPress resets that state once a release leaves
 * fewer than two touches. Clear disposes the Lua functions and nulls the delegates, and OnDestroy
 * calls it so these references go when the object does.
 */
using UnityEngine;
using LuaInterface;

[AddComponentMenu("NGUI/Internal/Event Listener")]
public class UIEventListener : MonoBehaviour {
	[DoNotToLua]
    public delegate void VoidDelegate (GameObject go);
	[DoNotToLua]
    public delegate void BoolDelegate (GameObject go, bool state);
	[DoNotToLua]
    public delegate void FloatDelegate (GameObject go, float delta);
	[DoNotToLua]
    public delegate void VectorDelegate (GameObject go, Vector2 delta);
	[DoNotToLua]
    public delegate void ObjectDelegate (GameObject go, GameObject obj);
	[DoNotToLua]
    public delegate void KeyCodeDelegate (GameObject go, KeyCode key);

	/// <summary>
	/// A 3D collider is checked first and, when present, decides alone, even if a 2D collider also
	/// exists. With no collider of either kind the result is false, so every gated handler does
	/// nothing.
	/// </summary>
	bool isColliderEnabled
	{
		get {
			var col = GetComponent<Collider>();
			if (col != null) return col.enabled;
			var col2d = GetComponent<Collider2D>();
			return (col2d != null && col2d.enabled);
		}
	}

    void OnSubmit() { if (isColliderEnabled) { if (onSubmit != null) onSubmit(gameObject); if (on_submit != null) on_submit.Call(gameObject); } }
    void OnDoubleClick() { if (isColliderEnabled) { if (onDoubleClick != null) onDoubleClick(gameObject); if (on_doubleClick != null) on_doubleClick.Call(gameObject); } }
    void OnHover(bool isOver) { if (isColliderEnabled) { if (onHover != null) onHover(gameObject, isOver); if (on_hover != null) on_hover.Call(gameObject, isOver); } }
    void OnPress(bool isPressed) {
        if (UICamera.activeTouches.Count == 1 && isPressed)
        {
            hideDebugCall = 0;
        }
        if (isColliderEnabled) { if (onPress != null) onPress(gameObject, isPressed); if (on_press != null) on_press.Call(gameObject, isPressed); }

        // This reset runs whether or not the collider is enabled. Clearing both positions and
        // setting preDis back to -1 makes the next pinch measure a fresh starting distance instead
        // of comparing against one left over from an earlier gesture.
        int _touchCount = UICamera.activeTouches.Count;
        if (!isPressed && _touchCount < 2)
        {
            posArray[0] = Vector2.zero;
            posArray[1] = Vector2.zero;
            preDis = -1.0f;
        }
    }
    void OnSelect(bool selected) { if (isColliderEnabled) { if (onSelect != null) onSelect(gameObject, selected); if (on_select != null) on_select.Call(gameObject, selected); } }

    void OnClick()
    {
        if (isColliderEnabled)
        {
            if (onClick != null) onClick(gameObject);
            if (on_click != null)
            {
                on_click.Call(gameObject);

                // The hook call sits inside the Lua branch, so a click handled only by the C#
                // delegate never reaches HookOnClickHelp.
                if (UIHelper.is_open_hook)
                    LuaScriptMgr.Instance.CallLuaFunction("HookOnClickHelp", gameObject);
            }
        }
    }
    void OnScroll(float delta) { if (isColliderEnabled) { if (onScroll != null) onScroll(gameObject, delta); if (on_scroll != null) on_scroll.Call(gameObject, delta); } }
    /// <summary>
    /// OnDragStart, OnDrag and OnDragEnd are not gated by isColliderEnabled, so they still fire
    /// after the collider has been disabled.
    /// </summary>
    void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); if (on_dragStart != null) on_dragStart.Call(gameObject); }

    void OnDrag(Vector2 delta)
    {
        // Touch IDs double as indexes into posArray, so only IDs 0 and 1 can take part in a pinch.
        // Any other ID, including negative ones, fails _valiIndex and is handled as an ordinary
        // drag.
        int _touchID = UICamera.currentTouchID;
        bool _valiIndex = (_touchID < posArray.Length && _touchID >= 0);
        if (_valiIndex && UICamera.activeTouches.Count == 2
                 && UICamera.activeTouches[0].current == UICamera.activeTouches[1].current
                 && UICamera.activeTouches[0].dragged == UICamera.activeTouches[1].dragged)
        {
            // The event position is scaled into UI window units, so the measured distance, and
            // with it the scroll amount, does not depend on the device's pixel resolution.
            Vector2 _pos = UICamera.lastEventPosition;
            Vector2 _cPos = ConvertPosition(_pos);
            posArray[_touchID] = _cPos;

            // A zero vector means a finger has no recorded position since the last reset, so a
            // distance is measured only after both fingers have reported once.
            if (posArray[0].sqrMagnitude > 0 && posArray[1].sqrMagnitude > 0)
            {
                float dis = Vector2.Distance(posArray[0], posArray[1]);
                // A preDis of -1 marks the first measurement, which is only stored. For example,
                // distances of 200 and then 250 give a change of 50 and OnScroll(0.5), so
                // spreading the fingers scrolls by a positive amount. OnScroll applies the
                // collider check, and onDrag is not called while pinching.
                if (preDis > 0)
                {
                    float change = dis - preDis;
                    OnScroll(change * 0.01f);
                }
                preDis = dis;
            }
        }
        else
        {
            // This branch handles every drag that is not a matching two-touch pinch, passing on
            // the raw delta unchanged.
            if (onDrag != null) onDrag(gameObject, delta);
            if (on_drag != null) on_drag.Call(gameObject, delta);
        }
    }
    void OnDragOver() { if (isColliderEnabled) { if (onDragOver != null) onDragOver(gameObject); if (on_dragOver != null) on_dragOver.Call(gameObject); } }
    void OnDragOut() { if (isColliderEnabled) { if (onDragOut != null) onDragOut(gameObject); if (on_dragOut != null) on_dragOut.Call(gameObject); } }
    void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); if (on_dragEnd != null) on_dragEnd.Call(gameObject); }
    void OnDrop(GameObject go) { if (isColliderEnabled) { if (onDrop != null) onDrop(gameObject, go); if (on_drop != null) on_drop.Call(gameObject, go); } }
    void OnKey(KeyCode key) { if (isColliderEnabled) { if (onKey != null) onKey(gameObject, key); if (on_key != null) on_key.Call(gameObject, key); } }
    void OnTooltip(bool show) { if (isColliderEnabled) { if (onTooltip != null) onTooltip(gameObject, show); if (on_tooltip != null) on_tooltip.Call(gameObject, show); } }

    /// <summary>
    /// Long press and pressure have no C# delegate. The long-press callback receives no arguments,
    /// and the pressure callback receives only the value, not the game object.
    /// </summary>
    void OnLongPress()
    {
        if (isColliderEnabled)
        {
            if (on_longPress != null)
            {
                on_longPress.Call();
            }
        }
    }

    void OnPressure(float value)
    {
        if (isColliderEnabled)
        {
            if (on_pressure != null)
            {
                on_pressure.Call(value);
            }
        }
    }

	/// <summary>
	/// Because an existing listener is reused, repeated calls on the same object return the same
	/// component, and handlers assigned earlier stay in place.
	/// </summary>
	public static UIEventListener Get (GameObject go)
	{
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
	}

    public LuaFunction on_submit;
    public LuaFunction on_click;
    public LuaFunction on_doubleClick;
    public LuaFunction on_hover;
    public LuaFunction on_press;
    public LuaFunction on_select;
    public LuaFunction on_scroll;
    public LuaFunction on_dragStart;
    public LuaFunction on_drag;
    public LuaFunction on_dragOver;
    public LuaFunction on_dragOut;
    public LuaFunction on_dragEnd;
    public LuaFunction on_drop;
    public LuaFunction on_key;
    public LuaFunction on_tooltip;
    public LuaFunction on_hideDebug;
    public LuaFunction on_longPress;
    public LuaFunction on_pressure;

	[DoNotToLua()]
    public object parameter;
    [DoNotToLua()]
    public VoidDelegate onSubmit;
    [DoNotToLua()]
    public VoidDelegate onClick;
    [DoNotToLua()]
    public VoidDelegate onDoubleClick;
    [DoNotToLua()]
    public BoolDelegate onHover;
    [DoNotToLua()]
    public BoolDelegate onPress;
    [DoNotToLua()]
    public BoolDelegate onSelect;
    [DoNotToLua()]
    public FloatDelegate onScroll;
    [DoNotToLua()]
    public VoidDelegate onDragStart;
    [DoNotToLua()]
    public VectorDelegate onDrag;
    [DoNotToLua()]
    public VoidDelegate onDragOver;
    [DoNotToLua()]
    public VoidDelegate onDragOut;
    [DoNotToLua()]
    public VoidDelegate onDragEnd;
    [DoNotToLua()]
    public ObjectDelegate onDrop;
    [DoNotToLua()]
    public KeyCodeDelegate onKey;
    [DoNotToLua()]
    public BoolDelegate onTooltip;

    /// <summary>
    /// Lua functions are disposed before their fields are nulled, which releases their references
    /// on the Lua side. C# delegates are only set to null. Calling Clear twice is harmless because
    /// every field is checked for null first.
    /// </summary>
    public void Clear()
    {
        if (on_submit != null) { on_submit.Dispose(); on_submit = null; }
        if (on_click != null) { on_click.Dispose(); on_click = null; }
        if (on_doubleClick != null) { on_doubleClick.Dispose(); on_doubleClick = null; }
        if (on_hover != null) { on_hover.Dispose(); on_hover = null; }
        if (on_press != null) { on_press.Dispose(); on_press = null; }
        if (on_select != null) { on_select.Dispose(); on_select = null; }
        if (on_scroll != null) { on_scroll.Dispose(); on_scroll = null; }
        if (on_dragStart != null) { on_dragStart.Dispose(); on_dragStart = null; }
        if (on_drag != null) { on_drag.Dispose(); on_drag = null; }
        if (on_dragOver != null) { on_dragOver.Dispose(); on_dragOver = null; }
        if (on_dragOut != null) { on_dragOut.Dispose(); on_dragOut = null; }
        if (on_dragEnd != null) { on_dragEnd.Dispose(); on_dragEnd = null; }
        if (on_drop != null) { on_drop.Dispose(); on_drop = null; }
        if (on_key != null) { on_key.Dispose(); on_key = null; }
        if (on_tooltip != null) { on_tooltip.Dispose(); on_tooltip = null; }
        if (on_longPress != null) { on_longPress.Dispose(); on_longPress = null; }
        if (on_pressure != null) { on_pressure.Dispose(); on_pressure = null; }
        if (on_hideDebug != null) { on_hideDebug.Dispose(); on_hideDebug = null; }

        if (onSubmit != null) onSubmit = null;
        if (onClick != null) onClick = null;
        if (onDoubleClick != null) onDoubleClick = null;
        if (onHover != null) onHover = null;
        if (onPress != null) onPress = null;
        if (onSelect != null) onSelect = null;
        if (onScroll != null) onScroll = null;
        if (onDragStart != null) onDragStart = null;
        if (onDrag != null) onDrag = null;
        if (onDragOver != null) onDragOver = null;
        if (onDragOut != null) onDragOut = null;
        if (onDragEnd != null) onDragEnd = null;
        if (onDrop != null) onDrop = null;
        if (onKey != null) onKey = null;
        if (onTooltip != null) onTooltip = null;
    }

    /// <summary>
    /// This runs when Unity destroys the component or its game object, so handlers do not have to
    /// be removed by hand.
    /// </summary>
    void OnDestroy()
    {
        Clear();
    }

    private int hideDebugCall = 0;

    /// <summary>
    /// Slot N holds the last converted position of touch ID N, and Vector2.zero means none has been
    /// recorded. preDis holds the previous finger distance, with -1 meaning there is none yet.
    /// </summary>
    private Vector2[] posArray = new Vector2[2];
    private float preDis = -1.0f;

    public static Vector2 RealSize
    {
        get
        {
            Vector2 _rs = new Vector2(Screen.width, Screen.height);
            return _rs;
        }
    }

    /// <summary>
    /// This reads the first entry of UIRoot.list and the UIPanel on it. If no UIRoot exists, or
    /// that object has no panel, reading the property throws.
    /// </summary>
    public static Vector2 WindowSize
    {
        get
        {
            var _uiRoot = UIRoot.list[0];
            var _panel = _uiRoot.GetComponent<UIPanel>();
            return _panel.GetWindowSize();
        }
    }

    /// <summary>
    /// Each axis is scaled by the ratio of UI window size to screen pixels. For example, a 1280x720
    /// window on a 2560x1440 screen gives a ratio of 0.5, so the screen point (1000, 400) becomes
    /// (500, 200).
    /// </summary>
    public static Vector2 ConvertPosition(Vector2 screenPos)
    {
        Vector2 _wo = WindowSize;
        Vector2 _ro = RealSize;

        Vector2 scaleRatio = new Vector2();
        scaleRatio.x = _wo.x / _ro.x;
        scaleRatio.y = _wo.y / _ro.y;

        return new Vector2(screenPos.x * scaleRatio.x, screenPos.y * scaleRatio.y);
    }
}
