/*
 * Gives a MonoBehaviour type one static instance. Instance searches the scene on demand and logs
 * an error when nothing is found. CreateIfNull adds the component to a new or given GameObject.
 * Awake keeps the first instance and destroys the GameObject of any later one. OnDestroy clears
 * the static reference only when the destroyed object is the current instance.
 */
using UnityEngine;

namespace Core
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        [SerializeField] private bool dontDestroyOnLoad;
        public static T instance;

        public static T Instance
        {
            get
            {
                // Uses Unity's object truth test, so a destroyed instance is searched for again.
                if (!instance)
                {
                    instance = FindObjectOfType<T>();
                    try
                    {
                        // The error is logged through Utility.Error, and the getter still returns
                        // null when nothing was found.
                        if (!instance) throw new System.NullReferenceException($"singleton {typeof(T)} not found");
                    }
                    catch (System.Exception e)
                    {
                        Utility.Error(e);
                    }
                }
                return instance;
            }
        }

        public static void Destroy()
        {
            if (instance != null)
            {
                instance.OnWillDestroy();
                // Removes only the component, while DestroyGameObject below removes the whole
                // GameObject.
                Destroy(instance);
                instance = default;
            }
        }

        public static void DestroyGameObject()
        {
            if (instance != null)
            {
                instance.OnWillDestroy();
                Destroy(instance.gameObject);
                instance = default;
            }
        }

        public static T CreateIfNull(bool persist = false, GameObject owner = null)
        {
            if (instance == null)
            {
                owner    = owner == null ? new GameObject(typeof(T).Name) : owner;
                instance = owner.AddComponent<T>();
                instance.dontDestroyOnLoad = persist;
                instance.SetDontDestroyOnLoad();
            }
            
            return instance;
        }
        
        private void Awake()
        {
            if(instance && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            // GetComponentInChildren checks this GameObject before its children.
            instance = GetComponentInChildren<T>();
            SetDontDestroyOnLoad();
            OnAwake();
        }

        private void SetDontDestroyOnLoad()
        {
            if(dontDestroyOnLoad) 
                DontDestroyOnLoad(gameObject);
        }
        protected virtual void OnAwake() { }
        
        private void OnDestroy()
        {
            if (instance == this)
                instance = default;
            _OnDestroy();
        }
        
        protected virtual void _OnDestroy() { }
        protected virtual void OnWillDestroy() { }

        public static implicit operator bool(Singleton<T> target)
        {
            // Uses UnityEngine.Object's comparison with null, so a destroyed component counts as
            // false.
            return target != null;
        }
    }
}
