/*
 * Turns a sprite into a pressable button that shrinks to 90% on press, springs back on release and
 * delivers clicks to a Lua callback. OnPress drives all of it. A press starts the forward scale
 * tween, plays a sound and calls the press callback. A release plays the tween in reverse, and the
 * click callback fires once when that reverse ends, guarded by mExcute; a new press before then
 * delivers the pending click at once. Long drags cancel the click, and the factory methods build
 * or reuse buttons with a sprite, caption and size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using UnityEngine.UI;

/// <summary>
/// This script should be attached to a BoxCollider in order for it to be usable as a button.
/// Note that the rest of the UI system uses colliders for event callbacks.
/// If you don't want to use a collider, then use UIImageButton or UISprite (with the button script attached).
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIWidgetContainer
{
    /// <summary>
    /// Set only while the onClick delegates run, so handlers can read which button fired; OnClick
    /// also refuses to start while it is non-null, which blocks nested clicks.
    /// </summary>
    public static UIButton current;
    public bool pixelSnap = false;
    [HideInInspector][SerializeField] public bool isReaponseClose = false;

    /// <summary>
    /// Fallback sound played on press when a button has no sound callback of its own; shared by all
    /// buttons.
    /// </summary>
    public static LuaInterface.LuaFunction onPlayDefaultSound = null;
    /// <summary>
    /// When both this and the button's isReaponseClose are true, every click first calls the global
    /// Lua function OverallOnClickCall with the button's object.
    /// </summary>
    public static bool GlobalOpenReaponseClose = false;

    /// <summary>
    /// List of delegates that will be called when the object gets clicked on.
    /// </summary>

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [NonSerialized]
    protected UISprite mSprite;
    [NonSerialized]
    string mNormalSprite;

    [NonSerialized]
    bool mInitDone;

    bool mBLoaded = false;

    LuaInterface.LuaFunction onPress;
    LuaInterface.LuaFunction onRelease;
    LuaInterface.LuaFunction onPlaySound;

    UILabel mLabel;

    /// <summary>
    /// Lazily resolves the caption: first a UILabel anywhere under this object, otherwise a new one
    /// with empty text, free resizing and a depth above the existing widgets.
    /// </summary>
    public UILabel label
    {
        get
        {
            if (mLabel == null)
            {
                mLabel = transform.GetComponentInChildren<UILabel>();

                if (mLabel == null)
                {
                    mLabel = UILabel.Create(gameObject);
                    mLabel.mFontName = UILabel.DefaultFontName;
                    mLabel.SilenceSetText(string.Empty);
                    mLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
                    mLabel.depth = NGUITools.CalculateNextDepth(gameObject);
                }
            }

            return mLabel;
        }
        set
        {
            if (mLabel != value)
                mLabel = value;
        }
    }

    public int depth
    {
        get
        {
            return sprite.depth;
        }
        // Keeps an existing caption one layer above the sprite, e.g. depth 5 puts the label at 6;
        // no label is created here.
        set
        {
            sprite.depth = value;

            if (mLabel != null)
                mLabel.depth = value + 1;
        }
    }

    public int LogicTag
    {
        get
        {
            return sprite.LogicTag;
        }
        set
        {
            sprite.LogicTag = value;
        }
    }

    [SerializeField]
    private string mAtlasName;

    /// <summary>
    /// Whether the collider is enabled and the widget can be interacted with.
    /// </summary>
    public bool isEnabled
    {
        // True only when this component is enabled and a 3D collider, or failing that a 2D
        // collider, is present and enabled.
        get
        {
            if (!enabled) return false;

            Collider c = gameObject.GetComponent<Collider>();

            if (c && c.enabled) return true;

            Collider2D col = GetComponent<Collider2D>();

            return col && col.enabled;
        }
        // Toggles the 3D collider if there is one, else the 2D collider, and toggles this
        // component itself only when neither exists.
        set
        {
            if (isEnabled != value)
            {
                Collider c = gameObject.GetComponent<Collider>();

                if (c != null)
                {
                    c.enabled = value;
                }
                else
                {
                    Collider2D col = GetComponent<Collider2D>();

                    if (col != null) col.enabled = value;
                    else enabled = value;
                }
            }
        }
    }

    public virtual string normalSprite
    {
        get
        {
            if (!mInitDone) OnInit();
            return mNormalSprite;
        }
        // Writes the name to the sprite, lazily initialises so that mNormalSprite holds the
        // sprite's current name, then records and applies the new name; when the recorded name
        // matched the sprite's name, the widget is also marked dirty so it redraws.
        set
        {
            if (sprite != null)
            {
                sprite.spriteName = value;
            }

            if (!mInitDone)
                OnInit();

            //if current normalsprite = mSprite.spriteName change it
            if (mSprite != null && !string.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName)
            {
                mNormalSprite = value;
                SetSprite(value);
                NGUITools.SetDirty(mSprite);
            }
            else
            {
                mNormalSprite = value;
                SetSprite(value);
            }
        }
    }

    Vector3 startPoint = Vector3.zero;
    Vector3 endPoint = Vector3.zero;
    Vector2 distance = Vector2.zero;
    Vector3 nextPoint = Vector3.zero;

    public UISprite sprite
    {
        get
        {
            // Casting to UnityEngine.Object uses Unity's overloaded comparison, which treats a
            // destroyed object as null.
            if (mSprite == null && (UnityEngine.Object)gameObject != (UnityEngine.Object)null)
            {
                mSprite = gameObject.GetComponent<UISprite>();
            }

            return mSprite;
        }
        set
        {
            mSprite = value;
        }
    }

    public string atlasName
    {
        get
        {
            return mAtlasName;
        }
        // Stored even when there is no sprite; the sprite receives the name only if one exists
        // now.
        set
        {
            mAtlasName = value;
            if (sprite != null)
            {
                sprite.AtlasName = value;
            }
        }
    }

    /// <summary>
    /// Cached by the tweenScale getter or set directly by Create; while it is null there is no
    /// scale animation and no press sound.
    /// </summary>
    private TweenScale mTweenScale;

    public TweenScale tweenScale
    {
        get
        {
            if (this.mTweenScale == null && (UnityEngine.Object)gameObject != (UnityEngine.Object)null)
            {
                this.mTweenScale = gameObject.GetComponent<TweenScale>();
            }
            return this.mTweenScale;
        }
    }
    bool mEnableScale = true;

    protected void OnEnable()
    {
    }

    /// <summary>
    /// Passes NGUI's click to the onClick delegate list, but only while the button is enabled.
    /// </summary>
    protected void OnClick()
    {
        if (UIButton.current == null && isEnabled)
        {
            current = this;
            EventDelegate.Execute(onClick);
            current = null;
        }
    }

    public LuaInterface.LuaFunction ClickEvent
    {
        get
        {
            return mClickCallBack;
        }
        set
        {
            mClickCallBack = value;
        }
    }

    /// <summary>
    /// Disposes every Lua callback this button holds and clears the delegate list; OnDestroy calls
    /// it so the Lua functions are disposed together with the object.
    /// </summary>
    public void ClearAllEvent()
    {
        if (mClickCallBack != null)
        {
            this.mClickCallBack.Dispose();
            mClickCallBack = null;
        }

        if (onPress != null)
        {
            onPress.Dispose();
            onPress = null;
        }

        if (onRelease != null)
        {
            onRelease.Dispose();
            onRelease = null;
        }

        if (onPlaySound != null)
        {
            onPlaySound.Dispose();
            onPlaySound = null;
        }

        onClick = null;
    }

    void OnDestroy()
    {
        ClearAllEvent();
    }

    /// <summary>
    /// Does nothing for a missing sprite, an empty name or a name already shown; with pixelSnap it
    /// also resizes the sprite to its source pixels.
    /// </summary>
    protected void SetSprite(string sp)
    {
        if (mSprite != null && !String.IsNullOrEmpty(sp) && mSprite.spriteName != sp)
        {
            mSprite.spriteName = sp;

            if (pixelSnap)
                mSprite.MakePixelPerfect();
        }
    }

    LuaInterface.LuaFunction mClickCallBack;
    LuaInterface.LuaFunction mPlaySound;
    
    /// <summary>
    /// True between a press and its release; a long drag clears it so the release does not count as
    /// a click.
    /// </summary>
    bool mPressed = false;

    protected void OnPress(bool isPressed)
    {
        if (!base.enabled) return;

        if ((UnityEngine.Object)gameObject == (UnityEngine.Object)null) return;

        if (isPressed)
        {
            // A multiClick that is still true means the previous release's click has not fired yet
            // because its reverse tween is running; fire it now and drop the tween's finish
            // callback so it is not delivered twice.
            if (multiClick && mClickCallBack != null)
            {
                if (GlobalOpenReaponseClose && isReaponseClose)
                {
                    LuaScriptMgr.Instance.CallLuaFunction<GameObject>("OverallOnClickCall", this.gameObject);
                }
                mClickCallBack.Call<GameObject>(this.gameObject);

                if (tweenScale != null)
                {
                    tweenScale.onfinishedCallBack = null;
                }
            }

            // Arms the click for this press: mExcute false lets the coming release fire once, and
            // multiClick marks a click as pending.
            multiClick = true;
            this.mExcute = false;
            this.mPressed = true;
            // Shrinks from full size to 90% over 0.1 s; the sound plays only on this path, and the
            // button's own sound callback is used before the global default.
            if (mEnableScale && tweenScale != null)
            {
                tweenScale.from = from;
                tweenScale.to = to;
                tweenScale.duration = 0.1f;
                tweenScale.method = TweenType.Linear;
                tweenScale.PlayForward();
                if (onPlaySound != null)
                    onPlaySound.Call();
                else
                {
                    if (onPlayDefaultSound != null)
                        onPlayDefaultSound.Call();
                }
            }
            if (onPress != null)
            {
                onPress.Call<GameObject>(this.gameObject);
            }
          }
        else
        {
            // Only a press that was not cancelled by dragging can produce a click.
            if (this.mPressed)
            {
                if (mEnableScale && tweenScale != null)
                {
                    // With scaling, the click waits until the reverse tween ends; the check that
                    // forward is false stops a forward finish from triggering it, and mExcute
                    // stops a second delivery.
                    tweenScale.onfinishedCallBack = (bool forward) =>
                    {
                        if (!forward && !this.mExcute)
                        {
                            this.mExcute = true;
                            if (mClickCallBack != null)
                            {
                                if (GlobalOpenReaponseClose && isReaponseClose)
                                {
                                    LuaScriptMgr.Instance.CallLuaFunction<GameObject>("OverallOnClickCall", this.gameObject);
                                }
                                mClickCallBack.Call<GameObject>(this.gameObject);
                            }

                            multiClick = false;

                            tweenScale.onfinishedCallBack = null;
                        }
                    };
                }
                else
                {
                    // Without scaling, the click fires right away on release.
                    if (!this.mExcute)
                    {
                        this.mExcute = true;
                        if (mClickCallBack != null)
                        {
                            if (GlobalOpenReaponseClose && isReaponseClose)
                            {
                                LuaScriptMgr.Instance.CallLuaFunction<GameObject>("OverallOnClickCall", this.gameObject);
                            }
                            mClickCallBack.Call<GameObject>(this.gameObject);
                            multiClick = false;
                        }
                    }
                }
            }
            this.mPressed = false;

            // Springs back over 0.2 s along animationCurve; this also runs for cancelled presses,
            // so those buttons regrow too.
            if (this.mEnableScale && tweenScale != null)
            {
                tweenScale.duration = 0.2f;
                tweenScale.method = TweenType.None;
                tweenScale.animationCurve = animationCurve;
                tweenScale.PlayReverse();
            }

            // The release callback fires on every release, whether it clicked or was cancelled.
            if (onRelease != null)
            {
                onRelease.Call<GameObject>(gameObject);
            }
        }
    }

    /// <summary>
    /// Easing for the release tween, used in place of a linear method.
    /// </summary>
    static UnityEngine.AnimationCurve animationCurve = new UnityEngine.AnimationCurve(new UnityEngine.Keyframe[]
    {
              new UnityEngine.Keyframe(0.0f, 0.0f, -1.606284f, -1.606284f),
              new UnityEngine.Keyframe(0.4998975f, -0.9955795f, -1.960803f, -1.960803f),
              new UnityEngine.Keyframe(0.5030023f, -0.9954962f, 3.801933f, 3.801933f),
              new UnityEngine.Keyframe(1f, 1f, 4.453877f, 4.453877f),
    });

    /// <summary>
    /// The press scale runs from 1 to 0.9 in x and y; z stays at 1.
    /// </summary>
    static Vector3 from = new Vector3(1f, 1f, 1f);
    static Vector3 to = new Vector3(0.9f, 0.9f, 1f);

    void OnDragStart()
    {
        startPoint = UICamera.currentTouch.pos;
    }

    /// <summary>
    /// Cancels the pending click when a single drag step is longer than 10 pixels: delta (8, 7)
    /// gives 113 &gt; 100 and cancels, while (6, 6) gives 72 and does not.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (delta.SqrMagnitude() > 100f)
        {
            mPressed = false;
            multiClick = false;
        }
    }

    /// <summary>
    /// Both switches do nothing when there is no TweenScale, leaving mEnableScale as it was.
    /// </summary>
    public void EnableScale()
    {
        if (tweenScale == null) return;
        mEnableScale = true;
    }

    public void DisableScale()
    {
        if (tweenScale == null) return;
        mEnableScale = false;
    }

    /// <summary>
    /// Replaces the click callback, which OnPress fires on release rather than OnClick.
    /// </summary>
    public void BindClickEvent(LuaInterface.LuaFunction func)
    {
        ClickEvent = func;
    }

    /// <summary>
    /// Disposes the Lua function before clearing the field.
    /// </summary>
    public void UnBindClickEvent()
    {
        if (mClickCallBack != null)
        {
            this.mClickCallBack.Dispose();
            mClickCallBack = null;
        }
    }

    public void BindPressEvent(LuaInterface.LuaFunction func)
    {
        this.onPress = func;
    }

    public void UnBindPressEvent()
    {
        if (onPress != null)
        {
            onPress.Dispose();
            onPress = null;
        }
    }

    public void BindPlaySoundEvent(LuaInterface.LuaFunction func)
    {
        this.onPlaySound = func;
    }
    public void UnBindPlaySoundEvent()
    {
        if (onPlaySound != null)
        {
            onPlaySound.Dispose();
            onPlaySound = null;
        }
    }

    public void BindReleaseEvent(LuaInterface.LuaFunction func)
    {
        this.onRelease = func;
    }

    public void UnBindReleaseEvent()
    {
        if (onRelease != null)
        {
            onRelease.Dispose();
            onRelease = null;
        }
    }

    /// <summary>
    /// Adds a widget collider when the object has a UISprite so it can receive touch events, caches
    /// that sprite and records its current name as the normal sprite.
    /// </summary>
    protected void OnInit()
    {
        UISprite sprite = gameObject.GetComponent<UISprite>();
        if (null != sprite && sprite.atlas != null)
        {
            NGUITools.AddWidgetCollider(gameObject);
            mBLoaded = true;
        }
        else if (sprite != null)
        {
            NGUITools.AddWidgetCollider(sprite.gameObject);
            mBLoaded = true;
        }
        mSprite = sprite;

        if (mSprite != null)
        {
            mNormalSprite = mSprite.spriteName;
        }
        mInitDone = true;
    }

    bool mExcute = false;
    bool multiClick = false;

    /// <summary>
    /// Builds a centred sprite named button under go, puts the button on it and attaches a disabled
    /// 0.1 s TweenScale, which OnPress later configures and plays.
    /// </summary>
    static public UIButton Create(GameObject go)
    {
        UISprite bg = UISprite.Create("button", go);
        bg.pivot = UIWidget.Pivot.Center;
        UIButton button = bg.gameObject.AddComponent<UIButton>();
        button.mSprite = bg;
        TweenScale tween = bg.gameObject.AddComponent<TweenScale>();
        tween.enabled = false;
        tween.duration = 0.1f;
        button.mTweenScale = tween;
        return button;
    }

    /// <summary>
    /// Takes a button from the shared pool and builds one only when the pool returns null; either
    /// way it is reparented under go with unit scale and zero position.
    /// </summary>
    static public UIButton Create(string name, GameObject go, string atlas, string spriteName, string labelString,
    int width, int height, bool enableScale)
    {
        UIButton button = ResCommon.instance.getButtonFromPool();
        if (button == null)
        {
            button = Create(go);
        }
        button.name = name;
        button.atlasName = atlas;
        button.transform.parent = go.transform;
        button.transform.localScale = Vector3.one;
        button.transform.localPosition = Vector3.zero;
        // The panel is cleared after reparenting, and the depth puts the sprite above go's
        // existing widgets.
        button.sprite.panel = null;
        button.sprite.depth = NGUITools.CalculateNextDepth(go);

        // A positive width and height fix the size; otherwise the sprite starts at 100 by 100 with
        // PerfectAfterLoad set, so width 0 with height 50 still takes the default.
        if (height > 0 && width > 0)
        {
            button.sprite.height = height;
            button.sprite.width = width;
            button.sprite.PerfectAfterLoad = false;
        }
        else
        {
            button.sprite.height = 100;
            button.sprite.width = 100;
            button.sprite.PerfectAfterLoad = true;
        }


        // A caption is created only for non-empty text; an empty string leaves any existing label
        // untouched.
        if (!string.IsNullOrEmpty(labelString))
        {
            if (button.mLabel == null)
            {
                UILabel label = UILabel.Create(button.gameObject);
                label.mFontName = UILabel.DefaultFontName;
                label.overflowMethod = UILabel.Overflow.ResizeFreely;
                button.mLabel = label;
            }
            button.mLabel.text = labelString;
            button.mLabel.depth = NGUITools.CalculateNextDepth(go);
        }

        // The sprite name is applied only after the atlas and size are set.
        button.normalSprite = spriteName;
        if(enableScale)
            button.EnableScale();
        else
            button.DisableScale();

        return button;
    }
}
