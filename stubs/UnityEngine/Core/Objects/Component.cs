// Stand-in for the game engine (UnityEngine): Component and Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetName(value);
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public void GetComponents(Type type, List<Component> results) => m_GameObject.GetComponents(type, results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => m_GameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public Component[] GetComponentsInChildren(Type t) => m_GameObject.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInParent(t, includeInactive);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName) => m_GameObject.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, object value) => m_GameObject.SendMessageUpwards(methodName, value);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName) => m_GameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => m_GameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, parameter, options);

        /// <summary>Destroys this component: OnDisable/OnDestroy as the engine calls them, then it leaves its GameObject.</summary>
        internal virtual void DestroyComponent(bool gameObjectIsDying)
        {
            if (m_Destroyed) return;
            if (this is Transform && !gameObjectIsDying)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'.");
                return;
            }
            SendDestroying();
            m_Destroyed = true;
            Unregister();
            if (!gameObjectIsDying) m_GameObject?.DetachComponent(this);
        }

        private bool m_Destroying;

        /// <summary>OnDestroy once: a dying hierarchy sends it to all its scripts before any of them is gone.</summary>
        internal void SendDestroying()
        {
            if (m_Destroying) return;
            m_Destroying = true;
            OnComponentDestroying();
        }

        internal virtual void OnComponentDestroying()
        {
        }

        internal override void DestroyNow()
        {
            // Destroying the Transform here destroys its whole GameObject, whereas Unity refuses
            // to destroy a Transform component and only logs an error.
            if (this is Transform)
            {
                m_GameObject?.DestroyNow();
                return;
            }
            DestroyComponent(false);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_EnableDelivered;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy || EngineLoop.ActivationDeferred || m_GameObject.IsAsset) return;
                if (value) OnGameObjectActivated();
                else DeliverDisable();
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_EnableDelivered;

        internal void SetEnabledSilently(bool value) => m_Enabled = value;

        /// <summary>The GameObject became active in the hierarchy (or the component was added/enabled on an active one).</summary>
        internal virtual void OnGameObjectActivated()
        {
            if (m_Enabled && !m_EnableDelivered)
            {
                m_EnableDelivered = true;
                OnBehaviourEnabled();
            }
        }

        internal virtual void OnGameObjectDeactivated() => DeliverDisable();

        internal void DeliverDisable()
        {
            if (!m_EnableDelivered) return;
            m_EnableDelivered = false;
            OnBehaviourDisabled();
        }

        /// <summary>Hook for engine behaviours (camera, UI, ...) when they start being active and enabled.</summary>
        internal virtual void OnBehaviourEnabled()
        {
        }

        /// <summary>Hook for engine behaviours when they stop being active and enabled.</summary>
        internal virtual void OnBehaviourDisabled()
        {
        }

        internal override void OnComponentDestroying() => DeliverDisable();
    }
}
