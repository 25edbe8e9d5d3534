/*
 * Applies one bool to a list of target objects. Each Changes entry can toggle activity, possibly
 * inverted, swap colour or sprite, and raise events, according to its flags. ToggleHelper's
 * OnChange runs every entry in array order.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameCode.UI
{
    [Obsolete]
    public class ToggleHelper : MonoBehaviour
    {
        [Serializable]
        public class UnityEventBool : UnityEvent<bool>
        {
        }

        [Serializable]
        public class Changes
        {
            public GameObject gameObject;
            public bool changeActive;
            public bool reverse;
            public bool changeColor;
            public Color activeColor;
            public Color inactiveColor;
            public bool changeEvent;
            public UnityEventBool onChange;
            public bool changeSprite;
            public Sprite activeSprite;
            public Sprite inactiveSprite;
            public bool checkedEvent;
            public UnityEvent onChecked;

            public void OnChange(bool active)
            {
                if (changeActive)
                {
                    // With reverse set, the target is shown when the bool is false.
                    gameObject.SetActive(reverse ? !active : active);
                }

                if (changeColor)
                {
                    Graphic graphic = gameObject.GetComponent<Graphic>();
                    // This return leaves the whole method, so a target without a Graphic also
                    // skips the sprite and event steps below. The same applies to a missing Image
                    // in the sprite step.
                    if (graphic == null)
                        return;
                    if (active)
                    {
                        graphic.color = activeColor;
                    }
                    else
                    {
                        graphic.color = inactiveColor;
                    }
                }
                
                if (changeSprite)
                {
                    Image graphic = gameObject.GetComponent<Image>();
                    if (graphic == null)
                        return;
                    if (active)
                    {
                        graphic.sprite = activeSprite;
                    }
                    else
                    {
                        graphic.sprite = inactiveSprite;
                    }
                }

                if (changeEvent)
                {
                    onChange?.Invoke(active);
                }

                // onChecked is raised only for true and is gated by changeEvent, so an entry must
                // have changeEvent on for either event to fire.
                if (changeEvent && active)
                {
                    onChecked?.Invoke();
                }
            }
        }

        public Changes[] changes;

        /// <summary>
        /// Hides this object when passed true and shows it when passed false.
        /// </summary>
        public void SetInActive(bool active)
        {
            gameObject.SetActive(!active);
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void OnChange(bool active)
        {
            foreach (Changes change in changes)
            {
                change.OnChange(active);
            }
        }
    }
}
