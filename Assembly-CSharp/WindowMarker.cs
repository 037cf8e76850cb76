/*
 * Records how long each UI window takes to open, phase by phase, while recording is set. Mark
 * finds or creates a marker per window name and stores a timestamp in WindowState for the given
 * WindowOpenStat. OPEN_WINDOW_BEGIN resets the marker and puts it in unFinishMarker;
 * OPEN_WINDOW_END takes it out and registers the name, so the window's next open goes to a
 * separate "_Again_Open" marker. While a marker is unfinished, the static Mark* methods append
 * panel, network, scroll view and resource samples to it, and AnalysisData writes the markers that
 * have ended to a JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

public class WindowMarker
{
	/// <summary>
	/// Summary row built by GetWindowRankList; the use fields are milliseconds, truncated to whole
	/// numbers.
	/// </summary>
	public class WindowRankInfo
	{
		public string layoutName;

		public int openUse;

		public int scriptCount;

		public int loadUse;

		public int layoutCallbackUse;
	}

	/// <summary>
	/// Checked by Mark, MarkDrawCallMessage, CountObject and the static MarkResInit; MartResLoad,
	/// MarkPanelUpdate, MarkScrollView and MarkNetRecv do not read it.
	/// </summary>
	public static bool recording;

	[DoNotToLua]
	public static bool needAutoStop;

	public static bool recordingDetail;

	/// <summary>
	/// Gates the static MarkResInit; it is set at any window's open begin and cleared at any
	/// window's open end, even while other windows are still unfinished.
	/// </summary>
	[DoNotToLua]
	public static bool startCollectRes;

	[DoNotToLua]
	public int ScriptsCount;

	[DoNotToLua]
	public int decodeFunction;

	/// <summary>
	/// Timestamps in seconds since startup, indexed by (int)WindowOpenStat; 0 means the state has
	/// not been marked since the last open begin.
	/// </summary>
	[DoNotToLua]
	public double[] WindowState = new double[18];

	[DoNotToLua]
	public string layoutName = string.Empty;

	[DoNotToLua]
	public List<ResInitMarker> resMarkerList = new List<ResInitMarker>();

	private ResInitMarker currentResLoadMarker;

	[DoNotToLua]
	public List<UIProfiler.ProfilerInfo> layoutCallbackProfiler = new List<UIProfiler.ProfilerInfo>();

	[DoNotToLua]
	public List<UIProfiler.ProfilerInfo> onDisplayProfiler = new List<UIProfiler.ProfilerInfo>();

	[DoNotToLua]
	public List<PanelMarker> panelUpdateList = new List<PanelMarker>();

	[DoNotToLua]
	public List<NetMarker> netUpdateList = new List<NetMarker>();

	[DoNotToLua]
	public List<ScrollViewMarker.ScrollViewProfiler> scrollViewUpdateList = new List<ScrollViewMarker.ScrollViewProfiler>();

	[DoNotToLua]
	public List<ResLoadMark> resLoadList = new List<ResLoadMark>();

	[DoNotToLua]
	public int drawcallCount;

	[DoNotToLua]
	public int triangleCount;

	[DoNotToLua]
	public int vertCount;

	/// <summary>
	/// Mono heap size in whole megabytes at open begin; integer division truncates, e.g. 52,953,088
	/// bytes gives 50.
	/// </summary>
	[DoNotToLua]
	public double preMonoUseMemory;

	[DoNotToLua]
	public double endMonoUseMemory;

	/// <summary>
	/// Markers between open begin and open end; each broadcast Mark* method adds its sample to all
	/// of them.
	/// </summary>
	[DoNotToLua]
	public static List<WindowMarker> unFinishMarker = new List<WindowMarker>();

	[DoNotToLua]
	public static Dictionary<string, WindowMarker> markerList = new Dictionary<string, WindowMarker>();

	/// <summary>
	/// Every marker GetMarker created, first open or reopen; it is re-sorted at each open end.
	/// </summary>
	[DoNotToLua]
	public static List<WindowMarker> sortedMarkerList = new List<WindowMarker>();

	/// <summary>
	/// Names whose first open finished; GetMarker routes later opens of these names to
	/// againMarketList.
	/// </summary>
	[DoNotToLua]
	public static List<string> againReadMarkList = new List<string>();

	/// <summary>
	/// One reopen marker per name, reused and reset by each later reopen.
	/// </summary>
	[DoNotToLua]
	public static Dictionary<string, WindowMarker> againMarketList = new Dictionary<string, WindowMarker>();

	/// <summary>
	/// Returns the existing marker for n or creates one, registering it in its dictionary and in
	/// sortedMarkerList; names in againReadMarkList use againMarketList.
	/// </summary>
	[DoNotToLua]
	public static WindowMarker GetMarker(string n)
	{
		WindowMarker windowMarker = null;
		if (WindowMarker.againReadMarkList.Contains(n))
		{
			if (WindowMarker.againMarketList.TryGetValue(n, out windowMarker))
			{
				return windowMarker;
			}
			windowMarker = new WindowMarker();
			WindowMarker.againMarketList.Add(n, windowMarker);
			WindowMarker.sortedMarkerList.Add(windowMarker);
			return windowMarker;
		}
		if (WindowMarker.markerList.TryGetValue(n, out windowMarker))
		{
			return windowMarker;
		}
		windowMarker = new WindowMarker();
		WindowMarker.markerList.Add(n, windowMarker);
		WindowMarker.sortedMarkerList.Add(windowMarker);
		return windowMarker;
	}

	public static void AddWhiteList(string layoutName)
	{
		WhiteList.Add(layoutName);
	}

	/// <summary>
	/// Orders markers by total open time, longest first; a marker with a begin but no end has a
	/// negative width and sorts last.
	/// </summary>
	[DoNotToLua]
	public static int Comparison(WindowMarker x, WindowMarker y)
	{
		if (x.width > y.width)
		{
			return -1;
		}
		return x.width < y.width ? 1 : 0;
	}

	/// <summary>
	/// Includes only markers with ON_DISPLAY_END set and converts seconds to whole milliseconds,
	/// e.g. a width of 0.1234567 s gives an openUse of 123.
	/// </summary>
	public static WindowRankInfo[] GetWindowRankList()
	{
		List<WindowRankInfo> rankInfos = new List<WindowRankInfo>();
		foreach (WindowMarker sortedMarker in WindowMarker.sortedMarkerList)
		{
			if (sortedMarker.finished)
			{
				WindowRankInfo windowRankInfo = new WindowRankInfo();
				windowRankInfo.layoutName = sortedMarker.layoutName;
				windowRankInfo.openUse = (int)(sortedMarker.width * 1000.0);
				windowRankInfo.scriptCount = sortedMarker.ScriptsCount;
				windowRankInfo.layoutCallbackUse = (int)(sortedMarker.layoutCallbackUse * 1000.0);
				windowRankInfo.loadUse = (int)((sortedMarker.loadLayoutBundleUse + sortedMarker.loadGameObjectUse + sortedMarker.initWidgetUse + sortedMarker.instantiateLayoutUse) * 1000.0);
				rankInfos.Add(windowRankInfo);
			}
		}
		return rankInfos.ToArray();
	}

	/// <summary>
	/// Sets all static marker state aside and clears it, drops markers without an OPEN_WINDOW_END
	/// timestamp, and writes the rest as JSON to ProfilerReporter.json under persistentDataPath,
	/// replacing any earlier file. It then restores the state, listing finished markers before
	/// unfinished ones.
	/// </summary>
	public static void AnalysisData()
	{
		List<WindowMarker> sortedMarkers = new List<WindowMarker>();
		// Empties the stopwatch pool; ProfilerInfo.Start creates new stopwatches when the pool is
		// empty.
		UIProfiler.unusedStopwatch.Clear();
		sortedMarkers.AddRange(WindowMarker.sortedMarkerList);
		WindowMarker.sortedMarkerList.Clear();
		List<string> againReadMarks = new List<string>();
		againReadMarks.AddRange(WindowMarker.againReadMarkList);
		WindowMarker.againReadMarkList.Clear();
		Dictionary<string, WindowMarker> markers = new Dictionary<string, WindowMarker>();
		Dictionary<string, WindowMarker>.Enumerator markerEnumerator = WindowMarker.markerList.GetEnumerator();
		while (markerEnumerator.MoveNext())
		{
			markers.Add(markerEnumerator.Current.Key, markerEnumerator.Current.Value);
		}
		WindowMarker.markerList.Clear();
		markerEnumerator.Dispose();
		Dictionary<string, WindowMarker>.Enumerator againEnumerator = WindowMarker.againMarketList.GetEnumerator();
		while (againEnumerator.MoveNext())
		{
			// Reopen markers go into the merged dictionary under a suffixed key so they do not
			// collide with first-open entries; the suffix is stripped when restoring below.
			markers.Add(againEnumerator.Current.Key + "_Again_Open", againEnumerator.Current.Value);
			WindowMarker.againReadMarkList.Add(againEnumerator.Current.Key);
		}
		WindowMarker.againMarketList.Clear();
		againEnumerator.Dispose();
		List<WindowMarker> savedUnFinishMarkers = new List<WindowMarker>();
		savedUnFinishMarkers.AddRange(WindowMarker.unFinishMarker);
		WindowMarker.unFinishMarker.Clear();
		List<int> unfinishedIndexes = new List<int>();
		for (int i = 0; i < sortedMarkers.Count; i++)
		{
			WindowMarker windowMarker = sortedMarkers[i];
			// Unfinished here means no OPEN_WINDOW_END timestamp, unlike the finished property,
			// which checks ON_DISPLAY_END.
			if (windowMarker.WindowState[(int)WindowOpenStat.OPEN_WINDOW_END] == 0.0)
			{
				unfinishedIndexes.Add(i);
			}
		}
		List<WindowMarker> unfinishedMarkers = new List<WindowMarker>();
		// Removes from the highest index down so the indexes still to be removed stay valid; the
		// unfinished list therefore ends up in reverse order.
		for (int index = unfinishedIndexes.Count - 1; index >= 0; index--)
		{
			unfinishedMarkers.Add(sortedMarkers[unfinishedIndexes[index]]);
			sortedMarkers.RemoveAt(unfinishedIndexes[index]);
		}
		string path = $"{Application.persistentDataPath}/ProfilerReporter.json";
		string contents = JsonHelper.ToJson(sortedMarkers);
		File.WriteAllText(path, contents);
		WindowMarker.sortedMarkerList.AddRange(sortedMarkers);
		WindowMarker.sortedMarkerList.AddRange(unfinishedMarkers);
		Dictionary<string, WindowMarker>.Enumerator savedEnumerator = markers.GetEnumerator();
		while (savedEnumerator.MoveNext())
		{
			if (savedEnumerator.Current.Key.EndsWith("_Again_Open"))
			{
				WindowMarker.againMarketList.Add(savedEnumerator.Current.Key.Replace("_Again_Open", string.Empty), savedEnumerator.Current.Value);
			}
			else
			{
				WindowMarker.markerList.Add(savedEnumerator.Current.Key, savedEnumerator.Current.Value);
			}
		}
		markers.Clear();
		savedEnumerator.Dispose();
		WindowMarker.unFinishMarker.AddRange(savedUnFinishMarkers);
		WindowMarker.againReadMarkList.AddRange(againReadMarks);
		savedUnFinishMarkers.Clear();
		sortedMarkers.Clear();
	}

	[DoNotToLua]
	public double width
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.OPEN_WINDOW_END], WindowState[(int)WindowOpenStat.OPEN_WINDOW_BEGIN]);
		}
	}

	/// <summary>
	/// Each phase property below is that phase's END timestamp minus its BEGIN timestamp, in
	/// seconds, rounded by GetStandardTime.
	/// </summary>
	[DoNotToLua]
	public double loadLayoutBundleUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.LOAD_LAYOUT_BUNDLE_END], WindowState[(int)WindowOpenStat.LOAD_LAYOUT_BUNDLE_BEGIN]);
		}
	}

	[DoNotToLua]
	public double loadGameObjectUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.LOAD_GAMEOBJECT_END], WindowState[(int)WindowOpenStat.LOAD_GAMEOBJECT_BEGIN]);
		}
	}

	[DoNotToLua]
	public double instantiateLayoutUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.INSTANTIATE_LAYOUT_END], WindowState[(int)WindowOpenStat.INSTANTIATE_LAYOUT_BEGIN]);
		}
	}

	[DoNotToLua]
	public double layoutCallbackUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.LAYOUT_CALLBACK_END], WindowState[(int)WindowOpenStat.LAYOUT_CALLBACK_BEGIN]);
		}
	}

	[DoNotToLua]
	public double loadRelyAtlasBundleUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.LOAD_RELY_ATLAS_BUNDLE_END], WindowState[(int)WindowOpenStat.LOAD_RELY_ATLAS_BUNDLE_BEGIN]);
		}
	}

	[DoNotToLua]
	public double initRelyAtlasUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.INIT_RELY_ATLAS_END], WindowState[(int)WindowOpenStat.INIT_RELY_ATLAS_BEGIN]);
		}
	}

	[DoNotToLua]
	public double initWidgetUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.INIT_WIDGET_END], WindowState[(int)WindowOpenStat.INIT_WIDGET_BEGIN]);
		}
	}

	[DoNotToLua]
	public double onDisplayUse
	{
		get
		{
			return GetStandardTime(WindowState[(int)WindowOpenStat.ON_DISPLAY_END], WindowState[(int)WindowOpenStat.ON_DISPLAY_BEGIN]);
		}
	}

	[DoNotToLua]
	public bool finished
	{
		get
		{
			return WindowState[(int)WindowOpenStat.ON_DISPLAY_END] > 0.0;
		}
	}

	/// <summary>
	/// Stores tm under st, widening the float to a double, and runs the side effects tied to
	/// certain states.
	/// </summary>
	private void MarkState(WindowOpenStat st, float tm)
	{
		if (st == WindowOpenStat.OPEN_WINDOW_BEGIN)
		{
			layoutCallbackProfiler.Clear();
			onDisplayProfiler.Clear();
			netUpdateList.Clear();
			panelUpdateList.Clear();
			scrollViewUpdateList.Clear();
			resMarkerList.Clear();
			resLoadList.Clear();
			WindowState = new double[18];
			WindowMarker.unFinishMarker.Add(this);
			WindowMarker.startCollectRes = true;
			if (UIHelper.UIUseAsynDecode)
			{
				decodeFunction = 1;
			}
			preMonoUseMemory = Profiler.GetMonoUsedSizeLong() / 1024 / 1024;
			WindowMarker.needAutoStop = true;
		}
		WindowState[(int)st] = tm;
		// UIProfiler.Start replaces its sample table, so only samples taken inside this phase end
		// up in the marker.
		if (st == WindowOpenStat.LAYOUT_CALLBACK_BEGIN || st == WindowOpenStat.ON_DISPLAY_BEGIN)
		{
			UIProfiler.Start();
		}
		if (st == WindowOpenStat.LAYOUT_CALLBACK_END)
		{
			// Collect moves the samples, slowest first, into this marker's list and stops
			// collecting.
			UIProfiler.Collect(ref layoutCallbackProfiler);
		}
		if (st == WindowOpenStat.ON_DISPLAY_END)
		{
			UIProfiler.Collect(ref onDisplayProfiler);
			endMonoUseMemory = Profiler.GetMonoUsedSize() / 1024 / 1024;
		}
		if (st == WindowOpenStat.OPEN_WINDOW_END)
		{
			// Sorts the shared list of all markers by width; panels go latest start first, network
			// and resource loads longest first, and scroll views keep arrival order.
			WindowMarker.sortedMarkerList.Sort(Comparison);
			panelUpdateList.Sort(PanelMarker.Comparison);
			netUpdateList.Sort(NetMarker.Comparison);
			resLoadList.Sort(ResLoadMark.Comparison);
			WindowMarker.unFinishMarker.Remove(this);
			// Only a first open registers its name, so the next Mark for that name routes to a
			// reopen marker; reopen names carry the suffix and are skipped.
			if (!layoutName.EndsWith("_Again_Open"))
			{
				WindowMarker.againReadMarkList.Add(layoutName);
			}
			WindowMarker.startCollectRes = false;
			WindowMarker.needAutoStop = false;
		}
	}

	/// <summary>
	/// INIT_BEGIN starts a new record and makes it current; any other state closes the current
	/// record only if its name matches n. A second begin before the end replaces the current
	/// record, so the earlier record keeps an initEndTime of -1.
	/// </summary>
	[DoNotToLua]
	public void MarkResInit(string n, ResStat s, float t, int width, int height)
	{
		if (s == ResStat.INIT_BEGIN)
		{
			currentResLoadMarker = new ResInitMarker();
			currentResLoadMarker.resName = n;
			currentResLoadMarker.initStartTime = t;
			currentResLoadMarker.width = width;
			currentResLoadMarker.height = height;
			resMarkerList.Add(currentResLoadMarker);
		}
		else if (currentResLoadMarker != null && currentResLoadMarker.resName == n)
		{
			currentResLoadMarker.initEndTime = t;
			currentResLoadMarker = null;
		}
	}

	/// <summary>
	/// Overwrites the counts with the values from the latest call, and may create a marker through
	/// GetMarker.
	/// </summary>
	[DoNotToLua]
	public static void MarkDrawCallMessage(string windowName, int drawcalls, int trianglles, int verts)
	{
		if (!WindowMarker.recording || WhiteList.Contain(windowName) || WindowMarker.disabledMarkers.Contains(windowName))
		{
			return;
		}
		WindowMarker windowMarker = WindowMarker.GetMarker(windowName);
		windowMarker.drawcallCount = drawcalls;
		windowMarker.triangleCount = trianglles;
		windowMarker.vertCount = verts;
	}

	[DoNotToLua]
	public static void MarkResInit(string atlasName, ResStat st, int width, int height)
	{
		if (!WindowMarker.recording || !WindowMarker.startCollectRes)
		{
			return;
		}
		for (int i = 0; i < WindowMarker.unFinishMarker.Count; i++)
		{
			WindowMarker.unFinishMarker[i].MarkResInit(atlasName, st, Time.realtimeSinceStartup, width, height);
		}
	}

	[DoNotToLua]
	public static void MartResLoad(string resName, float startTime, float endTime)
	{
		for (int i = 0; i < WindowMarker.unFinishMarker.Count; i++)
		{
			ResLoadMark resLoadMark = new ResLoadMark();
			resLoadMark.resName = resName;
			resLoadMark.startTime = startTime;
			resLoadMark.endTime = endTime;
			WindowMarker.unFinishMarker[i].resLoadList.Add(resLoadMark);
		}
	}

	[DoNotToLua]
	public static void MarkPanelUpdate(float s, float e)
	{
		for (int i = 0; i < WindowMarker.unFinishMarker.Count; i++)
		{
			PanelMarker panelMarker = new PanelMarker();
			panelMarker.startTime = s;
			panelMarker.endTime = e;
			panelMarker.frame = Time.frameCount;
			WindowMarker.unFinishMarker[i].panelUpdateList.Add(panelMarker);
		}
	}

	/// <summary>
	/// Every unfinished marker gets the same sample object, so a change to it shows in all of them.
	/// </summary>
	[DoNotToLua]
	public static void MarkScrollView(ScrollViewMarker.ScrollViewProfiler p)
	{
		for (int i = 0; i < WindowMarker.unFinishMarker.Count; i++)
		{
			WindowMarker windowMarker = WindowMarker.unFinishMarker[i];
			windowMarker.scrollViewUpdateList.Add(p);
		}
	}

	[DoNotToLua]
	public static void MarkNetRecv(string netid, float s, float e)
	{
		for (int i = 0; i < WindowMarker.unFinishMarker.Count; i++)
		{
			NetMarker netMarker = new NetMarker();
			netMarker.label = netid;
			netMarker.startTime = s;
			netMarker.endTime = e;
			WindowMarker.unFinishMarker[i].netUpdateList.Add(netMarker);
		}
	}

	/// <summary>
	/// Turning a window off adds it to disabledMarkers, which Mark, MarkDrawCallMessage and
	/// CountObject check; repeated calls still leave one entry.
	/// </summary>
	[DoNotToLua]
	public static void EnableMarker(string windowName, bool actived)
	{
		if (actived)
		{
			WindowMarker.disabledMarkers.Remove(windowName);
		}
		else
		{
			WindowMarker.disabledMarkers.Add(windowName);
		}
	}

	private static HashSet<string> disabledMarkers = new HashSet<string>();

	[DoNotToLua]
	public static void Mark(string windowName, WindowOpenStat st)
	{
		if (!WindowMarker.recording || WhiteList.Contain(windowName) || WindowMarker.disabledMarkers.Contains(windowName))
		{
			return;
		}
		WindowMarker windowMarker = WindowMarker.GetMarker(windowName);
		// A marker held in againMarketList gets the suffixed name, which MarkState checks at open
		// end and GetWindowRankList reports.
		windowMarker.layoutName = WindowMarker.againMarketList.ContainsValue(windowMarker) ? windowName + "_Again_Open" : windowName;
		windowMarker.MarkState(st, Time.realtimeSinceStartup);
	}

	[DoNotToLua]
	public static void CountObject(string windowName, GameObject o)
	{
		if (!WindowMarker.recording || o == null || WhiteList.Contain(windowName) || WindowMarker.disabledMarkers.Contains(windowName))
		{
			return;
		}
		// Counts MonoBehaviours on o and all its children, inactive ones included, replacing any
		// earlier count.
		WindowMarker.GetMarker(windowName).ScriptsCount = o.GetComponentsInChildren<MonoBehaviour>(true).Length;
	}

	/// <summary>
	/// Subtracts, then rounds to 8 decimals through a string round trip that uses the current
	/// culture both ways; e.g. 1.2345678912 minus 1.0 gives "0.23456789". An unmarked end of 0
	/// gives a negative result.
	/// </summary>
	[DoNotToLua]
	private static double GetStandardTime(double endtime, double starttime)
	{
		double elapsed = endtime - starttime;
		string s = elapsed.ToString("f8");
		return double.Parse(s);
	}
}
