/*
 * Gives a node by-reference access to its embedded ActorLinkNode chain field.
 */
namespace Core
{
    public interface ILinkNode<T> where T : class, ILinkNode<T>
    {
        ref ActorLinkNode<T> Link { get; }
    }
}
