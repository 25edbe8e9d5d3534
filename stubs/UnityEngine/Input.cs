// Stand-in for Unity's input: the legacy Input class (no input: zeros and false, no touches), Touch, Cursor, and UnityEngine.InputSystem (no device is connected, so nothing is pressed).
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

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
        Escape = 60,
    }

    /// <summary>A key's state: never pressed (no device sends input).</summary>
    public class KeyControl
    {
        public bool wasPressedThisFrame => false;
    }

    public class AxisControl
    {
        public float ReadValue() => 0f;
    }

    public class Vector2Control
    {
        public AxisControl x { get; } = new AxisControl();

        public AxisControl y { get; } = new AxisControl();
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        /// <summary>No keyboard is connected.</summary>
        public static Keyboard current => null;

        public KeyControl escapeKey => this[Key.Escape];

        public KeyControl this[Key key]
        {
            get
            {
                if (!m_Keys.TryGetValue(key, out var control)) m_Keys[key] = control = new KeyControl();
                return control;
            }
        }
    }

    public class Mouse
    {
        /// <summary>No mouse is connected.</summary>
        public static Mouse current => null;

        public Vector2Control position { get; } = new Vector2Control();
    }

    /// <summary>An action bound to no device: never pressed, reads default values.</summary>
    public class InputAction
    {
        public InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool IsPressed() => false;

        public TValue ReadValue<TValue>() where TValue : struct => default;
    }

    /// <summary>The project-wide actions: any name finds an action that no device drives.</summary>
    public class InputActionAsset : ScriptableObject
    {
        private readonly Dictionary<string, InputAction> m_Actions = new Dictionary<string, InputAction>();

        public InputAction FindAction(string actionNameOrId)
        {
            if (!m_Actions.TryGetValue(actionNameOrId, out var action)) m_Actions[actionNameOrId] = action = new InputAction(actionNameOrId);
            return action;
        }
    }

    public static class InputSystem
    {
        private static InputActionAsset s_Actions;

        public static InputActionAsset actions => s_Actions ??= ScriptableObject.CreateInstance<InputActionAsset>();
    }
}
