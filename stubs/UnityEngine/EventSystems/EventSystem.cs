// Stand-in for Unity's UnityEngine.EventSystems: EventSystem (no pointer input and no raycasters, so a raycast finds nothing), event data, RaycastResult, the handler interfaces, UIBehaviour and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components (a MonoBehaviour that the UI messages go through).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        /// <summary>The event system that is enabled last; null while there is none, as in Unity.</summary>
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => !s);
                // Each OnEnable moves the system to the end of the list, so the most recently
                // enabled one is returned. Unity also appends on enable but returns the first
                // entry and offers a setter to move one to the front, so there the earliest
                // enabled system is current.
                return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
            }
        }

        protected virtual void OnEnable()
        {
            s_Systems.Remove(this);
            s_Systems.Add(this);
        }

        protected virtual void OnDisable() => s_Systems.Remove(this);

        /// <summary>No raycaster runs here: the list is cleared and nothing is found.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, whereas Unity's BaseEventData keeps it and
        /// exposes currentInputModule and selectedObject through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }

        public GameObject pointerPress { get; set; }

        public InputButton button { get; set; } = InputButton.Left;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16,
    }

    /// <summary>Calls the callbacks of its entries for the event each handler method stands for.</summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get => m_Delegates ??= new List<Entry>();
            set => m_Delegates = value;
        }

        /// <summary>
        /// Only the six handler methods below call this, so entries for other types, such as
        /// PointerEnter, Scroll or Submit, never run here, whereas Unity's EventTrigger has a
        /// handler for every EventTriggerType.
        /// </summary>
        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback?.Invoke(eventData);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);

        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);

        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);

        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }
}
