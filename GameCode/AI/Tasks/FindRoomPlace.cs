/*
 * Picks a place of the requested type in a room and writes its position and facing into shared
 * variables. The room is the shared one or, when that is empty, the first room of the configured
 * type. With shortest set, the lookup runs asynchronously through the agent's Seeker: OnStart
 * clears a done flag, the callback sets it, and OnUpdate reports Running until then. Otherwise the
 * place is found and stored at once.
 */
using System;
using Config;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;

    [Serializable]
    [TaskCategory("AI/Room")]
    public class FindRoomPlace : Action
    {
        public RoomType roomType;
        public SharedRoom room;
        public SharedVector2 pos;
        public SharedVector2 dir;
        public RoomPlaceType type = RoomPlaceType.Enter;
        public bool shortest; // 最短路径
        
        private Pathfinding.Seeker _seeker;
        private bool _isDone;
        private Room _room;

        public override void OnStart()
        {
            // Reset on every start so a rerun waits for its own callback instead of reusing the
            // previous run's result.
            _isDone = false;
            // Index 0 selects the first room of roomType known to the manager; a room already in
            // the shared variable takes priority.
            _room = room.Value == null ? RoomManager.instance.FindOfType(roomType, 0) : room.Value;
            _seeker = GetComponent<Pathfinding.Seeker>();
            if (shortest)
            {
                _room.FindShortestRoomPlace(_seeker, type, (info) =>
                {
                    SetRoomPlace(info);
                    _isDone = true;
                });
            }
            else
            {
                _isDone = true;
                SetRoomPlace(_room.FindPlace(type));
            }
        }

        private void SetRoomPlace(PlaceInfo pi)
        {
            if (pi != null)
            {
                var posDir = pi.Get();
                pos.Value = posDir.position;
                dir.Value = Direction.ToVector2(posDir.direction);
            }
            else
            {
                // When no place of the requested type comes back, the room's first place is used
                // instead, so both branches write the shared position and direction.
                pi = _room.places[0];
                var posDir = pi.Get();
                pos.Value = posDir.position;
                dir.Value = Direction.ToVector2(posDir.direction);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (_isDone) return TaskStatus.Success;
            return TaskStatus.Running;
        }
    }
}
