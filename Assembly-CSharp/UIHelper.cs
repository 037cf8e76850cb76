/*
 * Holds static settings and hooks shared across the UI code: profiler and feature flags, the UI
 * camera, and delegates assigned from outside for Lua execution, shader lookup and remote logging.
 * GetStackTraceModelName turns the current call stack into a readable chain of method names.
 * ShowLuaTestWindow toggles an in-game panel where Lua code can be typed and run through
 * LuaScriptMgr.
 */
using UnityEngine;
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using LuaInterface;

/// <summary>
/// 用于简化UI接口的调用以及通用函数
/// </summary>
public class UIHelper
{
    #region remote log
    public static int isOpenRecord = 0;

    public delegate void BeginRecord(string name, int type);
    public delegate void EndRecord(string tips = null);

    /// <summary>
    /// Null until assigned elsewhere, so callers must check before invoking.
    /// </summary>
    public static BeginRecord beginRecord;
    public static EndRecord endRecord;
    #endregion

    [DoNotToLua()]
    public static bool createContent = false;
    [DoNotToLua()]
    public static bool betterListTrimNeverDown = false;

    public static bool openInterceptChar = false;

    // UI深度探测
    public static bool openUIProfiler = false;
    public static bool openDetailProfiler = false;
    public static bool openPanelProfiler = false;
    public static bool openUIRectProfiler = false;
    public static bool openUIRichLabelProfiler = false;
    public static bool openReportStatics = false;
    public static bool UIUseAsynDecode = true;
    public static bool openWindowSyn = true;
    public static int ForceOpenFrameCount = 25;

    // 游戏正在启动的过程，而不是loading的过程
    public static bool GameRunning = false;
    // 横竖屏
    public static bool IsHorizontal = false;
    // 是否判定为上机
    public static bool IsCheckServer = false;

    /// <summary>
    /// One builder shared through this static field, created with room for 400 characters; its
    /// contents persist between uses.
    /// </summary>
    [DoNotToLua()]
    public static StringBuilder StringBuffer = new StringBuilder(400);

    private static GameObject uiRoot = null;

    //////////////////////////////////////////////////////////////////////
    // UI相关的helper函数
    //////////////////////////////////////////////////////////////////////
    public delegate object[] DoLuaString(string str);
    public delegate object[] CallLuaFunction(object lf, params object[] args);

    /// <summary>
    /// These delegates, like findShader and getTransparentVersion below, stay null until code
    /// outside this class assigns them.
    /// </summary>
    [DoNotToLua()]
    public static DoLuaString doLuaString;
    [DoNotToLua()]
    public static CallLuaFunction callLuaFunction;
    [DoNotToLua()]
    public static Camera uiCamera;

    public delegate Shader GetTransparentVersion(Shader shader);
    public delegate Shader FindShader(string name);
    [DoNotToLua()]
    public static GetTransparentVersion getTransparentVersion;
    [DoNotToLua()]
    public static FindShader findShader;

    // camera debug
    public static bool debugCamera
    {
        get 
        {
            // Both accessors go through the UICamera component on uiCamera; without either, the
            // getter reports false and the setter does nothing.
            if(uiCamera != null && uiCamera.GetComponent<UICamera>() != null)
            {
                return uiCamera.GetComponent<UICamera>().debug;
            }
            return false;
        }
        set
        {
            if(uiCamera != null && uiCamera.GetComponent<UICamera>() != null)
            {
                uiCamera.GetComponent<UICamera>().debug = value;
            }
        }
    }

    // hook ui event sense
    [DoNotToLua()]
    public static bool is_open_hook = false;

    public static Vector2 GetLastTouchPosition()
    {
        return UICamera.lastEventPosition;
    }

    #region 逻辑相关的helper函数

