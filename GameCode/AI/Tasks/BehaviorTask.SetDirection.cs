/*
 * Turns the target object, or the task's own object, to face a direction through its IDirection
 * component. The direction comes either from the dirType enum or from the raw direction vector. A
 * missing component is logged but still returns Success, so the tree carries on.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class SetDirection : Action
    {
        public SharedGameObject target;
        public SharedVector2 direction;
        public bool useDirType;
        public Direction.Type dirType;

        public override TaskStatus OnUpdate()
        {
            var targetGo = GetDefaultGameObject(target.Value);
            var dir = targetGo.GetComponent<IDirection>();
            if (dir == null)
            {
                Core.Dbg.Error($"设置方向失败:{targetGo}");
                return TaskStatus.Success;
            }

            if (useDirType)
            {
                dir.SetDirection(Direction.ToVector2(dirType));
            }
            else
            {
                dir.SetDirection(direction.Value);    
            }
            return TaskStatus.Success;
        }
    }
}
