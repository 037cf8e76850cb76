/*
 * Keeps a static list of layout names, each stored once; WindowMarker skips marking any window
 * name found here.
 */
using System;
using System.Collections.Generic;

public class WhiteList
{
	private static List<string> sWhiteList = new List<string>();

	public static void Add(string layoutName)
	{
		if (!WhiteList.sWhiteList.Contains(layoutName))
		{
			WhiteList.sWhiteList.Add(layoutName);
		}
	}

	public static bool Contain(string layoutName)
	{
		return WhiteList.sWhiteList.Contains(layoutName);
	}
}
