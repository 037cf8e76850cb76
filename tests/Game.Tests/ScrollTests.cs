/*
 * Exercises the scroll view built by UIScrollViewSystem.Create. MakeList sets up a UI root, a UI
 * camera and a 400x100 cell template, defines Lua callbacks that append short entries to a log
 * table, and creates a 400x300 list. Each test then drives frames, scripted moves, drag messages
 * or screen resizes. It checks the visible cell children, the first cell index and the logged
 * callbacks. Frame pairs the engine frame with UpdateAllScrollView, so the view advances each time
 * it is called.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScrollTests : Scene
    {
        GameObject root;
        Camera uiCam;

        UIScrollViewSystem MakeList(int count, UIScrollViewSystem.Movement movement = UIScrollViewSystem.Movement.Vertical, string dic = "", bool mask = false)
        {
            root = MakeUIRoot();
            // At 2/720 world units per UI pixel, the 720-pixel manual height spans two world
            // units, which matches the orthographic size of 1 set below.
            root.transform.localScale = Vector3.one * (2f / 720f);
            var camGo = NGUITools.AddChild(root);
            camGo.name = "UICamera";
            uiCam = camGo.AddComponent<Camera>();
            uiCam.orthographic = true;
            uiCam.orthographicSize = 1f;
            camGo.AddComponent<UICamera>();
            var template = NGUITools.AddChild(root);
            template.name = "Item";
            var w = template.AddComponent<UIWidget>();
            w.width = 400;
            w.height = 100;
            var label = UILabel.Create(template);
            label.name = "Title";
            // Each callback appends one entry: u with the index and cell name for updates, x with
            // the index for cells going invisible, and the words scroll, stop and release.
            StartLua("log = {} function update(go, i, ...) table.insert(log, 'u' .. i .. ':' .. go.name) end " +
                     "function invisible(go, i) table.insert(log, 'x' .. i) end function scrolled() table.insert(log, 'scroll') end " +
                     "function stopped() table.insert(log, 'stop') end function released(d) table.insert(log, 'release') end");
            var view = UIScrollViewSystem.Create(root, new Vector2(400f, 300f), new Vector2(400f, 100f), count, movement, template, Fn("update"), dic, 1f, mask);
            view.SetCellInvisibleCallBack(Fn("invisible"));
            view.SetOnScrollCallBack(Fn("scrolled"));
            view.SetMoveStopCallBack(Fn("stopped"));
            view.SetOnReleaseCallBack(Fn("released"));
            return view;
        }

        /// <summary>
        /// Both calls are needed for the visible cells to be placed and the callbacks to fire.
        /// </summary>
        void Frame() { EngineHost.RunFrame(); UIScrollViewSystem.UpdateAllScrollView(); }

        string[] VisibleCells(UIScrollViewSystem view)
        {
            // Cell children are named by their index. Filtering on a leading digit leaves out
            // renderTexture and the camera, and ordering by the parsed int keeps 10 after 2.
            return view.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && char.IsDigit(t.name[0])).Select(t => t.name).OrderBy(n => int.Parse(n)).ToArray();
        }

        void ClearLog() { LuaScriptMgr.Instance.DoString("log = {}"); }

        [Fact]
        public void CreateBuildsTheViewItsRenderTextureCamerasAndTouchRectangle()
        {
            var view = MakeList(20);
            var panel = view.GetComponent<UIPanel>();
            Assert.Equal(UIDrawCall.Clipping.None, panel.clipping);
            var renderCam = view.GetComponentInChildren<UICamera>();
            var cam = renderCam.GetComponent<Camera>();
            var target = view.transform.Find("renderTexture").GetComponent<UITexture>();
            Assert.NotNull(cam.targetTexture);
            Assert.Same(cam.targetTexture, target.mainTexture);
            Assert.Equal(400, target.width);
            Assert.Equal(300, target.height);
            Assert.Equal("Unlit/CameraRender", target.shader.name);
            Assert.Equal(1 << LayerMask.NameToLayer("UI"), cam.cullingMask);
            Assert.Equal("touchRaycastCam", renderCam.inputCamera.name);
            // A 400x300 view centred on the 1280x720 screen gives x from 640-200=440 to 840 and y
            // from 360-150=210 to 510.
            Assert.True((new Vector4(440f, 210f, 840f, 510f) - renderCam.raycastRect).magnitude < 0.5f, renderCam.raycastRect.ToString());
            Frame();
            Assert.Equal(20, view.CellCount);
        }

        [Fact]
        public void EachFrameTheVisibleCellsArePlacedUpdatedAndRecycled()
        {
            var view = MakeList(20);
            Frame();
            Assert.Equal(new[] { "0", "1", "2" }, VisibleCells(view));
            Assert.Equal("u0:0,u1:1,u2:2", LuaLog());
            var first = view.transform.Find("0");
            // With a 300-pixel view and 100-pixel cells, cell 0 sits at 150-50=100, cell 1 at 0
            // and cell 2 at -100.
            Assert.Equal(100f, first.localPosition.y);

            // Cleared before the measured steps. The render camera test shows the view counting
            // idle frames from here.
            view.justFrameCount = 0;
            ClearLog();
            view.MoveTo(12, true);
            Frame();
            // A move passed true completes in one frame. The stop callback comes first, then the
            // updates, which reach cell 19.
            Assert.StartsWith("stop,u6:6", LuaLog());
            Assert.Contains("u19:19", LuaLog());
            Assert.Equal(12, view.GetFirstCellIndex());

            ClearLog();
            view.MoveToMax(true);
            Frame();
            // 20 cells with 3 visible give a maximum first index of 20-3=17. No update entries are
            // logged here, only stop and the invisible callbacks for cells 0 to 2.
            Assert.Equal("stop,x0,x1,x2", LuaLog());
            Assert.Equal(17, view.GetFirstCellIndex());
            Assert.DoesNotContain("0", VisibleCells(view));
        }
        [Fact]
        public void ScriptScrollingMovesTheClipOverTimeAndReportsIt()
        {
            // Set before building the list, as in every test that advances time with PassRealTime.
            EngineHost.HostClock = true;
            var view = MakeList(20);
            Frame();
            view.justFrameCount = 0;
            ClearLog();
            // Without true the scroll is animated. The first frame reports scroll but not stop,
            // and after 0.25 seconds the view ends one cell down.
            view.ScrollNext();
            Frame();
            Assert.StartsWith("scroll", LuaLog());
            Assert.DoesNotContain("stop", LuaLog());
            EngineHost.PassRealTime(0.25f);
            Frame();
            Assert.EndsWith("stop", LuaLog());
            Assert.Equal(1, view.GetFirstCellIndex());

            view.MoveTo(6);
            Frame();
            // Stopping partway through an animated move to 6 leaves the first index between 1 and
            // 5 and still reports stop.
            view.ForceToStop(true);
            Assert.EndsWith("stop", LuaLog());
            Assert.InRange(view.GetFirstCellIndex(), 1, 5);

            ClearLog();
            view.MoveToMax(true);
            Frame();
            Assert.Equal(17, view.GetFirstCellIndex());
            view.ScrollPrevious();
            EngineHost.PassRealTime(0.25f);
            Frame();
            Assert.Equal(16, view.GetFirstCellIndex());
            view.MoveToMin(true);
            Frame();
            Assert.Equal(0, view.GetFirstCellIndex());
        }

        [Fact]
        public void DraggingACellMovesTheClipAndReleaseFlingsAndDocks()
        {
            EngineHost.HostClock = true;
            var view = MakeList(20);
            Frame();
            view.justFrameCount = 0;
            ClearLog();
            var cell = view.transform.Find("1").gameObject;
            Assert.NotNull(cell.GetComponent<UIDragScrollView>());
            UICamera.currentTouch = new UICamera.MouseOrTouch { pos = new Vector2(640f, 300f) };
            cell.SendMessage("OnPress", true);
            cell.SendMessage("OnDragStart");
            for (int i = 1; i <= 5; i++)
            {
                // Five drags of 40 pixels make 200 pixels, which is two 100-pixel cells, so cell 2
                // becomes first.
                UICamera.currentTouch.pos = new Vector2(640f, 300f + i * 40f);
                cell.SendMessage("OnDrag", new Vector2(0f, 40f));
                Frame();
            }
            Assert.Equal(2, view.GetFirstCellIndex());
            // Lowered before release. The test then expects the fling, after 0.45 seconds and two
            // frames, to stop beyond cell 2.
            view.ReduceAcce = 0.1f;
            cell.SendMessage("OnDragEnd");
            cell.SendMessage("OnPress", false);
            Assert.EndsWith("release", LuaLog());
            EngineHost.PassRealTime(0.45f);
            Frame();
            Frame();
            Assert.EndsWith("stop", LuaLog());
            Assert.True(view.GetFirstCellIndex() > 2);
            // currentTouch is static, so it is cleared for later tests.
            UICamera.currentTouch = null;
        }

        [Fact]
        public void CellCountSizesDeletionAndUpdatesRelayoutTheRightCells()
        {
            var view = MakeList(20, dic: "Title|UILabel");
            Frame();
            view.ResetCellNum(5);
            Assert.Equal(5, view.CellCount);
            view.SetCellHeight(0, 150);
            ClearLog();
            Frame();
            // The top edge is at 150. Cell 0, now 150 high, is centred at 150-75=75, and cell 1
            // starts at 0, so its centre is 0-50=-50.
            Assert.Equal(75f + 150f - 150f, view.transform.Find("0").localPosition.y);
            Assert.Equal(-50f, view.transform.Find("1").localPosition.y);
            Assert.StartsWith("u0:0", LuaLog());

            // Deleting cell 1 shifts the later cells down by one, so indexes 1 and 2 are updated
            // again.
            view.DeleteCell(1);
            ClearLog();
            Frame();
            Assert.Equal(4, view.CellCount);
            Assert.Equal(new[] { "0", "1", "2" }, VisibleCells(view));
            Assert.Contains("u1:1", LuaLog());
            Assert.Contains("u2:2", LuaLog());

            ClearLog();
            // Only the named index is expected to be refreshed, while UpdateAll then refreshes
            // every visible cell.
            view.UpdateCellIndex(2);
            Frame();
            Assert.Contains("u2:2", LuaLog());
            Assert.DoesNotContain("u1:1", LuaLog());
            ClearLog();
            view.UpdateAll();
            Frame();
            Assert.Contains("u0:0,u1:1,u2:2", LuaLog());

            view.ResetCellNum(5);
            // Uneven heights on the last two cells check that MoveTo still puts cell 3 first.
            view.SetCellHeight(3, 50);
            view.SetCellHeight(4, 300);
            Frame();
            view.MoveTo(3, true);
            Frame();
            Assert.Equal(3, view.GetFirstCellIndex());
        }

        [Fact]
        public void RenderCameraSleepsScreenChangesRebuildAndMaskAndBorderApply()
        {
            var view = MakeList(20, mask: true);
            Frame();
            var mask = new Texture2D(4, 4) { name = "mask" };
            view.SetMaskTexture(mask);
            Assert.Same(mask, view.transform.Find("renderTexture").GetComponent<UITexture>().drawCall.dynamicMaterial.GetTexture("_MaskTex"));
            view.justFrameCount = 0;
            var cam = view.GetComponentInChildren<UICamera>().GetComponent<Camera>();
            // After four idle frames the render camera is expected to be off, and a scroll turns
            // it back on.
            for (int i = 0; i < 4; i++) Frame();
            Assert.False(cam.enabled);
            view.ScrollNext();
            Frame();
            Assert.True(cam.enabled);

            var oldTexture = cam.targetTexture;
            // A new screen size rebuilds the view's render texture and logs the message checked
            // below.
            Screen.width = 1920;
            Screen.height = 1080;
            Frame();
            Assert.True(Logged("AdaptAllScrollView due to screen size changed."));
            Assert.NotSame(oldTexture, cam.targetTexture);

            // After the rebuild the mask shader and the same mask texture are expected back in the
            // material.
            Frame();
            var target = view.transform.Find("renderTexture").GetComponent<UITexture>();
            Assert.Equal("Unlit/CameraRenderMask", target.drawCall.dynamicMaterial.shader.name);
            Assert.Same(mask, target.drawCall.dynamicMaterial.GetTexture("_MaskTex"));
            // Border transparency switches the target to the alpha-blend shader and keeps the four
            // border values.
            view.OpenBorderTransparent(10f, 20f, 0f, 0f);
            Assert.Equal("Unlit/CameraRenderAlphaBlend", target.shader.name);
            Assert.Equal(new Vector4(10f, 20f, 0f, 0f), target.borderTransparent);
        }
    }
}
