// Stand-in for Unity's GameObject: components (Awake/OnEnable inside AddComponent), activation, lookup, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        /// <summary>A prefab asset: kept out of the scene, gets no messages; Instantiate makes live copies.</summary>
        internal bool m_IsAsset;
        private readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            // Every object here gets a RectTransform. Unity gives a new object a plain Transform
            // and gives a RectTransform only to UI objects, so a check of the transform's type
            // sees a RectTransform on any object here.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset) Player.Register(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any value is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var parent = m_Transform.parent;
                return parent == null ? !m_IsAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public Scene scene => Player.SceneOf(this);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var before = activeInHierarchy;
            m_ActiveSelf = value;
            var after = activeInHierarchy;
            if (before != after) Player.OnHierarchyActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return m_Transform;
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            // Only the first type named by each RequireComponent is added here, while Unity's
            // attribute can name up to three types and adds each one that is missing.
            foreach (var required in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            }
            Player.OnComponentAdded(component);
            return component;
        }

        // ---- lookup ----

        private IEnumerable<Component> LiveComponents => m_Components.Where(c => !c.m_Destroyed);

        public T GetComponent<T>() => LiveComponents.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => LiveComponents.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => LiveComponents.OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(LiveComponents.OfType<T>());
        }

        public Component[] GetComponents(Type type) => LiveComponents.Where(type.IsInstanceOfType).ToArray();

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_IsAsset) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
            {
                foreach (var go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
            }
        }

        private IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy || t.gameObject.m_IsAsset) yield return t.gameObject;
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents.OfType<T>()).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents.OfType<T>()).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
            => SelfAndAncestors(includeInactive).SelectMany(g => g.LiveComponents.OfType<T>()).FirstOrDefault();


        // ---- messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var behaviour in LiveComponents.OfType<MonoBehaviour>().ToArray())
            {
                received |= Messages.Send(behaviour, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        // ---- statics ----

        public static GameObject Find(string name) => Player.FindGameObject(name);
    }
}
