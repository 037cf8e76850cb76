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
	}

	public static void End(string n)
	{
	}
}
