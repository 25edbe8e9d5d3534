/*
 * A resettable pooled item that exposes its Unity GameObject.
 */
using UnityEngine;

namespace Core
{
    public interface IPoolGameObject : IPoolReset
    {
        GameObject gameObject { get; }
    }
}
