// Stand-in of the game's NGUI fork: per-letter tweens on a label. Each letter runs its own part of
// the tween, in the chosen order and overlapping the previous one; the letters' offset, rotation,
// scale and alpha (TweenLetters) or colour (TweenColorLetters) are kept per letter, as the label's
// geometry would be moved.
using System.Collections.Generic;
using UnityEngine;

public class TweenLetters : UITweener
{
    public enum AnimationLetterOrder { Alphabetical, Reverse, Random }

    public AnimationLetterOrder animationOrder = AnimationLetterOrder.Random;
    public float overlap = 0.5f;
    public bool randomDurations = false;
    public Vector2 randomness = new Vector2(0.25f, 0.75f);
    public Vector2 offsetRange = Vector2.zero;
    public Vector3 pos = Vector3.zero;
    public Vector3 rot = Vector3.zero;
    public Vector3 scale = Vector3.zero;
    public float alpha = 1f;

    /// <summary>Per letter of the label's printed text: the offset, rotation, scale and alpha it is drawn with now.</summary>
    public Vector3[] letterOffsets = new Vector3[0];
    public Vector3[] letterRotations = new Vector3[0];
    public Vector3[] letterScales = new Vector3[0];
    public float[] letterAlphas = new float[0];

    protected LetterTimeline mTimeline = new LetterTimeline();

    protected override void OnUpdate(float factor, bool isFinished)
    {
        var label = GetComponent<UILabel>();
        int n = label != null ? label.printedText.Length : 0;
        if (mTimeline.Prepare(n, animationOrder, overlap, randomDurations, randomness, offsetRange))
        {
            letterOffsets = new Vector3[n];
            letterRotations = new Vector3[n];
            letterScales = new Vector3[n];
            letterAlphas = new float[n];
        }
        for (int i = 0; i < n; i++)
        {
            float t = mTimeline.Progress(i, factor);
            var offset = new Vector3(mTimeline.offsets[i].x, mTimeline.offsets[i].y, 0f);
            letterOffsets[i] = Vector3.LerpUnclamped(pos + offset, Vector3.zero, t);
            letterRotations[i] = Vector3.LerpUnclamped(rot, Vector3.zero, t);
            letterScales[i] = Vector3.LerpUnclamped(scale, Vector3.one, t);
            letterAlphas[i] = Mathf.LerpUnclamped(alpha, 1f, t);
        }
        if (label != null) label.MarkAsChanged();
    }

    public static TweenLetters BeginTween(GameObject go, float duration, TweenType method, Style style, AnimationLetterOrder order,
        float overlap, bool randomDurations, Vector2 randomness, Vector2 offsetRange, Vector3 pos, Vector3 rot, Vector3 scale, float alpha)
    {
        var tween = Begin<TweenLetters>(go, duration);
        tween.method = method;
        tween.style = style;
        tween.animationOrder = order;
        tween.overlap = overlap;
        tween.randomDurations = randomDurations;
        tween.randomness = randomness;
        tween.offsetRange = offsetRange;
        tween.pos = pos;
        tween.rot = rot;
        tween.scale = scale;
        tween.alpha = alpha;
        tween.mTimeline.Reset();
        return tween;
    }

    /// <summary>When each letter runs within the tween's 0..1 and its random offset.</summary>
    protected class LetterTimeline
    {
        public float[] starts = new float[0];
        public float[] durations = new float[0];
        public Vector2[] offsets = new Vector2[0];
        int mCount = -1;

        public void Reset() { mCount = -1; }

        public bool Prepare(int n, AnimationLetterOrder order, float overlap, bool randomDurations, Vector2 randomness, Vector2 offsetRange)
        {
            if (n == mCount) return false;
            mCount = n;
            starts = new float[n];
            durations = new float[n];
            offsets = new Vector2[n];
            var sequence = new List<int>();
            for (int i = 0; i < n; i++) sequence.Add(i);
            if (order == AnimationLetterOrder.Reverse) sequence.Reverse();
            else if (order == AnimationLetterOrder.Random)
                for (int i = n - 1; i > 0; i--) { int j = Random.Range(0, i + 1); int tmp = sequence[i]; sequence[i] = sequence[j]; sequence[j] = tmp; }
            overlap = Mathf.Clamp01(overlap);
            float step = n > 0 ? 1f / (n - (n - 1) * overlap) : 1f;
            for (int k = 0; k < n; k++)
            {
                int letter = sequence[k];
                float d = step * (randomDurations ? Random.Range(randomness.x, randomness.y) * 2f : 1f);
                starts[letter] = Mathf.Min(k * step * (1f - overlap), 1f - Mathf.Min(d, 1f));
                durations[letter] = Mathf.Min(d, 1f);
                offsets[letter] = new Vector2(Random.Range(-offsetRange.x, offsetRange.x), Random.Range(-offsetRange.y, offsetRange.y));
            }
            return true;
        }

        public float Progress(int letter, float factor)
        {
            float d = durations[letter];
            return d <= 0f ? 1f : Mathf.Clamp01((factor - starts[letter]) / d);
        }
    }
}

public class TweenColorLetters : TweenLetters
{
    public Color[] colors = new Color[0];

    /// <summary>Per letter of the label's printed text: the colour it is drawn with now.</summary>
    public Color[] letterColors = new Color[0];

    protected override void OnUpdate(float factor, bool isFinished)
    {
        var label = GetComponent<UILabel>();
        int n = label != null ? label.printedText.Length : 0;
        if (mTimeline.Prepare(n, animationOrder, overlap, false, randomness, Vector2.zero) || letterColors.Length != n)
            letterColors = new Color[n];
        for (int i = 0; i < n; i++)
        {
            float t = mTimeline.Progress(i, factor);
            letterColors[i] = Sample(t);
        }
        if (label != null) label.MarkAsChanged();
    }

    Color Sample(float t)
    {
        if (colors == null || colors.Length == 0) return Color.white;
        if (colors.Length == 1) return colors[0];
        float p = Mathf.Clamp01(t) * (colors.Length - 1);
        int i = Mathf.Min((int)p, colors.Length - 2);
        return Color.Lerp(colors[i], colors[i + 1], p - i);
    }

    public static TweenColorLetters BeginColorTween(GameObject go, float duration, AnimationLetterOrder order, Color[] colors)
    {
        var tween = Begin<TweenColorLetters>(go, duration);
        tween.animationOrder = order;
        tween.overlap = 0.5f;
        tween.colors = colors;
        tween.style = Style.Loop;
        tween.mTimeline.Reset();
        return tween;
    }
}
