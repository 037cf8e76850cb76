/*
 * Records one resource load span by name; Comparison puts the longest span (endTime minus
 * startTime) first.
 */
using System;

public class ResLoadMark
{
	public double startTime = -1.0;

	public double endTime = -1.0;

	public string resName = string.Empty;

	public static int Comparison(ResLoadMark x, ResLoadMark y)
	{
		if (x.endTime - x.startTime > y.endTime - y.startTime)
		{
			return -1;
		}
		return x.endTime - x.startTime < y.endTime - y.startTime ? 1 : 0;
	}
}
