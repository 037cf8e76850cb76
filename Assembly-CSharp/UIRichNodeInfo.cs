using UnityEngine;

/// <summary>
/// What a rich-text line keeps of each node it places: alignment, event, scroll and scale
/// support, a position given by hand, depth and the background sprite.
/// </summary>
public class UIRichNodeInfo
{
    public UIVAlign align;
    public int eventId = -1;
    public string param = string.Empty;
    public bool scroll;
    public bool canScale;
    public bool layoutByUser;
    public Vector3 position;
    public int depth = -1;
    public string bgAtlas = string.Empty;
    public string bgSprite = string.Empty;
    public int bgWidth = -1;
    public int bgHeight = -1;
}
