/*
 * On entering a matching state, sets the target MonoBehaviour's enabled flag and its GameObject's
 * active flag. Each is set only when its own switch is on; the others keep their current values.
 */
using UnityEngine;

namespace GameCode
{
    public class ComponentStateListener : StateListener<MonoBehaviour, ComponentStateListener.StateData>
    {
        [System.Serializable]
        public class StateData : StateComponentData
        {
            public BoolValue enabled;
            public BoolValue gameObjectActive;

            protected override void OnStateEnter()
            {
                if (enabled.enabled)
                {
                    Target.enabled = enabled.value;
                }
            
                if (gameObjectActive.enabled)
                {
                    Target.gameObject.SetActive(gameObjectActive.value);
                }
            }
        }
    }
}
