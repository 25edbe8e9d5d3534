/*
 * Lazily creates one instance of a plain, non-component class for each type argument and calls
 * OnAwake right after construction. The static constructor, Instance and Initialize all share the
 * same null check, so the instance is built once. Destroy calls OnDestroy and drops the reference,
 * and the next Instance access then builds a fresh instance.
 */
using UnityEngine;

namespace Core
{
    public abstract class ClassSingleton<T> where T : ClassSingleton<T>, new()
    {
        public static T instance;

        public static T Instance
        {
            get
            {
                InitializeInternal();
                return instance;
            }
        }

        static ClassSingleton()
        {
            InitializeInternal ();
        }

        /// <summary>
        /// Reads the shared static field, so every instance gives the same answer.
        /// </summary>
        public bool HasInstance => instance != null;
        
        public static void Destroy()
        {
            if (instance != null)
            {
                instance.OnDestroy();
                instance = default;
            }
        }

        public static void Initialize()
        {
            InitializeInternal();
        } 
        
        private static void InitializeInternal()
        {
            if (instance == null)
            {
                instance = new T();
                instance.OnAwake();
            }
        }
        
        protected virtual void OnAwake()            { }
        protected virtual void OnDestroy()           { }

        public static implicit operator bool(ClassSingleton<T> target)
        {
            return target.HasInstance;
        }

    }
}
