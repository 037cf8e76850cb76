// Stand-in of UnityEngine.Component and Behaviour: the lifecycle of a component on its GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.BroadcastMessage(methodName, parameter, options); }

        internal virtual bool IsEnabledSelf { get { return true; } }

        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                if (this is MonoBehaviour) Messages.Send(this, "Awake");
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (IsEnabledSelf) OnBecameEnabled();
        }

        internal void Deactivate(bool wasActive, bool destroying)
        {
            if (m_Destroyed) return;
            if (wasActive && m_Awoken && IsEnabledSelf) OnBecameDisabled();
            if (destroying)
            {
                if (m_Awoken && this is MonoBehaviour) Messages.Send(this, "OnDestroy");
                m_Destroyed = true;
            }
        }

        internal virtual void OnBecameEnabled() { }
        internal virtual void OnBecameDisabled() { }

        internal override void DestroyNow()
        {
            // Destroying a Transform is silently ignored in this stub. Unity also refuses it, but
            // logs an error saying the transform component cannot be destroyed.
            if (m_Destroyed || this is Transform) return;
            Deactivate(m_GameObject.activeInHierarchy, true);
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed) return;
                if (!m_Awoken) { Activate(); return; }
                if (value) OnBecameEnabled(); else OnBecameDisabled();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed; } }

        internal override bool IsEnabledSelf { get { return m_Enabled; } }

        internal override void OnBecameEnabled()
        {
            if (this is MonoBehaviour) Messages.Send(this, "OnEnable");
            EngineHost.OnBehaviourEnabled(this);
        }

        internal override void OnBecameDisabled()
        {
            if (this is MonoBehaviour) Messages.Send(this, "OnDisable");
            EngineHost.OnBehaviourDisabled(this);
        }
    }
}
