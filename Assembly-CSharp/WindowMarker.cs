using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

public class WindowMarker
{
	public class WindowRankInfo
	{
		public string layoutName;

		public int openUse;

		public int scriptCount;

		public int loadUse;

		public int layoutCallbackUse;
	}

	public static bool recording;

	[DoNotToLua]
	public static bool needAutoStop;

	public static bool recordingDetail;

	[DoNotToLua]
	public static bool startCollectRes;

	[DoNotToLua]
	public int ScriptsCount;

	[DoNotToLua]
	public int decodeFunction;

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

	[DoNotToLua]
	public double preMonoUseMemory;

	[DoNotToLua]
	public double endMonoUseMemory;

	[DoNotToLua]
	public static List<WindowMarker> unFinishMarker = new List<WindowMarker>();

	[DoNotToLua]
	public static Dictionary<string, WindowMarker> markerList = new Dictionary<string, WindowMarker>();

	[DoNotToLua]
	public static List<WindowMarker> sortedMarkerList = new List<WindowMarker>();

	[DoNotToLua]
	public static List<string> againReadMarkList = new List<string>();

	[DoNotToLua]
	public static Dictionary<string, WindowMarker> againMarketList = new Dictionary<string, WindowMarker>();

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

	[DoNotToLua]
	public static int Comparison(WindowMarker x, WindowMarker y)
	{
		if (x.width > y.width)
		{
			return -1;
		}
		return x.width < y.width ? 1 : 0;
	}

