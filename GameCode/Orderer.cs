/*
 * Groups the IOrderer participants behind one order, with the first one added acting as leader,
 * and fans order events out to them. Order calls OnOrderStart, OnOrderEnd and OnOrderCancel.
 * IsDead lets the order detect a group that is empty or has a destroyed member.
 */
using System.Collections.Generic;
using Core;

namespace GameCode
{
    public class Orderer
    {
        public Orderer(IOrderer o)
        {
            _orderers = new List<IOrderer>(8) { o };
        }

        public Orderer()
        {
            _orderers = new List<IOrderer>(8);
        }

        public override string ToString()
        {
            return $"下单人:{Leader}";
        }

        public bool HasOrderer(IOrderer orderer)
        {
            return _orderers.Contains(orderer);
        }

        public void AddOrderer(IOrderer o)
        {
            // Duplicates are ignored, so each participant is notified only once per event.
            if (!_orderers.Contains(o))
                _orderers.Add(o);
        }

        private readonly List<IOrderer> _orderers;

        public void OnOrderCancel(Order order)
        {
            foreach (var o in _orderers)
            {
                o.OnOrderCancel(order);
            }
        }

        public void OnOrderStart(Order order)
        {
            // A group order reports its start only to the leader; otherwise every member is told.
            if (order.group)
            {
                Leader.OnOrderStart(order);
            }
            else
            {
                foreach (var o in _orderers)
                {
                    o.OnOrderStart(order);
                }
            }
        }

        public void OnOrderEnd(Order order)
        {
            foreach (var o in AllOrderer)
            {
                o.OnOrderEnd(order);
            }
        }

        public bool IsDead()
        {
            if (_orderers.Count <= 0)
                return true;

            foreach (var o in _orderers)
            {
                // Casting to UnityEngine.Object uses Unity's overloaded equality, so a destroyed
                // component compares equal to null even though the reference is still set.
                if ((UnityEngine.Object)o == null)
                {
                    Dbg.Error($"Orderer已死:{this}");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null when the group is empty; otherwise the first member, which is the one passed to the
        /// constructor when that overload was used.
        /// </summary>
        public IOrderer Leader => _orderers.Count <= 0 ? null : _orderers[0];
        public IList<IOrderer> AllOrderer => _orderers;
    }
}
