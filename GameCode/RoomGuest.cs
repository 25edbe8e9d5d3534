/*
 * Guest room that tracks dirtiness in its GuestRoomData and mirrors it by toggling a scene dirt
 * object and an asynchronously loaded dust object, both scattered randomly at start. RoomManager's
 * timed dirt event calls TimeToDirt, which dirties only checked-in rooms, and CleanRoom reverses
 * it. Both paths recompute the hotel-wide speed-clean flag through RoomManager. A
 * DustmanController that enters is recorded as the cleaning session until that same cleaner
 * leaves, which lets RoomManager skip rooms already being cleaned. On build, the guests of the
 * saved group assigned to this room are spawned again.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Object = UnityEngine.Object;
using GameCode.Data;
using Config;
using DG.Tweening;
using GameCode.AI;
using Pathfinding;
using Random = UnityEngine.Random;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using GameCode.UI;
using SDK;
using TMPro;

namespace GameCode
{
    public class RoomGuest : Room
    {
        /// <summary>
        /// Typed view of roomData, set in OnInitRoom; IsDirty, TimeToDirt, CleanRoom and the build
        /// path all read it, so initialisation must have run first.
        /// </summary>
        private GuestRoomData _data = null;
        [SerializeField] private GameObject dirt;
        [SerializeField] private AsyncGameObject dust;
        /// <summary>
        /// Reused buffer returned by FindDaylightItemActs, sized to the item count because each
        /// item adds at most one action.
        /// </summary>
        private List<ActionType> _itemActions;

        public GuestRoomData GuestRoomData => _data;
        
        protected override void Awake()
        {
            base.Awake();
            _itemActions = new List<ActionType>(roomItems.Length);
        }

        private void Start()
        {
            // Dust is loaded asynchronously, so its scatter runs in the success callback once the
            // instance exists; the dirt object is already in the scene and is scattered at once.
            if (dust.IsValid)
            {
                dust.Instantiate(transform, false).OnSuccess(o =>
               {
                   NoiseDirt(o.transform);
               });
            }

            if (dirt)
            {
                NoiseDirt(dirt.transform);
            }
        }

        protected override void OnInitRoom()
        {
            // The cast assumes this room's data is a GuestRoomData.
            _data = (GuestRoomData) roomData;
        }

        /// <summary>
        /// Collects the action types of items usable at the Happy grade, skipping Idle and Sleep.
        /// The returned list is the shared buffer and is cleared on every call, so a caller must
        /// copy it before calling again.
        /// </summary>
        public List<ActionType> FindDaylightItemActs()
        {
            _itemActions.Clear();
            foreach (var roomItem in roomItems)
            {
                if (roomItem.CanUse((int) ItemGrade.Happy))
                {
                    ActionType type = roomItem.ItemType.ToActionType();
                    if (type != ActionType.Idle && type != ActionType.Sleep)
                    {
                        _itemActions.Add(type);
                    }
                }
            }

            return _itemActions;
        }

        /// <summary>
        /// Guest rooms report OpenNow whatever the time or staffing.
        /// </summary>
        protected override CloseReason IsRoomInOpenStatus()
        {
            return CloseReason.OpenNow;
        }

        /// <summary>
        /// Data-side flag that RoomManager uses for its dirty-room searches.
        /// </summary>
        public bool IsDirty => _data.IsRoomDirty;

        /// <summary>
        /// Changes only the visuals; both targets are optional, and the dust toggle goes through
        /// SafeInvoke on the async handle rather than a stored instance.
        /// </summary>
        private void MakeDirty(bool dirty)
        {
            if (dirt)
            {
                dirt.SetActive(dirty);
            }

            if (dust.IsValid)
            {
                dust.SafeInvoke(dg =>
                {
                    dg.SetActive(dirty);
                });
            }
        }
        
        // 打飞垃圾效果
        // 将垃圾打乱一点显示
        private void NoiseDirt(Transform root)
        {
            // Each direct child moves by up to 0.2 units in X/Y and turns by up to ±30 degrees
            // around Z; grandchildren move only along with their parent.
            var childCount = root.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                var child = root.GetChild(i);
                child.localPosition = child.localPosition + (Vector3) Random.insideUnitCircle * 0.2f;
                child.localEulerAngles = child.localEulerAngles + new Vector3(0, 0, Random.Range(-30f, 30f));
            }
        }

        public void TimeToDirt()
        {
            // Empty rooms are skipped, so only occupied rooms get dirty.
            if (_data.CheckedIn)
            {
                DirtRoom();
            }
        }

        private void DirtRoom()
        {
            // Order matters: the data changes first, the visuals then read _data.dirty, and
            // finally the flag is recomputed across all guest rooms.
            _data.DirtRoom();
            UpdateRoomDirty();
            RoomManager.instance.UpdateGuestRoomDirty();
        }

        /// <summary>
        /// Mirrors DirtRoom; it runs even when the room is already clean and still forces the flag
        /// to notify.
        /// </summary>
        public void CleanRoom()
        {
            _data.CleanRoom();
            UpdateRoomDirty();
            RoomManager.instance.UpdateGuestRoomDirty();
        }

        private void UpdateRoomDirty()
        {
            // The dirt shows whenever the dirt count is above zero.
            MakeDirty(_data.dirty > 0);
        }

        protected override void OnBuildRoom()
        {
            // After the base build, the dirt visuals are synced to the loaded data, and then the
            // saved guests are spawned.
            base.OnBuildRoom();
            UpdateRoomDirty();
            OnLoadDataBuild();
        }

        public override void OnBuildNewRoom()
        {
            base.OnBuildNewRoom();
            // Broadcasts GuestRoomUpdate so that listeners such as RoomHall recount the free
            // rooms.
            Telecaster.instance.Send(Msg.GuestRoomUpdate);
        }

        #region CleanRoom

        private CleanInfo _cleanInfo;

        /// <summary>
        /// True only while a recorded cleaner still exists and its data says it is working; a null
        /// _cleanInfo gives false.
        /// </summary>
        public bool IsCleaning => _cleanInfo is {HasCleaner: true};
        

        public override void OnPeopleEnter(GameObject people)
        {
            base.OnPeopleEnter(people);
            // Only DustmanController entrants start a session, recording the entry time; a new
            // cleaner replaces any earlier session.
            var cleaner = people.GetComponent<DustmanController>();
            if (cleaner)
            {
                _cleanInfo = new CleanInfo
                {
                    startTime = TimeSystem.timeId,
                    cleaner = cleaner
                };
            }
        }

        public override void OnPeopleLeave(GameObject people)
        {
            base.OnPeopleLeave(people);
            var cleaner = people.GetComponent<DustmanController>();
            if (cleaner)
            {
                // Only the cleaner that opened the session ends it, so another cleaner leaving
                // does not clear it.
                if (cleaner == _cleanInfo?.cleaner)
                {
                    _cleanInfo = null;
                }
            }
        }

        /// <summary>
        /// Per-visit cleaning record: startTime is taken from TimeSystem.timeId when the cleaner
        /// enters.
        /// </summary>
        private class CleanInfo
        {
            public float startTime;
            public DustmanController cleaner;

            /// <summary>
            /// Unity's null comparison treats a destroyed cleaner as null, so a destroyed cleaner
            /// also ends HasCleaner.
            /// </summary>
            public bool HasCleaner => cleaner != null && cleaner.Data.IsWorking;
        }

        #endregion


        #region BuildOldRoom

        private void OnLoadDataBuild()
        {
            // No saved group for this room id means the room is empty and nothing is spawned.
            GuestGroupData group = HotelData.Guest.FindGroupByRoom(roomData.id);
            if (group == null) return;
            foreach (var data in group.Guests)
            {
                InitSpawnGuest(data);
            }
        }

        /// <summary>
        /// async void: each guest spawns at the room centre without the caller waiting, and is then
        /// told it is a restored guest.
        /// </summary>
        private async void InitSpawnGuest(GuestData data)
        {
            var agent = await HotelManager.instance.SpawnGuest(data, CenterPos);
            agent.OnSpawnOldGuest();
        }

        #endregion
    }
}
