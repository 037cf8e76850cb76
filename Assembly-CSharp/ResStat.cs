/// <summary>
/// Whether a resource's initialisation starts or ends (WindowMarker.MarkResInit).
/// </summary>
public enum ResStat
{
    INIT_BEGIN = 0,
    INIT_END = 1,
}
