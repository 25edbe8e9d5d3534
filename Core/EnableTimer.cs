/*
 * Deactivates or destroys its GameObject once timer's cd has elapsed since the last enable.
 */
using UnityEngine;

namespace Core
{
    public class EnableTimer : MonoBehaviour
    {
        public enum Behaviour
        {
            Inactive,
            Destroy
        }

        public DeltaTimeCd timer;
        public Behaviour behaviour;

        private void OnEnable()
        {
            // Restarting at zero on every enable gives a reactivated object a full period again.
            timer.Reset();
        }

        private void Update()
        {
            // Update's default reset subtracts cd, so under Destroy the next firing is one full cd
            // later.
            if (timer.Update(Time.deltaTime))
            {
                switch (behaviour)
                {
                    case Behaviour.Inactive:
                        gameObject.SetActive(false);
                        break;
                    case Behaviour.Destroy:
                        Destroy(gameObject);
                        break;
                }
            }
        }
    }
}
