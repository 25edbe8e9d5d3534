/*
 * A set of static helpers for Unity code: name and hierarchy strings, child lookups, random picks
 * and shuffles, list copying and sorting, vector tweaks, a point-in-polygon test, fixed-size array
 * slots and exception logging. Most are extension methods. The Vector2 and Vector3 helpers return
 * a changed copy, because those types are structs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary> 常用方法 </summary>
    public static class Utility
    {
        public static string AppendId(string name, string id)
        {
            // Cuts at the first "_id" and appends a new one. "Enemy_id:3" with id "7" gives
            // "Enemy_id:7", and "Boss" gives "Boss_id:7". Any "_id" text also cuts there, as in
            // "Run_idle", which gives "Run_id:7".
            var index = name.IndexOf("_id", StringComparison.Ordinal);
            if (index != -1) name = name.Remove(index);
            name += "_id:" + id;
            return name;
        }

        public static string GetHierarchyPath(this Transform self)
        {
            if (self == null) return null;
            string path = self.gameObject.name;
            // Walks up to the root, prepending each parent; Hand under Arm under Player gives
            // "Player/Arm/Hand".
            for (Transform parent = self.parent; parent != null; parent = parent.parent)
                path = parent.name + "/" + path;
            return path;
        }

        public static T GetComponent<T>(this Transform transform, string path)
        {
            var target = transform.Find(path);
            if (target) return target.GetComponent<T>();
            return default;
        }

        public static Transform FindInChild(this Transform transform, string name)
        {
            // Only direct children are checked, with an exact ordinal name match; the first match
            // wins.
            foreach (Transform trait in transform)
            {
                if (string.Equals(trait.name, name, StringComparison.Ordinal)) return trait;
            }
            return null;
        }

        /// <summary> 在列表中随机去取一个 </summary>
        public static T Random<T>(this IList<T> list)
        {
            if (list == null)
            {
                return default;
            }
            else
            {
                var count = list.Count;
                if (count <= 0) return default;
                // The int overload of Random.Range excludes its upper bound, so the index runs
                // from 0 to count-1.
                return list[UnityEngine.Random.Range(0, count)];
            }
        }

        /// <summary> 给列表随机排序 </summary>
        public static IList<T> RandomSort<T>(this IList<T> list)
        {
            // Shuffles in place by swapping each slot with a random slot at or before it, so every
            // order is equally likely.
            for (int i = list.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                var tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
            return list;
        }

        /// <summary> 拷贝到另一个列表 </summary>
        public static void CopyTo<T>(this IList<T> list, IList<T> target)
        {
            if (list == null || target == null) return;
            var count = list.Count;
            if (count <= 0) return;
            for (int i = 0; i < count; i++)
            {
                // Inserting at i puts the copied items in front of what target already held: [a,b]
                // copied into [x] gives [a,b,x].
                target.Insert(i, list[i]);
            }
        }

        /// <summary> 方向转角度 </summary>
        /// <param name="dir">方向</param>
        /// <param name="flipX">翻转</param>
        public static float DirToAngle(this Vector2 dir, bool flipX = false)
        {
            // With flipX, leftward directions are mirrored to face right, so (-1,0) gives 0
            // degrees rather than 180.
            if (flipX && dir.x < 0) dir = -dir;
            // Atan2 gives radians from -π to π, so the result is in degrees from -180 to 180.
            return (180 / (float)Math.PI) * Mathf.Atan2(dir.y, dir.x);
        }

        public static Vector2 Set(this Vector2 vector2, float? x, float? y)
        {
            // A null argument leaves that component unchanged; the struct is a copy, so callers
            // must use the return value.
            if (x != null) vector2.x = (float)x;
            if (y != null) vector2.y = (float)y;
            return vector2;
        }

        public static float SignDir(this float dir)
        {
            // Zero counts as negative: 0 gives -1.
            return dir > 0 ? 1 : -1;
        }

        public static T GetOrAddComponent<T>(this MonoBehaviour target) where T : Component
        {
            return GetOrAddComponent<T>(target.gameObject);
        }
        public static T GetOrAddComponent<T>(this GameObject target) where T : Component
        {
            T t = target.GetComponent<T>();
            if (t) return t;
            return target.AddComponent<T>();
        }

        public static T Select<T>(T e1, T e2)
        {
            // Random.value includes both 0 and 1, and e1 wins at exactly 0.5.
            return UnityEngine.Random.value <= 0.5f ? e1 : e2;
        }

        public static bool Happen(this float random)
        {
            // random is a percent chance, so 30 passes about 30% of the time; 100 or more always
            // passes, because the float Range includes its maximum.
            return UnityEngine.Random.Range(0f, 100f) <= random;
        }

        /// <summary>
        ///判断点是否在 任意多边形(点数组) 内
        /// </summary>
        public static bool ContainsPoint(UnityEngine.Vector2[] polyPoints, UnityEngine.Vector2 p)
        {
            // Even-odd ray test. Each edge from vertex j to vertex i that straddles p.y toggles
            // inside when p lies left of the edge's x at that height. The half-open bounds skip
            // horizontal edges, so the division never hits zero. For the square
            // (0,0),(2,0),(2,2),(0,2) and p (1,1), only the edges at x 2 and x 0 straddle; only 1
            // < 2 toggles, so p is inside. An empty array returns false.
            var j = polyPoints.Length - 1;
            var inside = false;
            for (int i = 0; i < polyPoints.Length; j = i++)
            {
                UnityEngine.Vector2 pI = polyPoints[i];
                UnityEngine.Vector2 pJ = polyPoints[j];
                if (((pI.y <= p.y) && (p.y < pJ.y)) || ((pJ.y <= p.y) && (p.y < pI.y)))
                {
                    if (p.x < (pJ.x - pI.x) * (p.y - pI.y) / (pJ.y - pI.y) + pI.x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        /// <summary>
        /// Treats the array as fixed slots: fills the first null slot, and returns false when none
        /// is left.
        /// </summary>
        public static bool Add<T>(this T[] array, T element) where T : class
        {
            var len = array.Length;
            for (int i = 0; i < len; i++)
            {
                if (array[i] == null)
                {
                    array[i] = element;
                    return true;
                }
            }
            return false;
        }

        public static int Count<T>(this T[] array)
        {
            int count = 0;
            var len = array.Length;
            for (int i = 0; i < len; i++)
            {
                if (array[i] != null) count++;
            }
            return count;
        }

        public static T CastTo<T>(this object value)
        {
            // This is an explicit cast, so a wrong type throws InvalidCastException, and unboxing
            // null into a value type throws NullReferenceException.
            return (T)value;
        }

        public static bool IsZero(this Vector2 vector2)
        {
            return vector2.x == 0 && vector2.y == 0;
        }

        public static bool IsGreaterThan(this Vector2 vector2, float num)
        {
            // True when either component's magnitude exceeds num: (0.2, -3) against 1 is true.
            return (Mathf.Abs(vector2.x) > num || Mathf.Abs(vector2.y) > num);
        }

        private static string ExceptionTitle(string title)
        {
            if (title == null) return string.Empty;
            return title + " 异常\n";
        }

        public static void Error(this Exception e, string title = null)
        {
            // Logs the title, message, stack trace and inner exception, one per line; a null title
            // adds nothing.
            Dbg.Error(string.Format("{0}{1}\n{2}\n{3}",
                ExceptionTitle(title),
                e.Message, e.StackTrace, e.InnerException));
        }

        public static void Error(this Exception e, object target)
        {
            e.Error(target.GetType().Name);
        }

        public static void Warning(this Exception e, string title = null)
        {

        }

        public static void Sort<T>(this IList<T> list, Comparison<T> comparison)
        {
            // A List<T> is sorted in place directly. Other lists are copied, sorted, and written
            // back slot by slot, so the caller's own instance holds the result. List.Sort is not
            // stable, so equal elements may change order.
            if (list is List<T>)
            {
                ((List<T>)list).Sort(comparison);
            }
            else
            {
                var lst = new List<T>(list);
                lst.Sort(comparison);
                //必须 控制在原空间
                for (int index = 0; index < list.Count; index++)
                {
                    list[index] = lst[index];
                }
            }
        }

        public static void Sort<T>(this IList<T> list)
        {
            // Works like the overload above but uses the default comparer, so a T without a
            // comparison makes the sort throw InvalidOperationException.
            if (list is List<T>)
            {
                ((List<T>)list).Sort();
            }
            else
            {
                var lst = new List<T>(list);
                lst.Sort();
                //必须 控制在原空间
                for (int index = 0; index < list.Count; index++)
                {
                    list[index] = lst[index];
                }
            }
        }

        /// <summary> 添加唯一元素到列表 </summary>
        public static bool Union<T>(this List<T> list, T entry)
        {
            if (list.Contains(entry)) return false;
            list.Add(entry);
            return true;
        }

        public static Vector3 SetNew(this Vector3 vector3, float? newX = null, float? newY = null, float? newZ = null)
        {
            if (newX != null) vector3.x = (float)newX;
            if (newY != null) vector3.y = (float)newY;
            if (newZ != null) vector3.z = (float)newZ;
            return vector3;
        }

        public static string EachToString(this IEnumerable list)
        {
            var str = "";
            foreach (var o in list)
            {
                str += o.ToString() + " ";
            }
            return str;
        }

        /// <summary>
        /// 设置激活
        /// </summary>
        public static bool SetActiveIf(this GameObject gameObject, bool active)
        {
            // Compares activeSelf, not activeInHierarchy, and returns true only when it actually
            // changed the flag.
            bool selfActive = gameObject.activeSelf;
            if (selfActive == active) return false;
            gameObject.SetActive(active);
            return true;
        }
    }
}