    public static string GetStackTraceModelName()
    {
        StackTrace ss = new StackTrace();  
        StackFrame[] sfs = ss.GetFrames();  
        string ignoreMethodName = "ResponseWrite,ResponseWriteError,";  
        string methodNames = string.Empty;  
        string tempName = string.Empty;

        // Starting at 1 leaves out this method's own frame.
        for (int i = 1; i < sfs.Length; i++)
        {
            // A frame whose IL offset is unknown (-1) ends the walk, so no later frames are
            // reported.
            if(sfs[i].GetILOffset() == -1)
            {
                break;  
            }
            tempName = sfs[i].GetMethod().Name;  
            // Contains matches substrings of the comma-separated list, so any method name
            // appearing inside it is left out.
            if (ignoreMethodName.Contains(tempName))
            {
                continue;  
            }
            // Each name is prepended, so callers come first. If this method was called by A and A
            // by B, the string builds as "A()->" and then "B()->A()->".
            methodNames = tempName + "()->" + methodNames;
        }
        ss = null;
        sfs = null;
        tempName = null;
        ignoreMethodName = null;      
        // TrimEnd strips the trailing "->", giving "B()->A()"; with no frames collected the result
        // is empty.
        return methodNames.TrimEnd('-', '>');      
    } 

    public static void PrintLuaStack()
    {
        // Passes Lua's debug.traceback() output to loginfo.
        LuaScriptMgr.Instance.DoString("loginfo(debug.traceback())");
    }
    #endregion

    public static void BeginSample(string content, string name = "")
    {
        if (openUIProfiler)
        {
        }
    }

    public static void EndSample()
    {
        if (openUIProfiler)
        {
        }
    }

