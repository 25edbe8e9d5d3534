/*
 * Applies per-state button settings. When a matching state is entered, each switched-on value
 * overwrites the target button's interactable flag or transition style. Switched-off values leave
 * the button as it is.
 */
using UnityEngine.UI;

namespace GameCode
{
    public class ButtonStateListener : StateListener<Button, ButtonStateListener.ButtonStateData>
    {
        [System.Serializable]
        public class ButtonStateData : StateComponentData
        {
            public BoolValue interactable;
            public ButtonTransition transition;

            protected override void OnStateEnter()
            {
                if (interactable.enabled)
                {
                    Target.interactable = interactable.value;
                }
                
                if (transition.enabled)
                {
                    Target.transition = transition.value;
                }
            }
        }
    }
}
