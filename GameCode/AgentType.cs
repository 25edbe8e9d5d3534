/*
 * Kinds of agent; the explicit values leave a gap before Custom.
 */
using UnityEngine;

namespace GameCode
{
    public enum AgentType
    {
        Human = 0,
        Vehicle = 1,
        Custom = 100,
    }
}