    /// <summary>
    /// lua test ui
    /// </summary>
    static bool showLuaWindow = false;
    public static void ShowLuaTestWindow()
    {
        // Calls alternate: the first builds the panel, the next destroys it by looking it up by
        // name.
        showLuaWindow = !showLuaWindow;
        
        if(!showLuaWindow)
        {
            UnityEngine.Object.DestroyImmediate(GameObject.Find("LuaTestPanel"));
            return;
        }
        GameObject go = new GameObject("LuaTestPanel");
        // Hidden only from the hierarchy view; GameObject.Find on the closing call still finds it.
        go.hideFlags = HideFlags.HideInHierarchy;

        go.layer = LayerMask.NameToLayer("UI");
        UIPanel panel1 = go.AddComponent<UIPanel>();
        panel1.depth = 90003;
        
        // Requires at least one UIRoot in UIRoot.list.
        go.transform.parent = UIRoot.list[0].transform;   
        go.transform.localScale = new Vector3(1, 1, 1);
        go.transform.localPosition = new Vector3(0, 0, 0);

        //背景
        UITexture backsprite = UITexture.Create(go);
        backsprite.transform.localPosition = new Vector3(0, 0, 0);
        backsprite.SetTexture(NGUITools.SpriteTexture);

        backsprite.type = UIBasicSprite.Type.Sliced;
        backsprite.border = new Vector4(10, 10, 10, 10);
        backsprite.width = 900; backsprite.height = 500;
        backsprite.color = new Color(0.7f, 0.7f, 0.7f);
        backsprite.depth = 1;
        backsprite.alpha = 0.1f;

        NGUITools.AddWidgetCollider(backsprite.gameObject);
        // The background's collider lets a click anywhere on the panel focus this input, whose
        // label is set further down.
        var input = backsprite.gameObject.AddComponent<UIInput>();

        UITexture backsprite2 = UITexture.Create(go);
        backsprite2.transform.localPosition = new Vector3(-1, -1, 0);
        backsprite2.SetTexture(NGUITools.SpriteStripTexture);

        backsprite2.type = UIBasicSprite.Type.Tiled;
        backsprite2.width = 894; backsprite2.height = 494;
        backsprite2.color = new Color(0.345f, 0.345f, 0.345f, 0.36f);
        backsprite2.depth = 2;

        UITexture okSprite = UITexture.Create(go);
        okSprite.transform.localPosition = new Vector3(400, -270, 0);
        okSprite.SetTexture(NGUITools.SpriteTexture);

        okSprite.type = UIBasicSprite.Type.Sliced;
        okSprite.border = new Vector4(10, 10, 10, 10);
        okSprite.width = 100; okSprite.height = 40;
        okSprite.color = new Color(1f, 1f, 1f);
        okSprite.depth = 2;

        UILabel okSpriteLabel = UILabel.Create(okSprite.gameObject);
        okSpriteLabel.text = "执行";
        okSpriteLabel.color = Color.black;
        okSpriteLabel.depth = 3;

        //滚动面板
        GameObject scrollPanel = new GameObject("Scroll");
        scrollPanel.layer = LayerMask.NameToLayer("UI");
        scrollPanel.transform.parent = go.transform;
        scrollPanel.transform.localScale = new Vector3(1, 1, 1);
        scrollPanel.transform.localPosition = new Vector3(-284, 141, 0);
        UIScrollView scrollView = scrollPanel.AddComponent<UIScrollView>();
        scrollView.panel.clipping = UIDrawCall.Clipping.SoftClip;
        // The clip centre (284, -138) is relative to the scroll object at (-284, 141), putting it
        // at (0, 3) in the panel, an 880 by 480 window inside the 900 by 500 background.
        scrollView.panel.baseClipRegion = new Vector4(284, -138, 880, 480);
        scrollView.panel.depth = 90004;
        scrollView.movement = UIScrollView.Movement.Vertical;
        scrollView.showScrollBars = UIScrollView.ShowCondition.Always;

        //输入框
        UILabel luaText = UILabel.Create(scrollPanel);
        luaText.name = "InputLabel";
        luaText.text = "输入lua代码";
        luaText.pivot = UIWidget.Pivot.TopLeft;
        luaText.transform.localPosition = new Vector3(-141, 90, 0);
        // The label grows as lines are typed, which gives the scroll view something to scroll;
        // dragging on it scrolls the view.
        luaText.overflowMethod = UILabel.Overflow.ResizeHeight;
        luaText.width = 850;
        
        NGUITools.AddWidgetCollider(luaText.gameObject);
        luaText.gameObject.AddComponent<UIDragScrollView>();
        input.label = luaText;
        luaText.color = Color.white;

        //滚动条
        UITexture sliderBar = UITexture.Create(go);
        sliderBar.transform.localPosition = new Vector3(471, -1, 0);
        sliderBar.SetTexture(NGUITools.SpriteTexture);

        sliderBar.type = UIBasicSprite.Type.Sliced;
        sliderBar.border = new Vector4(10, 10, 10, 10);
        sliderBar.width = 20; sliderBar.height = 494;
        sliderBar.color = new Color(0.8f, 0.985f, 0.776f);
        sliderBar.depth = 2;

        NGUITools.AddWidgetCollider(sliderBar.gameObject);

        UITexture sliderBar1 = UITexture.Create(sliderBar.gameObject);
        sliderBar1.transform.localPosition = Vector3.zero;
        sliderBar1.SetTexture(NGUITools.SpriteTexture);

        sliderBar1.type = UIBasicSprite.Type.Sliced;
        sliderBar1.border = new Vector4(10, 10, 10, 10);
        sliderBar1.width = 36; sliderBar1.height = 494;
        sliderBar1.color = new Color(1f, 1f, 1f);
        sliderBar1.depth = 3;

        // The 20-wide bar is the track and its 36-wide child the thumb; barSize 0.1 makes the
        // thumb a tenth of the track, and value 0 with TopToBottom starts it at the top.
        UIScrollBar sliderBarScript = sliderBar.gameObject.AddComponent<UIScrollBar>();
        sliderBarScript.foregroundWidget = sliderBar1;
        sliderBarScript.backgroundWidget = sliderBar;
        sliderBarScript.barSize = 0.1f;
        sliderBarScript.value = 0;
        sliderBarScript.fillDirection = UIProgressBar.FillDirection.TopToBottom;

        scrollView.verticalScrollBar = sliderBarScript;

        NGUITools.AddWidgetCollider(okSprite.gameObject);
        UIEventListener.Get(okSprite.gameObject).onClick = delegate(GameObject o)
        {
            // Runs whatever text the input label holds when the button is clicked.
            LuaScriptMgr.Instance.DoString(luaText.text);
        };

        go.transform.localPosition = new Vector3(-50, -50, 0);

        // Scales the panel from 0.7 to 1 over 0.7 seconds with elastic easing; ResetToBeginning
        // restarts it from the from value.
        TweenScale tween = TweenScale.Begin(go.gameObject, 0.7f, Vector3.one);
        tween.from = new Vector3(0.7f, 0.7f, 1.0f);
        tween.to = new Vector3(1.0f, 1.0f, 1.0f);
        tween.method = TweenType.Elastic_EaseOut;
        tween.ResetToBeginning();
    }
}
