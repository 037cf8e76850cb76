/*
 * Records one network receive span and its label; Comparison puts the longest span (endTime minus
 * startTime) first.
 */
using System;

public class NetMarker
{
	public double startTime = -1.0;

	public double endTime = -1.0;

	public string label = string.Empty;

	public static int Comparison(NetMarker x, NetMarker y)
	{
		if (x.endTime - x.startTime > y.endTime - y.startTime)
		{
			return -1;
		}
		return x.endTime - x.startTime < y.endTime - y.startTime ? 1 : 0;
	}
}
