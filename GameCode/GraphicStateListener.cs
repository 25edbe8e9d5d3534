/*
 * Targets a UI Text. On entering a matching state, it sets the text's color when the ColorValue
 * switch is on.
 */
using UnityEngine.UI;

namespace GameCode
{
    public class GraphicStateListener : StateListener<Text, GraphicStateListener.StateData>
    {
        [System.Serializable]
        public class StateData : StateComponentData
        {
            public ColorValue color;

            protected override void OnStateEnter()
            {
                if (color.enabled)
                {
                    Target.color = color.value;
                }
            }
        }
    }
}
