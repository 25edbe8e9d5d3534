/*
 * Declares shared variable types for Room and RoomItem so tasks can pass them through the tree.
 * Each implicit conversion wraps a plain value in a new variable.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    [Serializable]
    public class SharedRoom : SharedVariable<Room>
    {
        public static implicit operator SharedRoom(Room value) { return new SharedRoom { Value = value }; }
    }

    [Serializable]
    public class SharedRoomItem : SharedVariable<RoomItem>
    {
        public static implicit operator SharedRoomItem(RoomItem value)
        {
            return new SharedRoomItem { Value = value };
        }
    }
}
