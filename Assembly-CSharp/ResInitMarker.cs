/// <summary>
/// One resource initialisation record: name, size, and start and end times, -1 until set.
/// </summary>
public class ResInitMarker
{
	public double initStartTime = -1.0;

	public double initEndTime = -1.0;

	public string resName = string.Empty;

	public int width;

	public int height;
}
