/// <summary>
/// The steps of opening a window, in the order they happen; each value is its slot in
/// WindowMarker.WindowState, where the time it was reached is kept.
/// </summary>
public enum WindowOpenStat
{
    OPEN_WINDOW_BEGIN = 0,
    LOAD_LAYOUT_BUNDLE_BEGIN = 1,
    LOAD_LAYOUT_BUNDLE_END = 2,
    LOAD_GAMEOBJECT_BEGIN = 3,
    LOAD_GAMEOBJECT_END = 4,
    INSTANTIATE_LAYOUT_BEGIN = 5,
    INSTANTIATE_LAYOUT_END = 6,
    LAYOUT_CALLBACK_BEGIN = 7,
    LAYOUT_CALLBACK_END = 8,
    LOAD_RELY_ATLAS_BUNDLE_BEGIN = 9,
    LOAD_RELY_ATLAS_BUNDLE_END = 10,
    INIT_RELY_ATLAS_BEGIN = 11,
    INIT_RELY_ATLAS_END = 12,
    INIT_WIDGET_BEGIN = 13,
    INIT_WIDGET_END = 14,
    ON_DISPLAY_BEGIN = 15,
    ON_DISPLAY_END = 16,
    OPEN_WINDOW_END = 17,
}
