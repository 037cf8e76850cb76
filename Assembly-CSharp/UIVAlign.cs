/// <summary>
/// How a rich-text node sits in the height of its line.
/// </summary>
public enum UIVAlign
{
    UIAlign_AtTop,
    UIAlign_AtCenter,
    UIAlign_AtBottom,
}
