/*
 * Drives NGUI widgets and related helpers through the engine host: button press scaling and Lua
 * callbacks, button construction and state, and event-listener forwarding with pinch-to-scroll. It
 * also covers screen conversion and Lua hooks, flip-book sprites, draw-call depth and sorting
 * order, keyboards, localization with UV scrolling, and the resource loader. Lua callbacks are
 * built from the Recorder prelude, so tests read back the order and targets of callbacks as one
 * log string. Some tests change static state such as active touches, the hook flag or screen size.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UITests : Scene
    {
        /// <summary>
        /// Defines a global log table and rec(tag). rec returns a callback that appends the tag,
        /// plus ":" and the object's name when its first argument is userdata; e.g. rec('press')
        /// called with a button named ok logs "press:ok".
        /// </summary>
        const string Recorder = "log = {} function rec(tag) return function(...) local a = {...} local go = a[1] table.insert(log, tag .. (type(go) == 'userdata' and (':' .. go.name) or '')) end end ";

        /// <summary>
        /// Float checks allow ±0.001, which absorbs rounding from tweens and frame steps.
        /// </summary>
        static void AssertNear(float expected, float actual) { Assert.InRange(actual, expected - 0.001f, expected + 0.001f); }

        UIButton MakeButton(GameObject root)
        {
            // The tests check these values back: name ok, atlas common, sprite button_normal, size
            // 120 by 40, label OK.
            return UIButton.Create("ok", root, "common", "button_normal", "OK", 120, 40, true);
        }

        [Fact]
        public void ButtonPressScalesCallsLuaAndClicksWhenTheSpringBackEnds()
        {
            StartLua(Recorder + "onPress = rec('press') click = rec('click') onRelease = rec('release')");
            var button = MakeButton(MakeUIRoot());
            button.BindPressEvent(Fn("onPress"));
            button.BindClickEvent(Fn("click"));
            button.BindReleaseEvent(Fn("onRelease"));
            EngineHost.RunFrame();

            button.SendMessage("OnPress", true);
            EngineHost.RunFrames(3);
            // Three frames after the press, the tween has shrunk the button to 0.9, and only the
            // press callback has fired.
            AssertNear(0.9f, button.transform.localScale.x);
            Assert.Equal("press:ok", LuaLog());

            button.SendMessage("OnPress", false);
            // The release reaches Lua at once, but the click waits until the scale tween back to 1
            // ends, within the next seven frames.
            Assert.Equal("press:ok,release:ok", LuaLog());
            EngineHost.RunFrames(7);
            Assert.Equal("press:ok,release:ok,click:ok", LuaLog());
            AssertNear(1f, button.transform.localScale.x);

            button.SendMessage("OnPress", true);
            // A drag between press and release suppresses the click: this second round logs press
            // and release but no click, even after ten frames.
            button.SendMessage("OnDrag", new Vector2(8f, 7f));
            button.SendMessage("OnPress", false);
            EngineHost.RunFrames(10);
            Assert.Equal("press:ok,release:ok,click:ok,press:ok,release:ok", LuaLog());

            UIButton seen = null;
            // UIButton.current holds the clicked button only while the onClick delegates run, and
            // is null again afterwards.
            button.onClick.Add(new EventDelegate(() => seen = UIButton.current));
            button.SendMessage("OnClick");
            Assert.Same(button, seen);
            Assert.Null(UIButton.current);
        }

        [Fact]
        public void ButtonBuildsItsSpriteLabelAndStateAndKeepsItsNormalSprite()
        {
            var root = MakeUIRoot();
            // The parameterless overload names the object "button", centres the sprite pivot and
            // leaves the scale tween disabled.
            var plain = UIButton.Create(root);
            Assert.Equal("button", plain.name);
            Assert.Equal(UIWidget.Pivot.Center, plain.sprite.pivot);
            Assert.False(plain.tweenScale.enabled);

            var button = MakeButton(root);
            EngineHost.RunFrame();
            Assert.Equal("ok", button.name);
            Assert.Equal("common", button.atlasName);
            Assert.Equal(120, button.sprite.width);
            Assert.Equal(40, button.sprite.height);
            Assert.Equal("OK", button.label.text);
            // The label sits at a greater depth than a freshly created button's sprite.
            Assert.True(button.label.depth > plain.sprite.depth);
            Assert.NotNull(button.sprite.atlas);
            Assert.NotNull(button.sprite.atlas.GetSprite("button_normal"));

            button.sprite.spriteName = "button_pressed";
            // Changing spriteName, as a pressed state would, leaves normalSprite alone, while
            // setting normalSprite also updates the shown sprite.
            Assert.Equal("button_normal", button.normalSprite);
            button.normalSprite = "frame_bg";
            Assert.Equal("frame_bg", button.sprite.spriteName);

            Assert.True(button.isEnabled);
            button.isEnabled = false;
            // Disabling the button turns off its collider, and isEnabled reads false afterwards.
            Assert.False(button.GetComponent<Collider>().enabled);
            Assert.False(button.isEnabled);

            StartLua(Recorder + "click = rec('click')");
            button.BindClickEvent(Fn("click"));
            button.UnBindClickEvent();
            Assert.Null(button.ClickEvent);
            button.BindClickEvent(Fn("click"));
            // ClearAllEvent removes both the Lua click binding and the onClick list, leaving
            // onClick null rather than empty.
            button.ClearAllEvent();
            Assert.Null(button.ClickEvent);
            Assert.Null(button.onClick);

            var target = new GameObject("target");
            var activate = button.gameObject.AddComponent<UIButtonActivate>();
            activate.target = target;
            activate.state = false;
            // UIButtonActivate answers OnClick by itself even though onClick is null, setting the
            // target's active flag to its state, false here.
            button.SendMessage("OnClick");
            Assert.False(target.activeSelf);
        }

        [Fact]
        public void EventListenerForwardsOnlyWhileTheColliderIsOnAndTurnsPinchesIntoScroll()
        {
            StartLua(Recorder + "on_click = rec('click')");
            var root = MakeUIRoot();
            var go = NGUITools.AddChild(root);
            go.name = "item";
            var collider = go.AddComponent<BoxCollider>();
            var listener = UIEventListener.Get(go);
            // Get returns the listener already attached instead of adding a second one.
            Assert.Same(listener, UIEventListener.Get(go));

            var clicks = new List<GameObject>();
            float scrolled = 0f;
            int dragStarts = 0;
            listener.onClick = g => clicks.Add(g);
            listener.onScroll = (g, d) => scrolled += d;
            listener.onDragStart = g => dragStarts++;
            listener.on_click = Fn("on_click");

            go.SendMessage("OnClick");
            Assert.Single(clicks);
            Assert.Equal("click:item", LuaLog());

            collider.enabled = false;
            // With the collider off, clicks are dropped, yet drag start still reaches the
            // listener, so dragStarts becomes 1.
            go.SendMessage("OnClick");
            go.SendMessage("OnDragStart");
            Assert.Single(clicks);
            Assert.Equal(1, dragStarts);
            collider.enabled = true;

            // Two touches on the same object make drags count as a pinch. The listener reads the
            // static currentTouchID and lastEventPosition, which Drag sets before each message.
            var a = new UICamera.MouseOrTouch { current = go, dragged = go };
            var b = new UICamera.MouseOrTouch { current = go, dragged = go };
            UICamera.activeTouches.Clear();
            UICamera.activeTouches.Add(a);
            UICamera.activeTouches.Add(b);
            void Drag(int id, float x)
            {
                UICamera.currentTouchID = id;
                UICamera.lastEventPosition = new Vector2(x, 100f);
                go.SendMessage("OnDrag", Vector2.zero);
            }
            Drag(0, 100f);
            Drag(1, 300f);
            // Touches 0 and 1 start at x 100 and 300, a gap of 200. Moving touch 0 to 50 widens
            // the gap to 250, which the listener reports as 0.5 of scroll in total.
            Drag(0, 50f);
            AssertNear(0.5f, scrolled);

            // activeTouches is static, so it is cleared to keep these fake touches out of other
            // tests.
            UICamera.activeTouches.Clear();
        }

        [Fact]
        public void HelpersConvertScreenPositionsAndRunLua()
        {
            var root = MakeUIRoot();
            Screen.width = 2560;
            Screen.height = 1440;
            // At 2560×1440 the window size is half the real size, and ConvertPosition scales by
            // that ratio: (1000,400) becomes (500,200).
            Assert.Equal(new Vector2(1280f, 720f), UIEventListener.WindowSize);
            Assert.Equal(new Vector2(2560f, 1440f), UIEventListener.RealSize);
            Assert.Equal(new Vector2(500f, 200f), UIEventListener.ConvertPosition(new Vector2(1000f, 400f)));

            StartLua(Recorder + "on_click = rec('click') HookOnClickHelp = rec('hook') loginfo = function(s) table.insert(log, s) end");
            var go = NGUITools.AddChild(root);
            go.name = "hooked";
            go.AddComponent<BoxCollider>();
            UIEventListener.Get(go).on_click = Fn("on_click");
            // With the hook flag on, the Lua click is followed by HookOnClickHelp for the same
            // object; the static flag is switched off again straight after.
            UIHelper.is_open_hook = true;
            go.SendMessage("OnClick");
            UIHelper.is_open_hook = false;
            Assert.Equal("click:hooked,hook:hooked", LuaLog());

            // The reported name ends with the calling test method's signature.
            Assert.EndsWith("HelpersConvertScreenPositionsAndRunLua()", UIHelper.GetStackTraceModelName());

            // The Lua stack trace comes out through the loginfo global, which the prelude above
            // redirects into log.
            UIHelper.PrintLuaStack();
            Assert.Contains("traceback", LuaLog());

            UIHelper.ShowLuaTestWindow();
            var window = GameObject.Find("LuaTestPanel");
            Assert.NotNull(window);
            UILabel input = null, run = null;
            // The panel holds the input label and one other label, the run button's. That label's
            // parent receives OnClick and runs the typed text as Lua.
            foreach (var label in window.GetComponentsInChildren<UILabel>())
            {
                if (label.name == "InputLabel") input = label;
                else run = label;
            }
            input.text = "typed = 6 * 7";
            run.transform.parent.gameObject.SendMessage("OnClick");
            Assert.Equal(42.0, LuaScriptMgr.Instance.lua["typed"]);
            // A second call toggles the panel off and removes it.
            UIHelper.ShowLuaTestWindow();
            Assert.Null(GameObject.Find("LuaTestPanel"));
        }

        [Fact]
        public void FlipBookSpriteLoadsItsAtlasAndPlaysItsFrames()
        {
            var root = MakeUIRoot();
            var loop = UIExFrameASprite.CreateFrameEffect("fx", root, "effect_star", 4);
            var once = UIExFrameASprite.CreateFrameEffect("fx2", root, "effect_star", 4);
            once.playStyle = UIExFrameASprite.PlayStyle.Once;
            var still = UIExFrameASprite.CreateFrameEffect("fx3", root, "effect_star", 4);
            still.playStyle = UIExFrameASprite.PlayStyle.None;
            Assert.Equal(4, loop.spriteCount);
            // The atlas is still null straight after creation and is loaded by the first frame.
            Assert.Null(loop.atlas);

            EngineHost.RunFrame();
            Assert.NotNull(loop.atlas);
            Assert.NotNull(loop.atlas.GetSprite("004"));

            // After twenty frames the looping effect is back on 001, the Once effect rests on its
            // last sprite 004, and PlayStyle None never leaves 001.
            EngineHost.RunFrames(5 * 4);
            Assert.Equal("001", loop.spriteName);
            Assert.Equal("004", once.spriteName);
            Assert.Equal("001", still.spriteName);

            loop.Stop();
            // Stop holds the current sprite; after Play, six frames move it on to 002.
            EngineHost.RunFrames(6);
            Assert.Equal("001", loop.spriteName);
            loop.Play();
            EngineHost.RunFrames(6);
            Assert.Equal("002", loop.spriteName);

            var single = UIExFrameASprite.Create("img", root);
            // Create without an atlas has no sprites. With a sprite name it starts on that sprite,
            // and AddSprite appends another, giving two.
            Assert.Equal(0, single.spriteCount);
            var named = UIExFrameASprite.Create("img2", root, "effect_star", "003");
            Assert.Equal("003", named.spriteName);
            named.AddSprite("004");
            Assert.Equal(2, named.spriteCount);
        }

        [Fact]
        public void DepthHelperCopiesTheDrawCallQueueAndSortingOrderAndOrthoCameraFollowTheScreen()
        {
            var root = MakeUIRoot();
            var shared = new Material(Shader.Find("Particles/Additive"));
            GameObject Effect(string name)
            {
                var fx = NGUITools.AddChild(root);
                fx.name = name;
                for (int i = 0; i < 2; i++)
                {
                    var part = NGUITools.AddChild(fx);
                    part.AddComponent<MeshRenderer>().sharedMaterial = shared;
                }
                return fx;
            }

            var cloned = Effect("cloned");
            // Begin without the sharing flag gives each renderer its own copy of the shared
            // material.
            var helper = UIDepthHelper.Begin(cloned);
            var renderers = cloned.GetComponentsInChildren<Renderer>();
            Assert.NotSame(shared, renderers[0].sharedMaterial);

            var copy = renderers[0].sharedMaterial;
            helper.enabled = false;
            // Toggling the helper off and on keeps the existing copy rather than making a new one.
            helper.enabled = true;
            Assert.Same(copy, renderers[0].sharedMaterial);

            var sharing = Effect("sharing");
            // Passing true leaves the original shared material on this effect's renderers.
            UIDepthHelper.Begin(sharing, true);
            Assert.Same(shared, sharing.GetComponentInChildren<Renderer>().sharedMaterial);
            EngineHost.RunFrame();

            // After a frame, the draw call's own renderer is off and its render queue is written
            // into each cloned material. The sharing helper writes its queue straight onto the
            // shared material, and the renderers move to the UI layer.
            Assert.False(helper.drawCall.RendererEnable());
            Assert.Equal(helper.drawCall.renderQueue, renderers[0].sharedMaterial.renderQueue);
            Assert.Equal(helper.drawCall.renderQueue, renderers[1].sharedMaterial.renderQueue);
            var sharingHelper = sharing.GetComponent<UIDepthHelper>();
            Assert.Equal(sharingHelper.drawCall.renderQueue, shared.renderQueue);
            Assert.Equal(LayerMask.NameToLayer("UI"), renderers[0].gameObject.layer);

            // Raising the depth above the other helper's puts this effect's queue above the shared
            // material's after the next frame.
            helper.depth = sharingHelper.depth + 1;
            EngineHost.RunFrame();
            Assert.Equal(helper.drawCall.renderQueue, renderers[0].sharedMaterial.renderQueue);
            Assert.True(renderers[0].sharedMaterial.renderQueue > shared.renderQueue);

            UIDepthHelper.End(cloned);
            EngineHost.RunFrame();
            Assert.Same(shared, renderers[0].sharedMaterial);
            // End restores the shared material and destroys the copy; Unity's overloaded == makes
            // a destroyed object compare equal to null.
            Assert.True(copy == null);

            var scene = new GameObject("scene");
            // The scene stays inactive while its child is added, so the order is applied when it
            // activates and reaches the child renderer.
            scene.SetActive(false);
            new GameObject("tree").AddComponent<MeshRenderer>().transform.parent = scene.transform;
            scene.AddComponent<SceneSortingOrder>().order = 7;
            scene.SetActive(true);
            Assert.Equal(7, scene.GetComponentInChildren<Renderer>().sortingOrder);

            var camGo = new GameObject("UICamera");
            // With a camera scale of 2/720 the ortho size reads 1, and setting the screen height
            // to 1440 doubles it to 2.
            camGo.transform.localScale = new Vector3(2f / 720f, 2f / 720f, 2f / 720f);
            var cam = camGo.AddComponent<Camera>();
            camGo.AddComponent<UIOrthoCamera>();
            EngineHost.RunFrame();
            Assert.True(cam.orthographic);
            AssertNear(1f, cam.orthographicSize);
            Screen.height = 1440;
            EngineHost.RunFrame();
            AssertNear(2f, cam.orthographicSize);
        }

        [Fact]
        public void KeyboardsOpenReportAndClose()
        {
            // The native keyboard mirrors AndroidActivity. Typing appends to its text, writing
            // text pushes it to the activity, and submitting sets done and clears active.
            var native = QKeyboard.Open("hi", 0, false, false, false, false, "", 1);
            Assert.True(native.active);
            AndroidActivity.TypeOnKeyboard(" there");
            Assert.Equal("hi there", native.text);
            Assert.False(native.done);
            Assert.Equal(AndroidActivity.KeyboardHeight, native.akeyboardheight);
            native.text = "set";
            Assert.Equal("set", AndroidActivity.KeyboardText);
            AndroidActivity.SubmitKeyboard();
            Assert.True(native.done);
            Assert.False(native.active);

            // With a final argument of 1, the Android dialog reports the activity's keyboard
            // height. With 0, the engine's TouchScreenKeyboard is used and the height stays 0.
            var dialog = QAndroidKeyboard.Open("abc", 0, true, true, false, false, "", 1);
            Assert.True(dialog.active);
            Assert.Equal("abc", dialog.text);
            Assert.Equal(AndroidActivity.KeyboardHeight, dialog.akeyboardheight);
            AndroidActivity.SubmitKeyboard();
            Assert.True(dialog.done);

            var engine = QAndroidKeyboard.Open("x", 0, true, true, false, false, "", 0);
            Assert.True(engine.active);
            TouchScreenKeyboard.Last.Type("yz");
            Assert.Equal("xyz", engine.text);
            Assert.Equal(0, engine.akeyboardheight);
            // Turning the engine keyboard off before the submit makes the submit count as
            // canceled, not done.
            engine.active = false;
            Assert.False(engine.active);
            TouchScreenKeyboard.Last.Submit(true);
            Assert.True(engine.wasCanceled);
            Assert.False(engine.done);
        }

        [Fact]
        public void LanguageSelectionSetsTheLanguageAndScrollUVMovesTheTexture()
        {
            // The CSV header row supplies the language names, which LanguageSelection loads into
            // its popup with the current language selected.
            Localization.LoadCSV(Encoding.UTF8.GetBytes("KEY,English,Chinese\nok,OK,好"));
            var popupGo = new GameObject("languages");
            var selection = popupGo.AddComponent<LanguageSelection>();
            var popup = popupGo.GetComponent<UIPopupList>();
            Assert.Equal(new[] { "English", "Chinese" }, popup.items);
            Assert.Equal("English", popup.value);
            EngineHost.RunFrame();
            // Choosing a popup value after the first frame switches Localization.language, so Get
            // returns the Chinese text.
            popup.value = "Chinese";
            Assert.Equal("Chinese", Localization.language);
            Assert.Equal("好", Localization.Get("ok"));

            var root = MakeUIRoot();
            var sprite = UISprite.Create("bar", root);
            sprite.fillAmount = 0.25f;
            var tex = UITexture.Create(sprite.gameObject);
            tex.uvRect = new Rect(0f, 0f, 0.5f, 0.5f);
            var scroll = sprite.gameObject.AddComponent<ScrollUVHelper>();
            scroll.speedX = 0.3f;
            scroll.speedY = 0f;
            // Ten frames move uvRect.x by 10 × FrameStep × 0.3, while the width 0.5 and the fill
            // amount 0.25 stay as set.
            EngineHost.RunFrames(10);
            AssertNear(10 * EngineHost.FrameStep * 0.3f, tex.uvRect.x);
            AssertNear(0.5f, tex.uvRect.width);
            AssertNear(0.25f, tex.fillAmount);
        }

        [Fact]
        public void ResCommonCreatesTheLoaderAndFindsShadersAtlasesAndBundles()
        {
            Assert.Null(GameObject.Find("UI_Resource"));
            // Reading instance creates the UI_Resource object and the UILoader singleton, neither
            // of which existed before.
            var res = ResCommon.instance;
            Assert.NotNull(GameObject.Find("UI_Resource"));
            Assert.NotNull(UILoader.instance);

            Assert.Equal("Unlit/Transparent Colored", res.findShader("Unlit/Transparent Colored").name);
            Assert.Null(res.findShader("No/Such Shader"));
            Assert.True(Logged("FindShader: shader not found"));

            // The common atlas has three sprites and is cached, so a second request returns the
            // same object; an unknown name gives null.
            var atlas = res.getAtlas(null, "common", null, false);
            Assert.Equal(3, atlas.spriteList.Count);
            Assert.Same(atlas, res.getAtlas(null, "common", null, false));
            Assert.Null(res.getAtlas(null, "missing", null, false));

            var root = MakeUIRoot();
            var sprite = UISprite.Create("icon", root);
            sprite.AtlasName = "common";
            UIAtlas found = null;
            List<string> names = null;
            bool done = false;
            // getsprite finds the atlas from the sprite's AtlasName, returns its sprite names,
            // sets spriteName and runs the callback before it returns.
            res.getsprite("frame_bg", ref found, ref names, sprite, () => done = true);
            Assert.Same(atlas, found);
            Assert.Contains("button_pressed", names);
            Assert.Equal("frame_bg", sprite.spriteName);
            Assert.True(done);

            // A bundle path that doesn't exist under the streaming assets returns null and logs.
            Assert.NotNull(res.getbundleInStreamingAsset("ui/atlas/common.unity3d"));
            Assert.Null(res.getbundleInStreamingAsset("ui/atlas/none.unity3d"));
            Assert.True(Logged("[keypath] getbundleInStreamingAsset: file not exist"));
            Assert.False(res.checkDecodingAtlas(sprite));
        }
    }
}
