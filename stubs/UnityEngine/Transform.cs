// Stand-in for Unity's Transform and RectTransform: the hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = new Quaternion(0, 0, 0, 1);
        private Vector3 m_LocalScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        /// <summary>
        /// A root transform is left as it is, while Unity reorders root objects within their scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            var siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            var wasActive = gameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (p != null && p.gameObject.m_IsAsset != gameObject.m_IsAsset) Player.MoveToScene(gameObject, !p.gameObject.m_IsAsset);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = p == null ? new Vector3(1, 1, 1) : p.lossyScale;
                m_LocalScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            var isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Player.OnHierarchyActiveChanged(gameObject, isActive);
        }

        // ---- local and world values ----

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = Valid(value);
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Multiplies local scales axis by axis and ignores rotation, so it matches Unity only when
        /// no ancestor is rotated. Unity's value approximates the skew that rotated parents can
        /// cause.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return m_LocalScale;
                var p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : Mul(m_Parent.rotation, m_LocalRotation);
            set => m_LocalRotation = m_Parent == null ? Valid(value) : Mul(Inverse(m_Parent.rotation), Valid(value));
        }

        public Vector3 up => Rotate(rotation, new Vector3(0, 1, 0));

        public Vector3 TransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var r = Rotate(rotation, new Vector3(p.x * s.x, p.y * s.y, p.z * s.z));
            var o = position;
            return new Vector3(o.x + r.x, o.y + r.y, o.z + r.z);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var o = position;
            var r = Rotate(Inverse(rotation), new Vector3(p.x - o.x, p.y - o.y, p.z - o.z));
            var s = lossyScale;
            return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z));
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            var d = relativeTo == Space.World ? translation : Rotate(rotation, translation);
            var p = position;
            position = new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(xAngle, yAngle, zAngle, Space.Self);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            var q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) m_LocalRotation = Mul(m_LocalRotation, q);
            else rotation = Mul(q, rotation);
        }

        // ---- quaternion helpers (kept here so the hierarchy needs only the fields of Quaternion) ----

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        // Unity takes the zero quaternion (a default Quaternion, e.g. an optional parameter's new()) as the identity.
        private static Quaternion Valid(Quaternion q) => q.x == 0 && q.y == 0 && q.z == 0 && q.w == 0 ? new Quaternion(0, 0, 0, 1) : q;

        internal static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            var r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0)), Inverse(q));
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }

        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Taken straight from localPosition because there are no anchors here. This matches Unity
        /// only when the anchors meet at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The size is sizeDelta alone, as in Unity when the anchors coincide. With anchors apart,
        /// Unity adds their span.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
