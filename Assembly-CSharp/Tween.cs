/*
 * Eases a time clamped to 0..1 by the chosen TweenType; Linear, None and any unlisted value fall
 * to the default and return t unchanged.
 */
using UnityEngine;

/// <summary>
/// The eased value of a tween at normalised time t, 0 at 0 and 1 at 1.
/// </summary>
public class Tween
{
    public static float tweenTo(float t, TweenType type)
    {
        t = Mathf.Clamp01(t);
        switch (type)
        {
            case TweenType.Cubic_EaseIn:
                return t * t * t;
            case TweenType.Sine_EaseInOut:
                return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case TweenType.Expo_EaseOut:
                // Without this guard, t = 1 would give 1 - 2^-10, about 0.999, so the tween would
                // never quite reach its end.
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case TweenType.Elastic_EaseOut:
                if (t <= 0f || t >= 1f)
                {
                    return t;
                }
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * Mathf.PI) / 0.3f) + 1f;
            default:
                return t;
        }
    }
}
