/*
 * Gives guests their routes and in-room activities. An ordered list of exit rooms defines the
 * sequence a guest moves through, and locked room types are skipped. In-room actions are created
 * on first request for each ActionType and cached in a keyed list, each with the behaviour tree
 * chosen for its type. The random picker first drops actions that are running or cooling down,
 * then falls back to Idle when nothing is left.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;
using GameCode.Data;
using GameCode.AI;
using UnityEngine;

namespace GameCode
{
    public class SchedulerGuest : Singleton<SchedulerGuest>
    {
        /// <summary>
        /// The first configured exit room is the default; the list must hold at least one entry.
        /// </summary>
        private GuestOutRoom DefaultOut => outRooms[0];
        /// <summary>
        /// The order of entries defines the route that NextOutRoomAction walks.
        /// </summary>
        public List<GuestOutRoom> outRooms;
        
        private GuestOutRoom NextOutRoom(GuestOutRoom current)
        {
            var curIndex = outRooms.IndexOf(current);
            if (curIndex == -1)
                return null;
            var next = curIndex + 1;
            if (next >= outRooms.Count)
                return null;
            return outRooms[next];
        }

        public GuestOutRoom FindOutRoom(RoomType roomType)
        {
            foreach (var room in outRooms)
            {
                if (room.roomType == roomType)
                {
                    return room;
                }
            }

            return null;
        }
        
        public GuestInRoomAction FindGuestRoomActionRandom(List<ActionType> acts, MyActions actions)
        {
            GuestRoomActionsFilter(acts, actions);
            // If filtering leaves nothing, the guest gets the Idle action.
            var actType = acts.Count <= 0 ? ActionType.Idle : Utility.Random(acts);
            return FindGuestRoomAction(actType);
        }

        /// <summary>
        /// Removes entries from the caller's list itself. Actions with no record are kept, as are
        /// recorded ones that are not acting and are either before startTime + timeLength or past
        /// startTime + timeLength + cd.
        /// </summary>
        private void GuestRoomActionsFilter(List<ActionType> input, MyActions actions)
        {
            if (input == null || input.Count <= 0) return;
            input.RemoveAll((ActionType a) => {
                var da = actions.FindAction(a);
                if (da == null)
                    return false;
                if (da.state == ActionState.Acting) //过滤掉正在act的
                    return true;
                var timeNow = TimeSystem.totalTime;
                // Checked first so a finished action whose cd has passed becomes available again.
                if (da.startTime + da.Config.timeLength + da.Config.cd < timeNow) //过了cd
                    return false;
                // Example: startTime 100, timeLength 10, cd 20: at 105 it is kept, at 115 it is
                // removed while cooling down, and at 135 it is kept again.
                if (da.startTime + da.Config.timeLength < timeNow) //已经干完了
                    return true;
                return false;
            });
        }

        public GuestInRoomAction FindSleepAction()
        {
            var act = FindGuestRoomAction(ActionType.Sleep);
            if(act == null)
                this.ErrorT("FindSleepAction");
            return act;
        }
        
        public GuestInRoomAction FindGuestRoomAction(ActionType type)
        {
            // Actions are keyed by the ActionType's int value, through DictKey.
            var act = inRoomActions.Find((int)type);
            if (act == null)
            {
                act = new GuestInRoomAction
                {
                    actionId = type,
                    behavior = GetGuestRoomBehaviour(type)
                };
                // Cached after creation, so each ActionType gets one shared instance with its tree
                // looked up once.
                inRoomActions.Add(act);
            }

            return act;
        }

        public DictList<GuestInRoomAction> inRoomActions = new DictList<GuestInRoomAction>(32);

        private BehaviorDesigner.Runtime.ExternalBehaviorTree GetGuestRoomBehaviour(ActionType type)
        {
            if (type == ActionType.Idle)
                return ClassSingleton<AssetManager>.instance.GetFromTypeGroup<BehaviorDesigner.Runtime.ExternalBehaviorTree>("Idle");
            if (type == ActionType.Sleep)
                return ClassSingleton<AssetManager>.instance.GetFromTypeGroup<BehaviorDesigner.Runtime.ExternalBehaviorTree>("GotoSleep");
            // Every type other than Idle and Sleep shares the generic room-item tree.
            return ClassSingleton<AssetManager>.instance.GetFromTypeGroup<BehaviorDesigner.Runtime.ExternalBehaviorTree>("UseGuestRoomItemAction");
        }
        
        public GuestOutRoom NextOutRoomAction(int roomType)
        {
            //默认的出口房间
            if (roomType == 0)
            {
                // A roomType of 0 means the guest starts on the route, so the first exit room is
                // returned.
                return DefaultOut;
            }
            
            var type = (RoomType)roomType;
            var curRoom = FindOutRoom(type);
            if (curRoom == null)
                return null;
            var nextRoom = NextOutRoom(curRoom);
            if (nextRoom == null)
                return null;
            
            // Example: with rooms A, B, C and no unlocked room of type B, a call from A recurses
            // from B and returns C, or null when C is the last entry and has no successor.
            if (!ClassSingleton<RoomManager>.instance.AnyUnlockedOfType(nextRoom.roomType))
            {
                return NextOutRoomAction((int)nextRoom.roomType);
            }

            return nextRoom;
        }
    }

    [Serializable]
    public class GuestOutRoom
    {
        public RoomType roomType;

        public BehaviorDesigner.Runtime.ExternalBehaviorTree GetBehaviour()
        {
            if (roomType == RoomType.GuestRoom)
            {
                // Guest rooms use their own tree, and every other exit room type uses the
                // queue-and-order tree.
                return ClassSingleton<AssetManager>.instance.GetFromTypeGroup<BehaviorDesigner.Runtime.ExternalBehaviorTree>("GoGuestRoom");
            }

            return ClassSingleton<AssetManager>.instance.GetFromTypeGroup<BehaviorDesigner.Runtime.ExternalBehaviorTree>("QueueAndOrder");
        }
    }

    public class GuestInRoomAction : IDictListEntry
    {
        public ActionType actionId;
        public BehaviorDesigner.Runtime.ExternalBehaviorTree behavior;

        private ConfigAction.Data _config;
        /// <summary>
        /// Looked up on first access and cached; a null lookup result is not cached, so it is tried
        /// again next time.
        /// </summary>
        public ConfigAction.Data Config => _config ?? (_config = ConfigAction.FindAction(actionId));
        
        public int DictKey => (int)actionId;
    }
}
