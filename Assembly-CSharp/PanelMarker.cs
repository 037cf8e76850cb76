/*
 * Records one panel update span and its frame; Comparison puts the latest startTime first.
 */
using System;

public class PanelMarker
{
	public double startTime = -1.0;

	public double endTime = -1.0;

	public int frame;

	public static int Comparison(PanelMarker x, PanelMarker y)
	{
		if (x.startTime > y.startTime)
		{
			return -1;
		}
		return x.startTime < y.startTime ? 1 : 0;
	}
}
