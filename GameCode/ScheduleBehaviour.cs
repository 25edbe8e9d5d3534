/*
 * Base for behaviours a schedule starts, keeping a reference back to the schedule that owns it.
 */
#region

using BehaviorDesigner.Runtime;
using Core;
using GameCode.AI;
using GameCode.AI.Tasks;
using GameCode.Data;
using UnityEngine;
using Object = UnityEngine.Object;
using SharedVariable = BehaviorDesigner.Runtime.SharedVariable;

#endregion

namespace GameCode
{
    public class ScheduleBehaviour
    {
        public Schedule owner; 
    }
}
