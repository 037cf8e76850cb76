// Stand-in of UnityEngine.Object: names, ids, deferred Destroy; a destroyed object equals null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId = 1;
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();

        int m_InstanceId = s_NextId++;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public override int GetHashCode() { return m_InstanceId; }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && ReferenceEquals(o, null)) return false;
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

        /// <summary>
        /// The delay t is ignored: the object is queued for FlushDestroys just as Destroy(obj)
        /// queues it, while Unity waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored and assets are destroyed as well; Unity refuses to
        /// destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object into a separate scene so that loading
        /// a scene keeps it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var clone = Instantiate(original, null, false);
            var t = clone is GameObject ? ((GameObject)clone).transform : clone is Component ? ((Component)clone).transform : null;
            if (t != null) t.SetPositionAndRotation(position, rotation);
            return clone;
        }

        /// <summary>Copies the object: a GameObject with its children and components (references inside the copied hierarchy point at the copies), or an asset.</summary>
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var comp = original as Component;
            var go = comp != null ? comp.gameObject : original as GameObject;
            if (go == null)
            {
                // A shallow copy: reference-type fields stay shared with the original, whereas
                // Unity copies an asset's serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.m_InstanceId = s_NextId++;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = Cloning.CloneHierarchy(go, map);
            clone.name = go.name + "(Clone)";
            Cloning.CopyFields(map);
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (clone.activeInHierarchy) clone.transform.PropagateActive(true);
            return comp != null ? map[comp] : clone;
        }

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
