// Stand-in for Unity's Component, Behaviour and MonoBehaviour (enable state and coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            // The fallback to the object's own name applies only to a component built without a
            // GameObject, which Unity never has.
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null) m_GameObject.name = value;
                else base.name = value;
            }
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);

        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);

        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);

        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Player.OnEnabledChanged(this, value);
            }
        }

        /// <summary>
        /// Changes the flag without the Player.OnEnabledChanged call that the enabled setter makes;
        /// Unity's Behaviour has no such member.
        /// </summary>
        internal void SetEnabledSilently(bool value) => m_Enabled = value;

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) Coroutines.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);

        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}
