// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup, InputField): no pointer input arrives; a click is onClick.Invoke() or OnPointerClick, and a toggle's isOn fires onValueChanged and switches its group as Unity's does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3,
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !interactable) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        /// <summary>
        /// Setting a new value fires onValueChanged. Inside an active group, turning one on turns the others off,
        /// and where the group allows no switch-off its last toggle on stays on.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.IsActive() && IsActive())
                {
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                    {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>Leaves the old group, joins the new one while active; a toggle that is on becomes its group's one toggle on.</summary>
        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup == null || !IsActive()) return;
            newGroup.RegisterToggle(this);
            if (m_IsOn) newGroup.NotifyToggleOn(this);
        }

        protected virtual void OnEnable() => SetToggleGroup(m_Group, false);

        protected virtual void OnDisable() => SetToggleGroup(null, false);
    }

    /// <summary>The toggles of a group: one on turns the others off.</summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        /// <summary>Turns every other toggle of the group off (each fires its onValueChanged).</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in m_Toggles.ToArray())
            {
                if (other != toggle) other.isOn = false;
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Any(t => t && t.isOn);
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }
}
