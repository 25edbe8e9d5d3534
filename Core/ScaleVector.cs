/*
 * Supplies Sum and MulFloat for ScaleValue with Vector2 and Vector3, using Unity's component-wise
 * addition and scalar multiplication.
 */
using System;
using UnityEngine;

namespace Core
{
    [Serializable]
    public class ScaleVector2 : ScaleValue<Vector2>
    {
        public ScaleVector2(Vector2 value) : base(value)
        {
        }

        protected override Vector2 Sum(Vector2 v1, Vector2 v2) => v1 + v2;

        /// <summary>
        /// Every component is scaled by the same factor; for example, (1, 2) times 3 gives (3, 6).
        /// </summary>
        protected override Vector2 MulFloat(Vector2 v1, float v2) => v1 * v2;
    }
    
    [Serializable]
    public class ScaleVector3 : ScaleValue<Vector3>
    {
        public ScaleVector3(Vector3 value) : base(value)
        {
        }

        protected override Vector3 Sum(Vector3 v1, Vector3 v2) => v1 + v2;

        protected override Vector3 MulFloat(Vector3 v1, float v2) => v1 * v2;
    }
}
