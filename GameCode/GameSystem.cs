/*
 * Provides a shared IGameSystem marker and two abstract singleton bases, so game systems built on
 * either Singleton or ClassSingleton carry the same type.
 */
using Core;
using UnityEngine;

namespace GameCode
{
    public interface IGameSystem
    {
    }

    public abstract class GameSystem<T> : Singleton<T>, IGameSystem where T : GameSystem<T>
    {
        protected GameSystem()
        {
        }
    }

    public abstract class ClassGameSystem<T> : ClassSingleton<T>, IGameSystem where T : ClassGameSystem<T>, new()
    {
        protected ClassGameSystem()
        {
        }
    }
}
