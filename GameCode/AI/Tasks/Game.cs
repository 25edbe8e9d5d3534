/*
 * Three actions switch game systems on or off from a shared bool and succeed in the same update.
 * One sets the TimeSystem Active flag, one calls HotelManager.SetActive, and GameActive does both.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI/Game")]
    public class GameTimeActive : Action
    {
        public SharedBool active;

        public override TaskStatus OnUpdate()
        {
            ClassSingleton<TimeSystem>.instance.Active = active.Value;
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Game")]
    public class HotelActive : Action
    {
        public SharedBool active;
        public override TaskStatus OnUpdate()
        {
            HotelManager.instance.SetActive(active.Value);
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Game")]
    public class GameActive : Action
    {
        public SharedBool active;

        public override TaskStatus OnUpdate()
        {
            // This has the same effect as running HotelActive and then GameTimeActive in a single
            // task.
            HotelManager.instance.SetActive(active.Value);
            ClassSingleton<TimeSystem>.instance.Active = active.Value;
            return TaskStatus.Success;
        }
    }
}
