/*
 * Shortcuts that attach a controller to the engine's actor, creating and registering one if
 * needed, or detach it.
 */
using UnityEngine;

namespace Core
{
    public static class ActorExtension
    {
        public static void Register(this IActorController target)
        {
            ActorEngine.instance.AddController(target, true);
        }

        public static void UnRegister(this IActorController target)
        {
            ActorEngine.instance.RemoveController(target);
        }
    }
}
