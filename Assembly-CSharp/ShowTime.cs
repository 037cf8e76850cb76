/// <summary>
/// The game's time counters for the debug display: the real seconds spent updating bones.
/// </summary>
public static class ShowTime
{
    public static float mUpdateTotalTime = 0f;
}
