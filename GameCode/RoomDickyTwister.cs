/*
 * Room type with no usable item types (it returns null), whose agents play the eat animation for
 * any item.
 */
using Config;
using GameCode.AI;

namespace GameCode
{
    public class RoomDickyTwister : Room
    {
        public override ItemType[] GetUsableItemTypes()
        {
            return null;
        }

        public override AgentAnimType ParseAnimType(ItemType itemType)
        {
            return AgentAnimType.Eat;
        }
    }
}
