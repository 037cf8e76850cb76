// Stand-in of the game's NGUI fork: the controls the game's code builds or reads (scroll views,
// scroll bars, inputs, popup lists) and Localization; they hold their settings.
using System.Collections.Generic;
using UnityEngine;

/// <summary>On a cell, hands the touch on to the UIScrollViewSystem among its parents.</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    UIScrollViewSystem mSystem;

    UIScrollViewSystem system
    {
        get
        {
            if (mSystem == null) mSystem = GetComponentInParent<UIScrollViewSystem>();
            return mSystem;
        }
    }

    /// <summary>
    /// The scrollView field is never read in this stub: touches go only to the UIScrollViewSystem
    /// found among the parents, whereas NGUI's UIDragScrollView hands them to its scroll view.
    /// </summary>
    void OnPress(bool pressed) { if (enabled && system != null) system.Press(pressed); }

    void OnDrag(Vector2 delta) { if (enabled && system != null) system.Drag(delta); }

    void OnDragStart() { if (enabled && system != null) system.OnDragStart(); }

    void OnDragEnd() { if (enabled && system != null) system.OnDragEnd(); }
}

public class UIInput : UIWidgetContainer
{
    public UILabel label;
    public string value = "";
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public enum ShowCondition { Always, OnlyIfNeeded, WhenDragging }

    public Movement movement = Movement.Horizontal;
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
    public UIProgressBar verticalScrollBar;

    UIPanel mPanel;

    public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
}

public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public FillDirection fillDirection = FillDirection.LeftToRight;

    [SerializeField] protected float mValue = 1f;

    /// <summary>
    /// This stub only clamps to 0–1, whereas NGUI's UIProgressBar also redraws its foreground and
    /// runs its onChange delegates when the value changes.
    /// </summary>
    public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIScrollBar : UIProgressBar
{
    [SerializeField] float mSize = 1f;

    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
}

public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            var previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }
}

/// <summary>NGUI's localisation: a table of keys with one column a language, loaded from CSV text.</summary>
public static class Localization
{
    static string[] mLanguages;
    static readonly Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    static string mLanguage;
    static int mLanguageIndex = -1;

    public static string[] knownLanguages { get { return mLanguages; } }

    public static string language
    {
        get { return mLanguage; }
        set
        {
            if (mLanguages == null) return;
            int index = System.Array.IndexOf(mLanguages, value);
            if (index < 0) return;
            mLanguage = value;
            mLanguageIndex = index;
        }
    }

    /// <summary>Loads "KEY,Lang1,Lang2" with one key a line; the first language becomes the current one.</summary>
    public static bool LoadCSV(byte[] bytes)
    {
        var lines = System.Text.Encoding.UTF8.GetString(bytes).Replace("\r", "").Split('\n');
        if (lines.Length == 0) return false;
        var header = lines[0].Split(',');
        if (header.Length < 2) return false;
        mLanguages = new string[header.Length - 1];
        System.Array.Copy(header, 1, mLanguages, 0, mLanguages.Length);
        mDictionary.Clear();
        for (int i = 1; i < lines.Length; i++)
        {
            // This stub splits on every comma, whereas NGUI's CSV reader keeps quoted fields that
            // hold commas whole.
            var cols = lines[i].Split(',');
            if (cols.Length < 2 || cols[0].Length == 0) continue;
            var values = new string[mLanguages.Length];
            for (int c = 0; c < values.Length; c++) values[c] = c + 1 < cols.Length ? cols[c + 1] : "";
            mDictionary[cols[0]] = values;
        }
        mLanguage = mLanguages[0];
        mLanguageIndex = 0;
        return true;
    }

    public static string Get(string key)
    {
        string[] values;
        if (key != null && mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out values)) return values[mLanguageIndex];
        return key;
    }
}
