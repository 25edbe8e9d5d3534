/*
 * Runs a hot-spring room made of child pools whose seat counts give the room's capacity and
 * free-space values. At room init it registers a time event at the map's spring end time that
 * zeroes the action time of every seated guest. Guests are sent to a pool picked at random among
 * those that can take one more person, weighted by each pool's rate.
 */
using System;
using System.Linq;
using Core;
using GameCode.AI;
using UnityEngine;

namespace GameCode
{
    public class RoomSpring : Room<RoomSpring>
    {
        /// <summary>
        /// Filled in Awake from child components; the capacity properties below rely on it.
        /// </summary>
        [NonSerialized] public SpringPool[] pools;

        public int GetEndTime()
        {
            return GameCode.Data.HotelData.Data.Map.springEndTime;
        }

        int MaxSpaceCount
        {
            get
            {
                int max = 0;
                foreach (var pool in pools)
                {
                    max += pool.seats.Count;
                }

                return max;
            }
        }

        int EmptySpaceCount
        {
            get
            {
                int count = 0;
                foreach (var pool in pools)
                {
                    count += pool.EmptySeatCount;
                }

                return count;
            }
        }

        bool IsSpringFull() => EmptySpaceCount <= 0;


        protected override void Awake()
        {
            base.Awake();
            pools = GetComponentsInChildren<SpringPool>();
        }


        protected override void OnInitRoom()
        {
            base.OnInitRoom();
            ClassSingleton<TimeSystem>.instance.AddTimeEvent(new TimeAction()
            {
                title = "强制离开" + name,
                timeId = GetEndTime(),
                action = OnForceGuestsLeave,
                target = this,
            });
        }

        void OnForceGuestsLeave()
        {
            Singleton<SoundManager>.instance.PlaySfxNoCollide("Sfx_Ding01");
            foreach (var pool in pools)
            {
                foreach (var seat in pool.seats)
                {
                    if (!seat.Empty) //有人
                    {
                        var guest = seat.User.GetComponent<GuestController>();
                        if (guest != null)
                        {
                            // Zero action time cuts the guest's current seat action short at the
                            // spring's end time.
                            guest.SetItemActionTime(0);
                        }
                    }
                }
            }
        }

        protected override void UpdateRoomSpaceCount() => ServeRoomSpaceLeft.Value = EmptySpaceCount;
        protected override void UpdateMaxRoomSpace() => MaxServeRoomSpace = MaxSpaceCount;

        /// <summary>
        /// Always reports usable items, so this room passes that check.
        /// </summary>
        protected override bool CheckRoomUsableItems() => true;


        //查找随机的可用温泉池
        public SpringPool FindRandomUsefulPool()
        {
            var pool = pools.Where(o => o.CanIn(1)).ToArray();
            if (pool.Length == 0)
            {
                Dbg.Error("温泉错误:没有可用的");
            }
            else
            {
                // Weighted pick: with rates 1 and 3 the total is 4, a roll of 2.5 passes the first
                // running sum (1) and stops at the second (4), giving the second pool a 3-in-4
                // chance.
                float total = pool.Sum(p => p.rate);
                var random = UnityEngine.Random.Range(0, total);
                float mid = 0;
                foreach (var springPool in pool)
                {
                    mid += springPool.rate;
                    if (random <= mid)
                    {
                        return springPool;
                    }
                }

                Dbg.Error("温泉错误:随机结果为空");
            }

            // Null is returned when no pool can take a guest or the roll matched none; both cases
            // also log an error.
            return null;
        }
    }
}
