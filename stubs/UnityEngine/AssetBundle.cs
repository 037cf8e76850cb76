// Stand-in of UnityEngine.AssetBundle. The stand-in bundle format is a text file listing the asset
// names it holds, one a line; LoadAsset hands back a blank placeholder of the asked type named after
// the entry, or null when the bundle does not list it. A prefab's placeholder carries the components
// that the file of its entry in the folder named after the bundle lists, one a line (a MeshFilter
// with a blank mesh, a renderer with a blank material).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation is finished by the time it is handed back, so isDone is true and
        /// progress is 1 at once. Unity completes these over later frames and orders them by
        /// priority, which here is only stored.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundle : Object
    {
        readonly List<string> m_Entries = new List<string>();
        string m_ContentFolder;
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        AssetBundle(string name, string text)
        {
            this.name = name;
            foreach (var line in text.Split('\n'))
            {
                var entry = line.Trim();
                if (entry.Length > 0) m_Entries.Add(entry);
            }
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle(Path.GetFileName(path), File.ReadAllText(path)) { m_ContentFolder = Path.ChangeExtension(path, null) };
        }

        /// <summary>
        /// The CRC and offset are ignored here. Unity checks the CRC and fails the load on a
        /// mismatch, and it starts reading the file at the offset.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) { return LoadFromFile(path); }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null) return null;
            return new AssetBundle("memory", Encoding.UTF8.GetString(binary));
        }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return LoadFromMemory(binary); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary) }; }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return LoadFromMemoryAsync(binary); }

        public string[] GetAllAssetNames() { return m_Entries.ToArray(); }

        public string[] GetAllScenePaths() { return m_Entries.FindAll(e => e.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray(); }

        public bool Contains(string assetName) { return FindEntry(assetName) != null; }

        string FindEntry(string assetName)
        {
            // A null name finds no entry here, so LoadAsset returns null, whereas Unity throws for
            // a null asset name.
            if (assetName == null) return null;
            foreach (var e in m_Entries)
                if (string.Equals(e, assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(e), assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(e), assetName, StringComparison.OrdinalIgnoreCase))
                    return e;
            return null;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        /// <summary>
        /// Any listed entry comes back as an object of whatever type is asked for, built blank
        /// unless it is a text asset with a content file. Unity returns null when the named asset
        /// is not of that type.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            var entry = FindEntry(name);
            if (entry == null) return null;
            var key = entry + "|" + type.FullName;
            Object asset;
            if (!m_Loaded.TryGetValue(key, out asset))
            {
                var assetName = Path.HasExtension(entry) ? Path.GetFileNameWithoutExtension(entry) : entry;
                var content = m_ContentFolder == null ? null : Path.Combine(m_ContentFolder, entry);
                if (type == typeof(Object)) type = Placeholder.TypeOf(entry);
                if (type == typeof(TextAsset) && content != null && File.Exists(content)) asset = TextAsset.FromBytes(assetName, File.ReadAllBytes(content));
                else asset = Placeholder.Create(type, assetName, content);
                m_Loaded[key] = asset;
            }
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var a = LoadAsset(name, type);
            return new AssetBundleRequest { asset = a, allAssets = a == null ? new Object[0] : new[] { a } };
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object { return Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o); }
        /// <summary>
        /// With a concrete type, every listed entry yields an object of that type here. Unity
        /// returns only the bundle's assets that already are of that type.
        /// </summary>
        public Object[] LoadAllAssets(Type type)
        {
            var list = new List<Object>();
            foreach (var e in m_Entries) list.Add(LoadAsset(e, type));
            return list.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var o in m_Loaded.Values) DestroyImmediate(o);
            m_Loaded.Clear();
            DestroyImmediate(this);
        }
    }

    /// <summary>Stand-in only: the blank asset of a type, named after its entry. A text asset of a bundle
    /// loaded from a file takes its bytes from the file of the same entry in the folder named after
    /// the bundle, when there is one; so does a prefab the components it lists.</summary>
    public static class Placeholder
    {
        /// <summary>The asset type an entry's extension names, for loads that ask for any type.</summary>
        public static Type TypeOf(string entry)
        {
            switch (Path.GetExtension(entry).ToLowerInvariant())
            {
                case ".bytes": case ".txt": case ".json": case ".xml": case ".lua": return typeof(TextAsset);
                case ".png": case ".jpg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".mat": return typeof(Material);
                case ".shader": return typeof(Shader);
                default: return typeof(GameObject);
            }
        }

        public static Object Create(Type type, string name, string content = null)
        {
            Object o;
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                var go = new GameObject(name);
                GameObject.s_All.Remove(go);
                if (content != null && File.Exists(content))
                    foreach (var line in File.ReadAllLines(content))
                    {
                        var componentName = line.Trim();
                        if (componentName.Length == 0) continue;
                        var c = go.AddComponent(Type.GetType("UnityEngine." + componentName, true));
                        if (c is MeshFilter) ((MeshFilter)c).sharedMesh = new Mesh { name = name };
                        if (c is Renderer) ((Renderer)c).sharedMaterial = new Material((Shader)null) { name = name };
                    }
                o = go;
            }
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }
}
