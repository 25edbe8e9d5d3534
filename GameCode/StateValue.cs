/*
 * Serializable value paired with an enabled switch. Listeners apply the value only when the switch
 * is on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode
{
    [Serializable]
    public class StateValue<T>
    {
        public bool enabled;
        public T value;
    }

    [Serializable]
    public class ButtonTransition : StateValue<Selectable.Transition> { }

    [Serializable]
    public class BoolValue : StateValue<bool> { }

    [Serializable]
    public class ColorValue : StateValue<Color> { }
}
