/*
 * Lets callers hand an object a 2D direction vector.
 */
using UnityEngine;

namespace GameCode
{
    public interface IDirection
    {
        void SetDirection(Vector2 dir);
    }
}
