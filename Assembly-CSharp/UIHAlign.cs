/// <summary>
/// How a rich-text line sits in the width of its label.
/// </summary>
public enum UIHAlign
{
    UIAlign_AtLeft,
    UIAlign_AtCenter,
    UIAlign_AtRight,
}
