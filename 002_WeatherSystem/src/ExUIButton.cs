public class ExUIButton : UIButton
{
}
