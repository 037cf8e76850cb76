/*
 * Collects per-frame timings for named code sections. Begin starts a stopwatch for a type and key.
 * End stops it and adds the elapsed milliseconds, plus UIProfiler detail when recordingDetail is
 * set, to the current frame's RealMarkerData. Update, hooked onto UIPanel.profilerUpdate by the
 * first Begin, moves the finished frame into markerDataQueue, keeps at most maxFrameCount frames
 * and opens a new one. Report writes the queue as JSON. Nothing is stored until Update has run
 * once, because Begin and End return while frameMarkerData is null.
 */
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Running totals for one key within one type in one frame.
/// </summary>
public class KeyData
{
	public double total = 0.0;
	public int count = 0;
	public List<UIProfiler.ProfilerInfo> profilerList = new List<UIProfiler.ProfilerInfo>();
}

public class SingleDataPair
{
	public string key;
	public double total = 0.0;
	public int count = 0;
	public List<UIProfiler.ProfilerInfo> singleProfilerList = new List<UIProfiler.ProfilerInfo>();

	public UIProfiler.ProfilerInfo[] ToData()
	{
		return singleProfilerList.ToArray();
	}
}

public class RealSingleData
{
	/// <summary>
	/// Sum of the times of every sample of this type, across all keys.
	/// </summary>
	public double timeUse = 0f;
	public Dictionary<string, KeyData> dicDatas = new Dictionary<string, KeyData>();

	public SingleDataPair[] ToData()
	{
		List<SingleDataPair> dataList = new List<SingleDataPair>();

		Dictionary<string, KeyData>.Enumerator it = dicDatas.GetEnumerator();

		while (it.MoveNext())
		{
			SingleDataPair pData = new SingleDataPair();

			pData.key = it.Current.Key;
			pData.total = it.Current.Value.total;
			pData.count = it.Current.Value.count;
			pData.singleProfilerList.AddRange(it.Current.Value.profilerList);

			dataList.Add(pData);
		}

		return dataList.ToArray();
	}

}

public class RealMarkerData
{
	public int frameCount = -1;
	public Dictionary<string, RealSingleData> dicSingleDatas = new Dictionary<string, RealSingleData>();

	public RealSingleData GetData(int type)
	{
		RealSingleData rt = null;

		// Entries are keyed by the type's integer as a string, so this matches what Add stores for
		// (int)RealType.
		if(dicSingleDatas.TryGetValue(type.ToString(), out rt))
		{
			return rt;
		}
		return null;
	}

	public void Add(RealType type, string key, ref List<UIProfiler.ProfilerInfo> pro, float tm)
	{
		int typeInt = (int)type;

		RealSingleData combin = null;
		if(!dicSingleDatas.TryGetValue(typeInt.ToString(), out combin))
		{
			combin = new RealSingleData();
			dicSingleDatas.Add(typeInt.ToString(), combin);
		}
		combin.timeUse += tm;

		KeyData data = null;
		if(!combin.dicDatas.TryGetValue(key, out data))
		{
			data = new KeyData();
			combin.dicDatas.Add(key, data);
		}
		// Example: two samples for one key taking 1.5 and 2.5 ms give count 2 and total 4.0, and
		// timeUse also grows by 4.0.
		data.count++;
		data.total += tm;
		if(pro != null)
		{
			data.profilerList.AddRange(pro);
		}
	}
}

public class RealMarker
{
	public static bool recording = false;
	public static bool recordingDetail = false;
	static int nowFrame = 0;

	public static Queue<RealMarkerData> markerDataQueue = new Queue<RealMarkerData>();

	static voidDelegate dk;
	static RealType currentType = RealType.Protocal;
	static Stopwatch stopWatch = null;

	static RealMarkerData frameMarkerData = null;

	public static int maxFrameCount = 350;

	static string currentKey = string.Empty;

	[DoNotToLua]
	public static void Update()
	{
		if(recording == false)
			return;

		if(frameMarkerData != null)
		{
			// The finished frame is queued only when it is replaced, so the frame in progress
			// never appears in GetData or Report.
			markerDataQueue.Enqueue(frameMarkerData);
			// With the default of 350, queueing a 351st frame drops the oldest one.
			if(markerDataQueue.Count > maxFrameCount)
			{
				markerDataQueue.Dequeue();
			}
		}
		frameMarkerData = new RealMarkerData();
		frameMarkerData.frameCount = nowFrame;
		++nowFrame;
	}

	//将数据写入本地文件
	public static void Report()
	{
		UIProfiler.unusedStopwatch.Clear();

		string content = JsonHelper.ToJson(markerDataQueue.ToArray());

		// The file is overwritten on each call.
		string filePath = string.Format("{0}/RealTimeReporter.json", Application.persistentDataPath);

		System.IO.File.WriteAllText(filePath, content);		
	}

	public static void Clear()
	{
		markerDataQueue.Clear();
	}

	public static RealMarkerData[] GetData()
	{
		return markerDataQueue.ToArray();
	}

	[DoNotToLua]
	public static void Begin(RealType type, string key)
	{
		if(recording == false)
			return;

		if(UIPanel.profilerUpdate == null)
		{
			UIPanel.profilerUpdate = new voidDelegate(Update);
		}

		if(frameMarkerData == null)
			return;

		if(recordingDetail)
			UIProfiler.Start();
		// Only one timer slot exists, so sections do not nest; a second Begin before End replaces
		// the type, key and stopwatch.
		stopWatch = new Stopwatch();
		stopWatch.Start();
		currentType = type;
		currentKey = key;
	}

	[DoNotToLua]
	public static void End()
	{
		if(recording == false || frameMarkerData == null)
			return;

		stopWatch.Stop();
		
		List<UIProfiler.ProfilerInfo> prolist = null;
		// Detail is collected only while recordingDetail is set, so UIProfiler.Start in Begin and
		// Collect here stay paired for the same section.
		if(recordingDetail)
		{
			prolist = new List<UIProfiler.ProfilerInfo>();
			UIProfiler.Collect(ref prolist);
		}

		if(frameMarkerData != null)
		{
			frameMarkerData.Add(currentType, currentKey, ref prolist, (float)stopWatch.Elapsed.TotalMilliseconds);
		}
	}

}
