/*
 * Holds a named timing sample with a count and extras; Comparison puts the largest time first.
 */
using System;
using UnityEngine;

public class InfoPair
{
	public string name;

	public double time;

	public double extra;

	public object extraobj;

	public int count;

	[NonSerialized]
	public Color color = Color.red;

	public static int Comparison(InfoPair x, InfoPair y)
	{
		if (x.time > y.time)
		{
			return -1;
		}
		return x.time < y.time ? 1 : 0;
	}
}
