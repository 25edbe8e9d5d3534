/*
 * One seat of a table. It records the occupying GameObject and resolves enter and use positions
 * and directions through its Table. While the seat is occupied, it also keeps the user's sprite
 * sorting tied to the seat. Table must be assigned, as Table.Awake does, before any position,
 * direction or sit call. PreSitDown reserves the seat and notifies the table, SitDown also
 * attaches sorting, and StandUp reverses both.
 */
using System;
using GameCode.AI;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    [Serializable]
    public class Seat
    {
        public GameObject User { get; set; }

        public int index;

        public bool Empty => User == null;

        public ITable Table { get; set; }

        /// <summary>
        /// A mirrored table flips the stored direction before converting it to a vector.
        /// </summary>
        public Vector2 EnterDir =>
            Table.IsMirror ? Direction.ToVector2(Direction.Mirror(enter.direction)) : Direction.ToVector2(enter.direction);

        public Vector2 UseDir =>
            Table.IsMirror ? Direction.ToVector2(Direction.Mirror(place.direction)) : Direction.ToVector2(place.direction);

        public bool useLocalPos = true;

        /// <summary>
        /// With useLocalPos set, stored positions are relative to the table transform; otherwise
        /// they are used as world positions.
        /// </summary>
        public Vector2 EnterPos => useLocalPos ? Table.WorldPos(enter.position) : enter.position;

        public Vector2 UsePos => useLocalPos ? Table.WorldPos(place.position) : place.position;

        [Header("入口位置")]
        public PosDir enter;

        [Header("使用位置")]
        public PosDir place;

        public IsoSpriteSorting isoSorter;

        [NonSerialized] public bool attached;

        //预先占有一个座位，确保至少能入座
        public void PreSitDown(GameObject target)
        {
            User = target;
            Table.OnSeatIn(this);
        }

        //真正入座
        public void SitDown(GameObject target)
        {
            // Skips the reservation when this target already holds the seat, so the table sees
            // only one OnSeatIn per occupant.
            if (User != target)
            {
                PreSitDown(target);
            }

            Attach2Seat();
        }

        //合并渲染层级
        void Attach2Seat()
        {
            // Without an isoSorter nothing is attached and attached stays false, so UnAttachSeat
            // later does nothing.
            if (isoSorter)
            {
                var user = User;
                var sorter = user.GetComponentInChildren<IsoSpriteSorting>();
                // The user's sorter is merged only if it is on the same sorting layer, yet
                // attached is still set when it is not.
                if (sorter && sorter.SortingLayerId == isoSorter.SortingLayerId)
                {
                    sorter.RendererSortingOrder = isoSorter.RendererSortingOrder;
                    sorter.ignoreSort = true;
                    isoSorter.AttachBy(sorter);
                }

                //修改渲染层级
                var agent = user.GetComponent<GameCode.AI.AgentAnimator>();
                if (agent)
                {
                    var pos = user.transform.position;
                    pos.z = agent.SortZ;
                    user.transform.position = pos;
                }

                attached = true;
            }
        }

        //离开座位
        public void StandUp()
        {
            if (!Empty)
            {
                StandUp(User);
            }
        }

        //离开座位,如果不是当前用户什么都不做，返回false
        public bool StandUp(GameObject target)
        {
            if (User == target)
            {
                // Detaching must happen before User is cleared, because UnAttachSeat reads User.
                UnAttachSeat();
                User = null;
                Table.OnSeatOut(this);

                return true;
            }

            return false;
        }

        //分离渲染层级
        void UnAttachSeat()
        {
            if (!attached)
            {
                return;
            }

            if (isoSorter)
            {
                var user = User;


                var pos = user.transform.position;
                pos.z = 0; //纠正层级位置
                user.transform.position = pos;

                var sorter = user.GetComponentInChildren<IsoSpriteSorting>();
                if (sorter)
                {
                    sorter.ignoreSort = false;
                    isoSorter.DettachFrom(sorter);
                }

                attached = false;
            }
        }
    }
}
