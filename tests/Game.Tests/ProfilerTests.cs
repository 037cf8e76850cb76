/*
 * Tests the game's profiling recorders: the UIProfiler sample stack, the per-window WindowMarker
 * recorder with its rank list and JSON report, the per-frame RealMarker ring, the sort comparisons
 * and ProfilerHelper. These recorders keep static state, so each test starts from emptied
 * WindowMarker lists with window recording on. Dispose then switches the recorders off and unhooks
 * the panel update again. Results are read through public fields and through JSON files written
 * under Application.persistentDataPath.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProfilerTests : Scene
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this resets the static collections
        /// before each one; without it, counts such as markerList or unFinishMarker would carry
        /// entries over from earlier tests.
        /// </summary>
        public ProfilerTests()
        {
            WindowMarker.markerList.Clear();
            WindowMarker.sortedMarkerList.Clear();
            WindowMarker.unFinishMarker.Clear();
            WindowMarker.againReadMarkList.Clear();
            WindowMarker.againMarketList.Clear();
            ScrollViewMarker.scrollProfiler.Clear();
            WindowMarker.recording = true;
        }

        /// <summary>
        /// RealMarker.Begin installs UIPanel.profilerUpdate, as the real-time test asserts, so
        /// nulling it here keeps later frames from feeding a recorder that belongs to a finished
        /// test.
        /// </summary>
        public override void Dispose()
        {
            WindowMarker.recording = false;
            WindowMarker.recordingDetail = false;
            RealMarker.recording = false;
            RealMarker.Clear();
            UIPanel.profilerUpdate = null;
            base.Dispose();
        }

        /// <summary>
        /// Sleeping gives a timed sample a minimum real duration, so tests can assert lower bounds,
        /// such as at least 9 for two 5 ms sleeps, which leaves slack for timer rounding.
        /// </summary>
        static void Busy(int ms) { System.Threading.Thread.Sleep(ms); }

        [Fact]
        public void StopwatchSamplesNestAndAddUp()
        {
            // Begin pushes a named sample, End pops it, and current is the top of the stack, so
            // the title checks follow the nesting.
            UIProfiler.Start();
            UIProfiler.Begin("outer");
            UIProfiler.Begin("inner");
            Busy(5);
            Assert.Equal("inner", UIProfiler.current.Title);
            UIProfiler.End();
            Assert.Equal("outer", UIProfiler.current.Title);
            // BeginSample with the title "inner" adds to the same entry as the earlier Begin,
            // which is why UseCount is 2 and cpuUsed sums both sleeps; outer encloses both, so its
            // time is at least as large.
            UIProfiler.BeginSample("inner");
            Busy(5);
            UIProfiler.EndSample();
            UIProfiler.End();
            Assert.Null(UIProfiler.current);
            var samples = new List<UIProfiler.ProfilerInfo>();
            // Collect lists entries in order of first appearance, outer before inner.
            UIProfiler.Collect(ref samples);
            Assert.Equal(new[] { "outer", "inner" }, samples.Select(s => s.Title));
            var inner = samples[1];
            Assert.Equal(2, inner.UseCount);
            Assert.True(inner.cpuUsed >= 9.0);
            Assert.True(samples[0].cpuUsed >= inner.cpuUsed);

            // Once Collect has run, Begin opens nothing and current stays null.
            UIProfiler.Begin("ignored");
            Assert.Null(UIProfiler.current);
        }

        /// <summary>
        /// Replays one complete window open in order: the opening mark, a layout callback wrapping
        /// a UIProfiler sample, resource init, load, panel update, network receive, scroll view,
        /// draw calls, object count, display, and the closing mark. Every call in between attaches
        /// to the marker created by OPEN_WINDOW_BEGIN, and OPEN_WINDOW_END marks it finished. The
        /// marker is fetched right after the opening mark so the caller holds the same instance.
        /// </summary>
        WindowMarker OpenWindow(string name)
        {
            WindowMarker.Mark(name, WindowOpenStat.OPEN_WINDOW_BEGIN);
            var marker = WindowMarker.GetMarker(name);
            WindowMarker.Mark(name, WindowOpenStat.LAYOUT_CALLBACK_BEGIN);
            UIProfiler.Begin("layout");
            UIProfiler.End();
            WindowMarker.Mark(name, WindowOpenStat.LAYOUT_CALLBACK_END);
            // INIT_BEGIN and INIT_END with the same name pair into one resource entry that keeps
            // width 64 and ordered start and end times.
            WindowMarker.MarkResInit("common", ResStat.INIT_BEGIN, 64, 32);
            WindowMarker.MarkResInit("common", ResStat.INIT_END, 64, 32);
            WindowMarker.MartResLoad("ui/" + name, 1f, 1.5f);
            WindowMarker.MarkPanelUpdate(2f, 2.1f);
            WindowMarker.MarkNetRecv("login", 3f, 3.2f);
            // One ScrollViewMarker Start/End pair lands both in scrollProfiler under "list" and in
            // the open window's scrollViewUpdateList.
            ScrollViewMarker.Start();
            ScrollViewMarker.End("list");
            WindowMarker.MarkDrawCallMessage(name, 12, 300, 600);
            // The test expects ScriptsCount 2 from this object, which carries a UIWidget and a
            // disabled ScrollUVHelper.
            var ui = new GameObject(name);
            ui.AddComponent<UIWidget>();
            ui.AddComponent<ScrollUVHelper>().enabled = false;
            WindowMarker.CountObject(name, ui);
            WindowMarker.Mark(name, WindowOpenStat.ON_DISPLAY_BEGIN);
            // The short sleep between display begin and end gives the window a measurable width,
            // which the test checks against 0.001.
            Busy(2);
            WindowMarker.Mark(name, WindowOpenStat.ON_DISPLAY_END);
            WindowMarker.Mark(name, WindowOpenStat.OPEN_WINDOW_END);
            return marker;
        }

        [Fact]
        public void WindowOpeningRecordsItsStepsLoadsAndUpdatesAndRanks()
        {
            var bag = OpenWindow("bag");
            Assert.True(bag.finished);
            Assert.True(bag.width > 0.001);
            Assert.Equal("layout", bag.layoutCallbackProfiler.Single().Title);
            var res = bag.resMarkerList.Single();
            Assert.Equal("common", res.resName);
            Assert.Equal(64, res.width);
            Assert.True(res.initEndTime >= res.initStartTime && res.initStartTime > 0);
            Assert.Equal("ui/bag", bag.resLoadList.Single().resName);
            Assert.Equal(2.0, bag.panelUpdateList.Single().startTime, 3);
            Assert.Equal("login", bag.netUpdateList.Single().label);
            Assert.Equal("list", bag.scrollViewUpdateList.Single().name);
            Assert.Equal(12, bag.drawcallCount);
            Assert.Equal(2, bag.ScriptsCount);
            Assert.Empty(WindowMarker.unFinishMarker);

            // Reopening the same name leaves the first marker and its scroll entry unchanged. It
            // puts a new scroll object under "list" and returns a separate marker whose layoutName
            // is "bag_Again_Open".
            var scroll = bag.scrollViewUpdateList.Single();
            double scrolled = scroll.totalTime;
            var again = OpenWindow("bag");
            Assert.Equal(scrolled, scroll.totalTime);
            Assert.NotSame(ScrollViewMarker.scrollProfiler["list"], scroll);
            Assert.NotSame(bag, again);
            Assert.Equal("bag_Again_Open", again.layoutName);

            // A white-listed name is never recorded. EnableMarker(false) makes Mark,
            // MarkDrawCallMessage and CountObject skip that name until it is enabled again.
            WindowMarker.AddWhiteList("debug");
            WindowMarker.Mark("debug", WindowOpenStat.OPEN_WINDOW_BEGIN);
            Assert.False(WindowMarker.markerList.ContainsKey("debug"));
            Assert.True(WhiteList.Contain("debug"));
            WindowMarker.EnableMarker("shop", false);
            WindowMarker.Mark("shop", WindowOpenStat.OPEN_WINDOW_BEGIN);
            WindowMarker.MarkDrawCallMessage("shop", 1, 2, 3);
            WindowMarker.CountObject("shop", new GameObject("shop"));
            Assert.False(WindowMarker.markerList.ContainsKey("shop"));
            WindowMarker.EnableMarker("shop", true);
            OpenWindow("shop");

            // Three opens completed (bag, its reopen and shop), so the rank list has three
            // entries.
            var rank = WindowMarker.GetWindowRankList();
            Assert.Equal(3, rank.Length);
            Assert.Contains(rank, r => r.layoutName == "bag" && r.scriptCount == 2);

            // "rank" is opened but never ended. AnalysisData therefore writes only the three
            // finished windows to the report, while sortedMarkerList holds all four and the open
            // one stays in unFinishMarker.
            WindowMarker.Mark("rank", WindowOpenStat.OPEN_WINDOW_BEGIN);
            WindowMarker.AnalysisData();
            var path = Path.Combine(Application.persistentDataPath, "ProfilerReporter.json");
            var report = (LitJson.JsonData)JsonHelper.ToObject(File.ReadAllText(path));
            Assert.Equal(3, report.Count);
            Assert.Contains(Enumerable.Range(0, 3), i => (string)report[i]["layoutName"] == "shop");
            Assert.Equal(12, (int)report[0]["drawcallCount"]);
            Assert.Equal(4, WindowMarker.sortedMarkerList.Count);
            Assert.Single(WindowMarker.unFinishMarker);
        }

        [Fact]
        public void RealTimeRecorderFillsTheFrameRingAndReports()
        {
            MakeUIRoot();
            // RealMarker groups samples by frame; after two frames GetData holds one frame whose
            // protocol slot has two entries, login and move.
            RealMarker.recording = true;
            RealMarker.Begin(RealType.Protocal, "login");
            Assert.NotNull(UIPanel.profilerUpdate);
            EngineHost.RunFrame();
            RealMarker.Begin(RealType.Protocal, "login");
            Busy(2);
            RealMarker.End();
            RealMarker.Begin(RealType.Protocal, "move");
            RealMarker.End();
            EngineHost.RunFrame();
            var frames = RealMarker.GetData();
            Assert.Single(frames);
            var protocol = frames[0].GetData((int)RealType.Protocal);
            Assert.Equal(2, protocol.ToData().Length);
            Assert.True(protocol.dicDatas["login"].total >= 2.0);

            // After 360 more frames the ring keeps only 350, and Report writes one JSON entry for
            // each kept frame.
            EngineHost.RunFrames(360);
            Assert.Equal(350, RealMarker.GetData().Length);
            RealMarker.Report();
            var report = (LitJson.JsonData)JsonHelper.ToObject(File.ReadAllText(Path.Combine(Application.persistentDataPath, "RealTimeReporter.json")));
            Assert.Equal(350, report.Count);
            RealMarker.Clear();
            Assert.Empty(RealMarker.GetData());
        }

        [Fact]
        public void ComparisonsOrderTheListsAsTheirCallersSortThem()
        {
            // Every comparison puts the larger value first. Panels sort by startTime, samples by
            // cpuUsed, and windows by the value in WindowState slot 17. For nets and loads, the
            // entry that ends later and runs longer comes first.
            var panels = new List<PanelMarker> { new PanelMarker { startTime = 1 }, new PanelMarker { startTime = 3 }, new PanelMarker { startTime = 2 } };
            panels.Sort(PanelMarker.Comparison);
            Assert.Equal(new[] { 3.0, 2.0, 1.0 }, panels.Select(p => p.startTime));
            var nets = new List<NetMarker> { new NetMarker { startTime = 0, endTime = 1, label = "a" }, new NetMarker { startTime = 5, endTime = 9, label = "b" } };
            nets.Sort(NetMarker.Comparison);
            Assert.Equal("b", nets[0].label);
            var loads = new List<ResLoadMark> { new ResLoadMark { startTime = 0, endTime = 1, resName = "a" }, new ResLoadMark { startTime = 0, endTime = 2, resName = "b" } };
            loads.Sort(ResLoadMark.Comparison);
            Assert.Equal("b", loads[0].resName);
            var samples = new List<UIProfiler.ProfilerInfo> { new UIProfiler.ProfilerInfo { cpuUsed = 1, Title = "a" }, new UIProfiler.ProfilerInfo { cpuUsed = 4, Title = "b" } };
            samples.Sort(UIProfiler.ProfilerInfo.Comparison);
            Assert.Equal("b", samples[0].Title);
            var quick = new WindowMarker();
            quick.WindowState[17] = 1;
            var slow = new WindowMarker();
            slow.WindowState[17] = 5;
            var windows = new List<WindowMarker> { quick, slow };
            windows.Sort(WindowMarker.Comparison);
            Assert.Same(slow, windows[0]);
        }

        [Fact]
        public void ProfilerHelperPrintsTheSwitchesAndSetsTheLuaFlag()
        {
            // In this build both switches are logged as closed. SetLuaProfiler sets the Lua global
            // OPEN_PROFILER_SAMPLE to true and logs that it did so.
            ProfilerHelper.PrintQDPROFILERStatus();
            Assert.True(Logged("QD_PROFILER is closed."));
            Assert.True(Logged("ENABLE_PROFILER is closed."));
            StartLua("");
            ProfilerHelper.SetLuaProfiler();
            Assert.Equal(true, LuaScriptMgr.Instance.lua["OPEN_PROFILER_SAMPLE"]);
            Assert.True(Logged("OPEN LUA PROFILER SAMPLE"));
        }
    }
}
