// Stand-in for Behavior Designer's shared variables: SharedVariable, SharedVariable<T> and the built-in Shared* types.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// A value that tasks read and write. A variable with a Name and IsShared set is the tree's variable of that name: when a tree
    /// is built, a task field holding such a variable is bound to the tree's own copy (IsGlobal: to the GlobalVariables one).
    /// </summary>
    [Serializable]
    public abstract class SharedVariable
    {
        [SerializeField] private string mName = string.Empty;
        [SerializeField] private bool mIsShared;
        [SerializeField] private bool mIsGlobal;

        public string Name
        {
            get => mName;
            set => mName = value;
        }

        public bool IsShared
        {
            get => mIsShared;
            set => mIsShared = value;
        }

        public bool IsGlobal
        {
            get => mIsGlobal;
            set => mIsGlobal = value;
        }

        /// <summary>Shared, but bound to no variable ("None" in the editor).</summary>
        public bool IsNone => mIsShared && string.IsNullOrEmpty(mName);

        public abstract object GetValue();

        public abstract void SetValue(object value);

        public override string ToString() => GetValue()?.ToString() ?? "(null)";

        /// <summary>A new variable that holds the value: the built-in type for it, else a SharedObject or a plain holder.</summary>
        internal static SharedVariable ForValue(object value)
        {
            SharedVariable variable;
            switch (value)
            {
                case bool _: variable = new SharedBool(); break;
                case int _: variable = new SharedInt(); break;
                case float _: variable = new SharedFloat(); break;
                case string _: variable = new SharedString(); break;
                case Vector2 _: variable = new SharedVector2(); break;
                case Vector3 _: variable = new SharedVector3(); break;
                case GameObject _: variable = new SharedGameObject(); break;
                case Transform _: variable = new SharedTransform(); break;
                case UnityEngine.Object _: variable = new SharedObject(); break;
                default: variable = new SharedValue(); break;
            }
            variable.SetValue(value);
            return variable;
        }

        /// <summary>Holds a value of a type that no built-in variable holds.</summary>
        [Serializable]
        private sealed class SharedValue : SharedVariable<object>
        {
        }
    }

    [Serializable]
    public abstract class SharedVariable<T> : SharedVariable
    {
        [SerializeField] protected T mValue;

        public T Value
        {
            get => mValue;
            set => mValue = value;
        }

        public override object GetValue() => mValue;

        public override void SetValue(object value)
        {
            if (value == null) mValue = default;
            else if (value is T t) mValue = t;
            else mValue = (T)Convert.ChangeType(value, typeof(T));
        }
    }

    [Serializable]
    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value) => new SharedBool { mValue = value };
    }

    [Serializable]
    public class SharedInt : SharedVariable<int>
    {
        public static implicit operator SharedInt(int value) => new SharedInt { mValue = value };
    }

    [Serializable]
    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) => new SharedFloat { mValue = value };
    }

    [Serializable]
    public class SharedString : SharedVariable<string>
    {
        public static implicit operator SharedString(string value) => new SharedString { mValue = value };
    }

    [Serializable]
    public class SharedVector2 : SharedVariable<Vector2>
    {
        public static implicit operator SharedVector2(Vector2 value) => new SharedVector2 { mValue = value };
    }

    [Serializable]
    public class SharedVector3 : SharedVariable<Vector3>
    {
        public static implicit operator SharedVector3(Vector3 value) => new SharedVector3 { mValue = value };
    }

    [Serializable]
    public class SharedGameObject : SharedVariable<GameObject>
    {
        public static implicit operator SharedGameObject(GameObject value) => new SharedGameObject { mValue = value };
    }

    [Serializable]
    public class SharedTransform : SharedVariable<Transform>
    {
        public static implicit operator SharedTransform(Transform value) => new SharedTransform { mValue = value };
    }

    [Serializable]
    public class SharedObject : SharedVariable<UnityEngine.Object>
    {
        public static implicit operator SharedObject(UnityEngine.Object value) => new SharedObject { mValue = value };
    }
}
