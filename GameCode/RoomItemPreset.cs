/*
 * A seat table placed under a Room. It is mirrored when the room setting says so or when its
 * parent is flipped, and it reports every seat taken or freed to the room. base.Awake runs first,
 * so the seats are bound before the room is looked up.
 */
using GameCode.AI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace GameCode
{
    public class RoomItemPreset : Table<Seat>
    {
        private Room _room;

        public override bool IsMirror => _room.setting.mirror || base.IsMirror;

        protected override void Awake()
        {
            base.Awake();
            _room = GetComponentInParent<Room>();
        }

        private void OnDestroy()
        {
            Addressables.ReleaseInstance(gameObject);
        }

        public override void OnSeatIn(Seat seat)
        {
            _room.OnRoomSeatChange();
        }

        public override void OnSeatOut(Seat seat)
        {
            _room.OnRoomSeatChange();
        }
    }
}
