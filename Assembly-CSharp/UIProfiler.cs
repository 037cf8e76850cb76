/*
 * Measures nested named code sections. Begin pushes a new ProfilerInfo onto a linked stack headed
 * by current and starts a pooled Stopwatch; End stops the head and pops back to its prev. Stopped
 * samples merge by title into profilerInfo: the first sample of a title becomes the entry, and
 * later ones add their time and count to it. Start resets the table and turns collecting on;
 * Collect turns it off and moves the entries, slowest first, into the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class UIProfiler
{
	public class ProfilerInfo
	{
		private Stopwatch sw;

		private double timeUse;

		private int countUse;

		private ProfilerInfo prev;

		private ProfilerInfo next;

		private string mTitle = string.Empty;

		[DoNotToLua]
		public static ProfilerInfo Get(string n)
		{
			ProfilerInfo profilerInfo = new ProfilerInfo();
			profilerInfo.Title = n;
			profilerInfo.prev = UIProfiler.current;
			if (UIProfiler.current != null)
			{
				UIProfiler.current.next = profilerInfo;
			}
			UIProfiler.current = profilerInfo;
			return profilerInfo;
		}

		[DoNotProfiler]
		public double cpuUsed
		{
			get
			{
				return timeUse;
			}
			set
			{
				timeUse = value;
			}
		}

		[DoNotToLua]
		public void Start()
		{
			// Reuses the last pooled Stopwatch when one is free; Stop returns it to the pool.
			if (UIProfiler.unusedStopwatch.Count > 0)
			{
				sw = UIProfiler.unusedStopwatch[UIProfiler.unusedStopwatch.Count - 1];
				UIProfiler.unusedStopwatch.RemoveAt(UIProfiler.unusedStopwatch.Count - 1);
			}
			else
			{
				sw = new Stopwatch();
			}
			sw.Reset();
			sw.Start();
		}

		[DoNotToLua]
		public void Stop()
		{
			sw.Stop();
			// Reads prev before it is cleared below, and relies on the stopped sample being the
			// stack head, as End arranges. Example: Begin A, Begin B, End, End leaves current at A
			// and then at null.
			UIProfiler.current = UIProfiler.current.prev;
			timeUse += sw.Elapsed.TotalMilliseconds;
			countUse++;
			next = null;
			prev = null;
			if (UIProfiler.profilerInfo.TryGetValue(mTitle, out ProfilerInfo value))
			{
				value.timeUse += timeUse;
				value.countUse += countUse;
			}
			else
			{
				UIProfiler.profilerInfo.Add(mTitle, this);
			}
			UIProfiler.unusedStopwatch.Add(sw);
			sw = null;
		}

		[DoNotProfiler]
		public int UseCount
		{
			get
			{
				return countUse;
			}
			set
			{
				countUse = value;
			}
		}

		[DoNotProfiler]
		public string Title
		{
			get
			{
				return mTitle;
			}
			set
			{
				mTitle = value;
			}
		}

		[DoNotToLua]
		public static int Comparison(ProfilerInfo x, ProfilerInfo y)
		{
			if (x.cpuUsed > y.cpuUsed)
			{
				return -1;
			}
			return x.cpuUsed < y.cpuUsed ? 1 : 0;
		}
	}

	[DoNotToLua]
	public static List<Stopwatch> unusedStopwatch = new List<Stopwatch>();

	[DoNotToLua]
	public static Dictionary<string, ProfilerInfo> profilerInfo = new Dictionary<string, ProfilerInfo>();

	[DoNotToLua]
	public static ProfilerInfo current = null;

	[DoNotToLua]
	public static bool Collectting = false;

	[DoNotToLua]
	public static void Start()
	{
		UIProfiler.profilerInfo = new Dictionary<string, ProfilerInfo>();
		UIProfiler.current = null;
		UIProfiler.Collectting = true;
	}

	/// <summary>
	/// Calls to this method and to EndSample are dropped at compile time unless ENABLE_PROFILER is
	/// defined; Begin and End carry no such condition.
	/// </summary>
	[DoNotProfiler]
	[Conditional("ENABLE_PROFILER")]
	public static void BeginSample(string msg)
	{
		Begin(msg);
	}

	[DoNotProfiler]
	[Conditional("ENABLE_PROFILER")]
	public static void EndSample()
	{
		End();
	}

	[DoNotProfiler]
	public static void Begin(string s)
	{
		if (!UIProfiler.Collectting)
		{
			return;
		}
		ProfilerInfo.Get(s).Start();
	}

	[DoNotProfiler]
	public static void End()
	{
		if (!UIProfiler.Collectting || UIProfiler.current == null)
		{
			return;
		}
		UIProfiler.current.Stop();
	}

	[DoNotToLua]
	public static void Collect(ref List<ProfilerInfo> l)
	{
		// Collecting stays off afterwards, so End calls are ignored until Start runs again.
		UIProfiler.Collectting = false;
		if (UIProfiler.profilerInfo == null)
		{
			return;
		}
		l.AddRange(UIProfiler.profilerInfo.Values);
		l.Sort(ProfilerInfo.Comparison);
		UIProfiler.profilerInfo.Clear();
	}
}
