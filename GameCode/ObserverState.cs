/*
 * Holds a serialized value and invokes OnChanged with the new value only when a set changes it
 * under the type's default equality comparer. The constructor sets the initial value without
 * notifying.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Generic observable wrapper used for lightweight state change notifications.
/// </summary>
[Serializable]
public class ObserverState<T>
{
    [SerializeField]
    private T _value;

    public UnityEvent<T> OnChanged = new UnityEvent<T>();

    public T Value
    {
        get
        {
            return _value;
        }

        set
        {
            if (!EqualityComparer<T>.Default.Equals(value, this._value))
            {
                this._value = value;
                OnChanged?.Invoke(value);
            }
        }
    }

    public ObserverState(T initialValue)
    {
        this._value = initialValue;
    }
}
