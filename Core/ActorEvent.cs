/*
 * Integer event codes for an actor entering and for one exiting.
 */
namespace Core
{
    public class ActorEvent
    {
        public const int Enter = 1;
        public const int Exit = 2;
    }
}
