// Stand-in of the game's NGUI fork: helpers (NGUITools, NGUIMath, BetterList, EventDelegate).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    static Texture2D mSpriteTexture;
    static Texture2D mSpriteStripTexture;

    /// <summary>The fork's built-in white texture for plain sliced backgrounds.</summary>
    public static Texture2D SpriteTexture
    {
        get
        {
            if (mSpriteTexture == null) mSpriteTexture = new Texture2D(32, 32) { name = "SpriteTexture" };
            return mSpriteTexture;
        }
    }

    /// <summary>The fork's built-in striped texture for tiled backgrounds.</summary>
    public static Texture2D SpriteStripTexture
    {
        get
        {
            if (mSpriteStripTexture == null) mSpriteStripTexture = new Texture2D(8, 8) { name = "SpriteStripTexture" };
            return mSpriteStripTexture;
        }
    }

    public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

    /// <summary>One more than the highest widget depth under the object.</summary>
    public static int CalculateNextDepth(GameObject go)
    {
        if (go == null) return 0;
        int depth = -1;
        foreach (var w in go.GetComponentsInChildren<UIWidget>(true))
            depth = Mathf.Max(depth, w.depth);
        return depth + 1;
    }

    public static void SetDirty(UnityEngine.Object obj)
    {
        // Marks the widget as changed; NGUI's SetDirty only calls EditorUtility.SetDirty in the
        // editor and does nothing in a player.
        var w = obj as UIWidget;
        if (w != null) w.MarkAsChanged();
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    /// <summary>Adds a box collider sized to the object's widget, or resizes the one there.</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        if (go == null) return null;
        var box = go.GetComponent<BoxCollider>();
        // NGUI's version also makes the new box a trigger; this one does not.
        if (box == null) box = go.AddComponent<BoxCollider>();
        UpdateWidgetCollider(box);
        return box;
    }

    public static void UpdateWidgetCollider(BoxCollider box)
    {
        var w = box.GetComponent<UIWidget>();
        // With no widget here the box is left unchanged; NGUI's version sizes it to the child
        // widgets' bounds instead.
        if (w == null) return;
        var offset = w.pivotOffset;
        box.center = new Vector3((0.5f - offset.x) * w.width, (0.5f - offset.y) * w.height, 0f);
        box.size = new Vector3(w.width, w.height, 0f);
    }

    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject();
        if (parent != null)
        {
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = CalculateNextDepth(go);
        var child = AddChild(go);
        child.name = typeof(T).Name;
        var w = child.AddComponent<T>();
        w.depth = depth;
        return w;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : go.GetComponentInParent<T>();
    }

    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj == null) return;
        var go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        // Always deferred, even outside play mode, where NGUI's version uses DestroyImmediate.
        UnityEngine.Object.Destroy(obj);
    }
}

public static class NGUIMath
{
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        var v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    public static float Lerp(float from, float to, float factor) { return from * (1f - factor) + to * factor; }

    /// <summary>A pixel rectangle of a texture in 0..1 texture coordinates.</summary>
    public static Rect ConvertToTexCoords(Rect rect, int width, int height, bool flipY = false)
    {
        var final = rect;
        if (width != 0f && height != 0f)
        {
            final.xMin = rect.xMin / width;
            final.xMax = rect.xMax / width;
            // NGUI's version has no flipY and always flips, so only flipY true matches it: y 0..16
            // of height 64 gives 0.75..1 flipped, but 0..0.25 here by default.
            if (flipY)
            {
                final.yMin = 1f - rect.yMax / height;
                final.yMax = 1f - rect.yMin / height;
            }
            else
            {
                final.yMin = rect.yMin / height;
                final.yMax = rect.yMax / height;
            }
        }
        return final;
    }

    /// <summary>The bounds of the widgets under a transform, in its local space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        var widgets = trans.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        bool first = true;
        var b = new Bounds();
        foreach (var w in widgets)
        {
            foreach (var corner in w.worldCorners)
            {
                var p = trans.InverseTransformPoint(corner);
                if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                else b.Encapsulate(p);
            }
        }
        return b;
    }
}

/// <summary>NGUI's list with an exposed buffer.</summary>
public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer;
    public int size = 0;

    public BetterList() { }

    public BetterList(BetterList<T> other)
    {
        if (other == null || other.size == 0) return;
        buffer = new T[other.buffer.Length];
        Array.Copy(other.buffer, buffer, other.size);
        size = other.size;
    }

    public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

    public void Add(ref T item) { Add(item); }

    void AllocateMore()
    {
        var grown = buffer != null ? new T[Mathf.Max(buffer.Length << 1, 32)] : new T[32];
        if (buffer != null && size > 0) Array.Copy(buffer, grown, size);
        buffer = grown;
    }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length) AllocateMore();
        buffer[size++] = item;
    }

    public void Insert(int index, T item)
    {
        if (buffer == null || size == buffer.Length) AllocateMore();
        if (index < 0 || index > size) { Add(item); return; }
        Array.Copy(buffer, index, buffer, index + 1, size - index);
        buffer[index] = item;
        ++size;
    }

    public bool Contains(T item) { return IndexOf(item) >= 0; }

    public int IndexOf(T item)
    {
        for (int i = 0; i < size; ++i) if (EqualityComparer<T>.Default.Equals(buffer[i], item)) return i;
        return -1;
    }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0) return false;
        RemoveAt(i);
        return true;
    }

    public void RemoveAt(int index)
    {
        if (index < 0 || index >= size) return;
        --size;
        Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default(T);
    }

    public void Clear() { size = 0; }

    public void Release() { size = 0; buffer = null; }

    public void Destroy() { Release(); }

    public T[] ToArray()
    {
        var a = new T[size];
        if (size > 0) Array.Copy(buffer, a, size);
        return a;
    }

    /// <summary>
    /// Array.Sort is unstable, so equal items may swap; NGUI's BetterList.Sort is a stable bubble
    /// sort.
    /// </summary>
    public void Sort(Comparison<T> comparer) { if (size > 0) Array.Sort(buffer, 0, size, Comparer<T>.Create(comparer)); }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; ++i) yield return buffer[i];
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}

/// <summary>NGUI's delegate holder for event lists such as onClick and onChange.</summary>
public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;
    public bool oneShot = false;

    public EventDelegate(Callback call) { mCallback = call; }

    public bool isValid { get { return mCallback != null; } }

    public bool Execute()
    {
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            var del = list[i];
            if (del == null) { ++i; continue; }
            del.Execute();
            if (i >= list.Count) break;
            if (list[i] != del) continue;
            if (del.oneShot) { list.RemoveAt(i); continue; }
            ++i;
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        // Adds a duplicate when the callback is already listed; NGUI's Add returns the existing
        // entry instead.
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        // Removes every match; NGUI's Remove takes out only the first.
        return list.RemoveAll(d => d != null && d.mCallback == callback) > 0;
    }
}
