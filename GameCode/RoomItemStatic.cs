/*
 * A fixed room item that is always unlocked and has no item type and no item data; any assigned
 * ItemData is discarded.
 */
using Config;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    public class RoomItemStatic : RoomItem
    {
        public override bool Unlocked => true;

        public override ItemType ItemType => ItemType.None;

        public override ItemData ItemData
        {
            set { }
            get { return null; }
        }

        protected override void Awake()
        {
            Preset = GetComponentInChildren<RoomItemPreset>();
            foreach (var s in Preset.seats)
            {
                // Seat positions of a static item are read as world coordinates instead of
                // relative to the table.
                s.useLocalPos = false;
            }

            // Disabling the component stops its per-frame callbacks.
            enabled = false;
        }
    }
}
