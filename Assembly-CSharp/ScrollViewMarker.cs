/*
 * Times a scroll view update between Start and End, which share the static timeStart, so a second
 * Start before End overwrites it. End runs only while WindowMarker.recording is set: it builds a
 * sample with optional UIProfiler detail, adds the sample's duration to a per-name running total
 * in scrollProfiler, and passes the sample to WindowMarker.MarkScrollView for every window still
 * opening.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollViewMarker
{
	public class ScrollViewProfiler
	{
		public double startTime;

		public double endTime;

		public string name;

		public double totalTime;

		public int frame;

		public List<UIProfiler.ProfilerInfo> profilerList = new List<UIProfiler.ProfilerInfo>();
	}

	public static Dictionary<string, ScrollViewProfiler> scrollProfiler = new Dictionary<string, ScrollViewProfiler>();

	public static float timeStart = 0f;

	public static void Start()
	{
		ScrollViewMarker.timeStart = Time.realtimeSinceStartup;
		if (WindowMarker.recordingDetail)
		{
			UIProfiler.Start();
		}
	}

	public static void End(string n)
	{
		if (!WindowMarker.recording)
		{
			return;
		}
		ScrollViewProfiler p = new ScrollViewProfiler();
		p.name = n;
		p.startTime = ScrollViewMarker.timeStart;
		p.endTime = Time.realtimeSinceStartup;
		p.totalTime = p.endTime - p.startTime;
		p.frame = Time.frameCount;
		if (WindowMarker.recordingDetail)
		{
			UIProfiler.Collect(ref p.profilerList);
		}
		ScrollViewProfiler total;
		if (ScrollViewMarker.scrollProfiler.TryGetValue(n, out total))
		{
			total.totalTime += p.totalTime;
		}
		else
		{
			// The stored total is a separate object with no detail list, so later samples only add
			// to its totalTime.
			ScrollViewMarker.scrollProfiler.Add(n, new ScrollViewProfiler { name = n, startTime = p.startTime, endTime = p.endTime, totalTime = p.totalTime, frame = p.frame });
		}
		WindowMarker.MarkScrollView(p);
	}
}
