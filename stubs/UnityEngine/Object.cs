// Stand-in of UnityEngine.Object: names, ids, deferred Destroy; a destroyed object equals null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId = 1;
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();

        readonly int m_InstanceId = s_NextId++;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceId; }

        public override int GetHashCode() { return m_InstanceId; }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && o == null) return false;
            return this == o;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.m_Destroyed;
            bool yNull = ReferenceEquals(y, null) || y.m_Destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return o != null; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        internal static void FlushDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in list)
                    if (!o.m_Destroyed) o.DestroyNow();
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            return all.Length > 0 ? (T)all[0] : null;
        }

        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
            }
            return found.ToArray();
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }
}
