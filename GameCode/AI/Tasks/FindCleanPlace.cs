/*
 * Picks seats from the room's preset items in a shuffled sequence, and writes each seat's entry
 * position and direction to the shared variables. The shuffled list is rebuilt only when the
 * shared room changes, and it is cleared when the behavior completes.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI/Clean")]
    public class FindCleanPlace : Action
    {
        public SharedRoom room;
        public SharedVector2 pos;
        public SharedVector2 dir;
        
        private Room _room;
        private PickArray<RoomItem> _items;
        
        public override void OnBehaviorComplete()
        {
            _room = null;
            _items = null;
        }

        public override void OnStart()
        {
            // Later runs on the same room reuse the existing shuffled list instead of shuffling
            // again.
            if (_room != room.Value)
            {
                _room = room.Value;
                _items = new PickArray<RoomItem> {type = PickArray<RoomItem>.PickType.Seq};
                var itemsWithoutOccupied = _room.FindPresetItems();
                // Shuffled once per room, so successive picks follow one random order.
                itemsWithoutOccupied.RandomSort();
                //不会处理占用
                _items.array = itemsWithoutOccupied;
            }
        }

        public override TaskStatus OnUpdate()
        {
            var seat = _items.Pick().Preset.FindRandomSeat();
            pos.Value = seat.EnterPos;
            dir.Value = seat.EnterDir;
            
            return TaskStatus.Success;
        }
    }
}
