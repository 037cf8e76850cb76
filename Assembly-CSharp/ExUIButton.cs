/// <summary>
/// Subclasses UIButton and adds no members, so it behaves exactly as UIButton.
/// </summary>
public class ExUIButton : UIButton
{
}
