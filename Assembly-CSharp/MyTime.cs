/// <summary>
/// The game clock's fractions the sky gradients are evaluated at (see TimeCtrl).
/// </summary>
[System.Serializable]
public class MyTime
{
    public float solarTime;
    public float lunarTime;
}
