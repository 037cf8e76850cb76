/// <summary>
/// What the real-time recorder measures (RealMarker.Begin); the data of a frame is grouped by it.
/// </summary>
public enum RealType
{
    Protocal = 0,
}