	public static WindowRankInfo[] GetWindowRankList()
	{
		List<WindowRankInfo> list = new List<WindowRankInfo>();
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
				list.Add(windowRankInfo);
			}
		}
		return list.ToArray();
	}

	public static void AnalysisData()
	{
		List<WindowMarker> list = new List<WindowMarker>();
		UIProfiler.unusedStopwatch.Clear();
		list.AddRange(WindowMarker.sortedMarkerList);
		WindowMarker.sortedMarkerList.Clear();
		List<string> list2 = new List<string>();
		list2.AddRange(WindowMarker.againReadMarkList);
		WindowMarker.againReadMarkList.Clear();
		Dictionary<string, WindowMarker> dictionary = new Dictionary<string, WindowMarker>();
		Dictionary<string, WindowMarker>.Enumerator enumerator = WindowMarker.markerList.GetEnumerator();
		while (enumerator.MoveNext())
		{
			dictionary.Add(enumerator.Current.Key, enumerator.Current.Value);
		}
		WindowMarker.markerList.Clear();
		enumerator.Dispose();
		Dictionary<string, WindowMarker>.Enumerator enumerator2 = WindowMarker.againMarketList.GetEnumerator();
		while (enumerator2.MoveNext())
		{
			dictionary.Add(enumerator2.Current.Key + "_Again_Open", enumerator2.Current.Value);
			WindowMarker.againReadMarkList.Add(enumerator2.Current.Key);
		}
		WindowMarker.againMarketList.Clear();
		enumerator2.Dispose();
		List<WindowMarker> list3 = new List<WindowMarker>();
		list3.AddRange(WindowMarker.unFinishMarker);
		WindowMarker.unFinishMarker.Clear();
		List<int> list4 = new List<int>();
		for (int i = 0; i < list.Count; i++)
		{
			WindowMarker windowMarker = list[i];
			if (windowMarker.WindowState[17] == 0.0)
			{
				list4.Add(i);
			}
		}
		List<WindowMarker> list5 = new List<WindowMarker>();
		for (int num = list4.Count - 1; num >= 0; num--)
		{
			list5.Add(list[list4[num]]);
			list.RemoveAt(list4[num]);
		}
		string path = $"{Application.persistentDataPath}/ProfilerReporter.json";
		string contents = JsonHelper.ToJson(list);
		File.WriteAllText(path, contents);
		WindowMarker.sortedMarkerList.AddRange(list);
		WindowMarker.sortedMarkerList.AddRange(list5);
		Dictionary<string, WindowMarker>.Enumerator enumerator3 = dictionary.GetEnumerator();
		while (enumerator3.MoveNext())
		{
			if (enumerator3.Current.Key.EndsWith("_Again_Open"))
			{
				WindowMarker.againMarketList.Add(enumerator3.Current.Key.Replace("_Again_Open", string.Empty), enumerator3.Current.Value);
			}
			else
			{
				WindowMarker.markerList.Add(enumerator3.Current.Key, enumerator3.Current.Value);
			}
		}
		dictionary.Clear();
		enumerator3.Dispose();
		WindowMarker.unFinishMarker.AddRange(list3);
		WindowMarker.againReadMarkList.AddRange(list2);
		list3.Clear();
		list.Clear();
	}

	[DoNotToLua]
	public double width
	{
		get
		{
			return GetStandardTime(WindowState[17], WindowState[0]);
		}
	}

	[DoNotToLua]
	public double loadLayoutBundleUse
	{
		get
		{
			return GetStandardTime(WindowState[2], WindowState[1]);
		}
	}

	[DoNotToLua]
	public double loadGameObjectUse
	{
		get
		{
			return GetStandardTime(WindowState[4], WindowState[3]);
		}
	}

	[DoNotToLua]
	public double instantiateLayoutUse
	{
		get
		{
			return GetStandardTime(WindowState[6], WindowState[5]);
		}
	}

	[DoNotToLua]
	public double layoutCallbackUse
	{
		get
		{
			return GetStandardTime(WindowState[8], WindowState[7]);
		}
	}

	[DoNotToLua]
	public double loadRelyAtlasBundleUse
	{
		get
		{
			return GetStandardTime(WindowState[10], WindowState[9]);
		}
	}

	[DoNotToLua]
	public double initRelyAtlasUse
	{
		get
		{
			return GetStandardTime(WindowState[12], WindowState[11]);
		}
	}

	[DoNotToLua]
	public double initWidgetUse
	{
		get
		{
			return GetStandardTime(WindowState[14], WindowState[13]);
		}
	}

	[DoNotToLua]
	public double onDisplayUse
	{
		get
		{
			return GetStandardTime(WindowState[16], WindowState[15]);
		}
	}

	[DoNotToLua]
	public bool finished
	{
		get
		{
			return WindowState[16] > 0.0;
		}
	}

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
		if (st == WindowOpenStat.LAYOUT_CALLBACK_BEGIN || st == WindowOpenStat.ON_DISPLAY_BEGIN)
		{
			UIProfiler.Start();
		}
		if (st == WindowOpenStat.LAYOUT_CALLBACK_END)
		{
			UIProfiler.Collect(ref layoutCallbackProfiler);
		}
		if (st == WindowOpenStat.ON_DISPLAY_END)
		{
			UIProfiler.Collect(ref onDisplayProfiler);
			endMonoUseMemory = Profiler.GetMonoUsedSize() / 1024 / 1024;
		}
		if (st == WindowOpenStat.OPEN_WINDOW_END)
		{
			WindowMarker.sortedMarkerList.Sort(Comparison);
			panelUpdateList.Sort(PanelMarker.Comparison);
			netUpdateList.Sort(NetMarker.Comparison);
			resLoadList.Sort(ResLoadMark.Comparison);
			WindowMarker.unFinishMarker.Remove(this);
			if (!layoutName.EndsWith("_Again_Open"))
			{
				WindowMarker.againReadMarkList.Add(layoutName);
			}
			WindowMarker.startCollectRes = false;
			WindowMarker.needAutoStop = false;
		}
	}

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
		WindowMarker.GetMarker(windowName).ScriptsCount = o.GetComponentsInChildren<MonoBehaviour>(true).Length;
	}

	[DoNotToLua]
	private static double GetStandardTime(double endtime, double starttime)
	{
		double num = endtime - starttime;
		string s = num.ToString("f8");
		return double.Parse(s);
	}
}
