/*
 * Succeeds only when the guest's group has a car, and fails when the guest is missing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI/Car")]
    public class FindCar : Action
    {
        public SharedGameObject guest;

        public override TaskStatus OnUpdate()
        {
            if (guest.Value == null)
            {
                Dbg.Error($"{GetType()}:guest missing");
                return TaskStatus.Failure;
            }
            // Uses Unity's object truth test, so a destroyed car counts as no car.
            if (!guest.Value.GetComponent<GuestController>().Group.car)return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }
}
