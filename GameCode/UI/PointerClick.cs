/*
 * Turns pointer clicks into a serializable ClickEvent, but only when ClickLimiter accepts the
 * release position against the press position it recorded on pointer down. Code listeners can be
 * added as parameterless actions, and inspector listeners through the public event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace GameCode.UI
{
    public class PointerClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        private readonly ClickLimiter _clickLimiter = new ClickLimiter();
        public ClickEvent clickEvent = new ClickEvent();

        public void AddListener(System.Action action)
        {
            // The wrapper delegate is not returned, so a listener added here cannot later be
            // removed on its own.
            clickEvent.AddListener((arg0) =>
            {
                action?.Invoke();
            });
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _clickLimiter.OnClickDown(eventData.pressPosition);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // 防止滑动的时候触发点击
            if (_clickLimiter.OnClickUp(eventData.position))
            {
                clickEvent?.Invoke(eventData);
            }
        }
    }

    [Serializable]
    public class ClickEvent : UnityEvent<PointerEventData>
    {
    }
}
