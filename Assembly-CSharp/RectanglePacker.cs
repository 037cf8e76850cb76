using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Packs textures into one atlas texture on shelves: left to right, a new shelf above when a row
/// is full. It starts at the given size and doubles the smaller side up to maxSize; the textures
/// that fit, from the first on, are copied into the atlas and their pixel rectangles returned in
/// order.
/// </summary>
public static class RectanglePacker
{
    public static void PackTextures(ref Texture2D atlas, List<Texture2D> textures, ref int width, ref int height, int padding, int maxSize, List<Rect> rects)
    {
        rects.Clear();
        int w = Mathf.Max(1, width);
        int h = Mathf.Max(1, height);
        List<Rect> placed = Place(textures, w, h, padding);
        while (placed.Count < textures.Count && (w < maxSize || h < maxSize))
        {
            if (w <= h && w < maxSize)
            {
                w = Mathf.Min(w * 2, maxSize);
            }
            else
            {
                h = Mathf.Min(h * 2, maxSize);
            }
            placed = Place(textures, w, h, padding);
        }
        if (placed.Count == 0)
        {
            return;
        }
        width = w;
        height = h;
        atlas = new Texture2D(w, h, TextureFormat.RGBA32, false);
        for (int i = 0; i < placed.Count; i++)
        {
            Rect r = placed[i];
            atlas.SetPixels((int)r.x, (int)r.y, (int)r.width, (int)r.height, textures[i].GetPixels());
            rects.Add(r);
        }
        atlas.Apply();
    }

    static List<Rect> Place(List<Texture2D> textures, int width, int height, int padding)
    {
        List<Rect> placed = new List<Rect>();
        int x = 0;
        int y = 0;
        int shelfHeight = 0;
        foreach (Texture2D tex in textures)
        {
            if (x + tex.width > width)
            {
                x = 0;
                y += shelfHeight + padding;
                shelfHeight = 0;
            }
            if (x + tex.width > width || y + tex.height > height)
            {
                break;
            }
            placed.Add(new Rect(x, y, tex.width, tex.height));
            x += tex.width + padding;
            shelfHeight = Mathf.Max(shelfHeight, tex.height);
        }
        return placed;
    }
}
