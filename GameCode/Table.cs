/*
 * Base component for anything with seats. Awake binds every seat to this table and takes the
 * parent transform as the mirror reference, and the other members find, count and clear seats.
 * SaveState records occupied seats by their index field, and LoadState seats the same users again
 * through Seat.SitDown, so indices must match between saving and loading. Subclasses react to
 * occupancy through OnSeatIn and OnSeatOut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    // 桌面，装饰，座位
    public class Table<TSeat> : MonoBehaviour, ITable where TSeat : Seat
    {
        public List<TSeat> seats;

        private Transform _mirrorParent;

        /// <summary>
        /// Mirroring is read from the parent's x scale, not from this transform's.
        /// </summary>
        public virtual bool IsMirror => _mirrorParent.localScale.x < 0;

        protected virtual void Awake()
        {
            SetMirrorParent(transform.parent);

            foreach (var seat in seats)
            {
                // Seats resolve positions and directions through Table, so this must run before
                // any seat is used.
                seat.Table = this;
            }
        }

        void SetMirrorParent(Transform parent)
        {
            _mirrorParent = parent;
        }

        public Vector2 WorldPos(Vector2 localPos)
        {
            return transform.TransformPoint(localPos);
        }

        public Vector2 LocalPos(Vector2 worldPos)
        {
            return transform.InverseTransformPoint(worldPos);
        }

        public virtual void OnSeatIn(Seat seat)
        {
        }

        public virtual void OnSeatOut(Seat seat)
        {
        }

        public int EmptySeatCount
        {
            get
            {
                int count = 0;
                foreach (var seat in seats)
                {
                    if (seat.Empty)
                    {
                        ++count;
                    }
                }

                return count;
            }
        }

        public bool CanIn(int num)
        {
            // With 3 seats and 1 taken, CanIn(2) is true and CanIn(3) is false.
            return (num <= EmptySeatCount);
        }

        protected TSeat FindRandomEmptySeat()
        {
            return Core.Utility.Random(seats.Where(s => s.Empty).ToArray());
        }

        /// <summary>
        /// Matches the seat's index field, not its list position; the first match wins.
        /// </summary>
        public TSeat FindSeatOfIndex(int index)
        {
            foreach (var seat in seats)
            {
                if (seat.index == index)
                {
                    return seat;
                }
            }

            return null;
        }

        public TSeat FindRandomSeat()
        {
            return Core.Utility.Random(seats);
        }

        public TSeat FindEmptySeat()
        {
            foreach (var seat in seats)
            {
                if (seat.Empty)
                {
                    return seat;
                }
            }

            return null;
        }

        // 离开所有座位
        public void ClearState()
        {
            foreach (var seat in seats)
            {
                //离座
                seat.StandUp();
            }
        }

        // 离开所有座位
        public void Leave(GameObject user)
        {
            // A user holding several seats is removed from all of them, and other users are
            // untouched.
            foreach (var seat in seats)
            {
                //离座
                seat.StandUp(user);
            }
        }

        public TSeat FindMySeat(GameObject user)
        {
            foreach (var seat in seats)
            {
                if (seat.User == user)
                {
                    return seat;
                }
            }

            return null;
        }

        #region 状态序列化

        void IndexSeats()
        {
            for (var i = 0; i < seats.Count; i++)
            {
                seats[i].index = i;
            }
        }

        public TableState SaveState()
        {
            var state = new TableState(seats.Count);

            foreach (var seat in seats)
            {
                if (!seat.Empty)
                {
                    // Only occupied seats are written, each as an index and a user reference.
                    state.seatStates.Add(new SeatState { seatIndex = seat.index, seatUser = seat.User });
                }
            }

            return state;
        }

        public void LoadState(TableState state)
        {
            foreach (var savedState in state.seatStates)
            {
                int index = savedState.seatIndex;
                TSeat seat = FindSeatOfIndex(index);
                if (seat == null)
                {
                    Core.Dbg.Error($"恢复道具状态错误:座位{index}");
                    continue;
                }

                // SitDown reserves the seat if needed, notifies the table and reattaches sorting.
                // Seats absent from the state are left as they are.
                seat.SitDown(savedState.seatUser);
            }
        }

        #endregion
    }
}
