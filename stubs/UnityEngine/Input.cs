// Stand-in for Unity's input: the legacy Input class (no input: zeros and false, no touches), Touch, and UnityEngine.InputSystem's keyboard (none is connected, so nothing is pressed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        public static bool touchSupported => false;

        public static int touchCount => 0;

        public static Vector3 mousePosition => Vector3.zero;

        /// <summary>There are no touches: any index is out of range, as in Unity.</summary>
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static float GetAxis(string axisName) => 0f;

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
    }

    /// <summary>A key's state: never pressed (no device sends input).</summary>
    public class KeyControl
    {
        public bool wasPressedThisFrame => false;
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        /// <summary>No keyboard is connected.</summary>
        public static Keyboard current => null;

        public KeyControl this[Key key]
        {
            get
            {
                if (!m_Keys.TryGetValue(key, out var control)) m_Keys[key] = control = new KeyControl();
                return control;
            }
        }
    }
}
