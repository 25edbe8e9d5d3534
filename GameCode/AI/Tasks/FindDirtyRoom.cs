/*
 * Asks the room manager for a dirty guest room and, when one exists, writes that room and its
 * centre position into shared variables for later tasks, then succeeds.
 */
using System;
using Core;
using UnityEngine;
using BehaviorDesigner;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class FindDirtyRoom : Action
    {
        public SharedRoom dirtyRoom;
        public SharedVector2 position;


        public override TaskStatus OnUpdate()
        {
            var findRoom = RoomManager.instance.FindDirtyGuestRoom();
            // With no dirty room the task fails and leaves both shared variables unchanged.
            if (findRoom == null)
                return TaskStatus.Failure;

            dirtyRoom.Value = findRoom;
            position.Value = findRoom.CenterPos;
            return TaskStatus.Success;
        }
    }
}
