/// <summary>
/// The easing the game's tweens use; None leaves the time as it is, for callers that shape it
/// with a curve of their own.
/// </summary>
public enum TweenType
{
    None = 0,
    Linear,
    Cubic_EaseIn,
    Sine_EaseInOut,
    Expo_EaseOut,
    Elastic_EaseOut,
}
