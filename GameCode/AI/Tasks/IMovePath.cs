/*
 * Lets a task hand a MoveTowards path object to an implementer.
 */
namespace GameCode.AI.Tasks
{
    public interface IMovePath
    {
        MoveTowards MovePath { set; }

    }
}
