/*
 * Marks whether an AI agent is currently performing an action.
 */
using UnityEngine;

namespace GameCode.AI
{
    public enum ActionState
    {
        None,
        Acting,
    }
}
