// Stand-in for Unity's UnityEngine.Object: fake null, deferred Destroy, DontDestroyOnLoad, Instantiate and the Find family.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        private string m_Name;

        public virtual string name
        {
            get => m_Name ?? string.Empty;
            set => m_Name = value;
        }

        public int GetInstanceID() => m_InstanceId;

        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override string ToString() => $"{name} ({GetType().FullName})";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = IsNull(x);
            var yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Player.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Player.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Player.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Player.Clone(original, null, false, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Player.Clone(original, parent, false, position, rotation);

        public static Object Instantiate(Object original) => Player.Clone(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Player.Clone(original, parent, false, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Player.Clone(original, null, false, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Player.Clone(original, parent, false, position, rotation);

        // ---- Find ----

        public static T FindObjectOfType<T>() => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) => Player.FindObjects(typeof(T), includeInactive).OfType<T>().FirstOrDefault();

        public static Object FindObjectOfType(Type type) => Player.FindObjects(type, false).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() => Player.FindObjects(typeof(T), false).OfType<T>().ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive) => Player.FindObjects(typeof(T), includeInactive).OfType<T>().ToArray();

        /// <summary>
        /// sortMode is ignored here, so results come in Player.FindObjects order, unlike Unity,
        /// where InstanceID sorts them by instance id.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) => FindObjectsOfType<T>(false);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            => FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);

        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
    }
}
