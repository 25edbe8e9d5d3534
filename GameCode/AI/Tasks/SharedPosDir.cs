/*
 * Shared variable type for PosDir values; the implicit conversion wraps a value in a new variable.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
    [Serializable]
    public class SharedPosDir : SharedVariable<PosDir>
    {
        public static implicit operator SharedPosDir(PosDir value) { return new SharedPosDir { Value = value }; }
    }
}
