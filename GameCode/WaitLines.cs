/*
 * Models queues that guests stand in. Each line turns a path of points into numbered standing
 * spots, and each spot can hold a group placed one behind another. Enqueue first joins a guest to
 * a spot already held by a group mate, then returns any place the guest already has, then takes
 * the first empty spot, trying emptier lines first. Dequeue removes the guest, and when a spot
 * empties, later occupied spots move forward to fill the gaps.
 */
using System;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using UnityEngine;

namespace GameCode
{
    [Serializable]
    public class WaitLines
    {
        public WaitLine[] waitLines;

        public void Init()
        {
            var i = 1;
            foreach (var waitLine in waitLines)
            {
                waitLine.InitWaitLine();
                // Ids start at 1 and follow array order at init time.
                waitLine.Id = i++;
            }
        }

        public WaitLine GetLineLesser()
        {
            int userCount = int.MaxValue, lesser = 0;
            for (var i = 0; i < waitLines.Length; i++)
            {
                var count = waitLines[i].UserCount;
                // Strict less-than means ties go to the lowest index.
                if (count < userCount)
                {
                    userCount = count;
                    lesser = i;
                }
            }

            return waitLines[lesser];
        }

        public WaitLine FindMyLine(IWaitPeople controller)
        {
            foreach (var w in waitLines)
            {
                if (w.FindMyLine(controller) != null)
                    return w;
            }

            return null;
        }

        public WaitLineUser Enqueue(IWaitPeople guest, bool group = true)
        {
            if (group)
            {
                foreach (var l in waitLines)
                {
                    var myLine = l.FindMyGroupLine(guest);
                    if (myLine != null)
                    {
                        return myLine.Find(guest) ?? myLine.Enqueue(guest);
                    }
                }
            }
            
            foreach (var l in waitLines)
            {
                var me = l.FindMe(guest);
                if (me != null)
                    return me;
            }

            // Lines are ordered by WaitLineSelector, which ranks lines with fewer users first, so
            // the least busy line is tried first.
            waitLines.Sort(WaitLineSelector);
            
            //寻找可以排队的位置
            foreach (var l in waitLines)
            {
                // Passing expand false means a full line returns null, and the method returns null
                // when every line is full.
                var user = l.Enqueue(guest, group, false);
                if (user != null)
                    return user;
            }

            return null;
        }

        private int WaitLineSelector(WaitLine x, WaitLine y)
        {
            return x.UserCount - y.UserCount;
        }

        public void Dequeue(IWaitPeople controller)
        {
            WaitLine dequeue = FindMyLine(controller);
            if (dequeue != null)
            {
                dequeue.Dequeue(controller);
            }
        }
    }

    [Serializable]
    public class WaitLine
    {
        public PosDir[] points;
        public List<WaitLinePoint> WaitPoints { get; set; }
        public int Id { get; set; }
        public int max = 5;
        public float crowd = 0.5f;
        /// <summary>
        /// Added to crowd to give the spacing between spots: with crowd 0.5 that is 0.6.
        /// </summary>
        private const float GCrowd = 0.1f;
        [NonSerialized]
        public float lastChangeTime;
        
        public WaitLine()
        {
            WaitPoints = new List<WaitLinePoint>(64);
        }
        
        /// <summary>
        /// Stops once max spots exist; the final path point only marks the end of the last segment.
        /// </summary>
        public void InitWaitLine()
        {
            var count = 0;
            for (int i = 0; i < points.Length - 1; i++)
            {
                if (count >= max)
                {
                    return;
                }

                var pos = points[i];
                var vect = points[i + 1].position - pos.position;
                float mag = vect.magnitude;
                var dir = vect / mag;

                var lastPos = pos.position;
                float curMag = 0;
                while (count < max && curMag < mag)
                {
                    WaitPoints.Add(new WaitLinePoint{
                        index = count,
                        owner = this,
                        point = new PosDir {position = lastPos, direction = pos.direction}
                    }
                    );
                    count++;
                    // Example: a segment of 1.5 with spacing 0.6 gets spots at 0, 0.6 and 1.2,
                    // then the last step is clipped to 0.3 and the next segment restarts at its
                    // own start point.
                    float len = Mathf.Min(crowd + GCrowd, mag - curMag);
                    curMag += len; 
                    lastPos += len * dir; 
                }

            }
        }

        /// <summary>
        /// Counts occupied spots, not people, so a group on one spot counts once.
        /// </summary>
        public int UserCount
        {
            get
            {
                var userCount = 0;
                foreach (var p in WaitPoints)
                {
                    if (p.Empty) continue;
                    userCount++;
                }

                return userCount;
            }
        }

        public WaitLinePoint FindMyGroupLine(IWaitPeople guest)
        {
            foreach (var p in WaitPoints)
            {
                foreach (var m in p.users)
                {
                    // Matches any user on the spot in the same group, which lets a group share one
                    // spot.
                    if(m.people.InSameGroup(guest))
                        return p;
                }
            }

            return null;
        }

        public WaitLinePoint FindMyLine(IWaitPeople guest)
        {
            foreach (var p in WaitPoints)
            {
                if (p.Contains(guest))
                    return p;
            }

            return null;
        }

        public WaitLineUser FindMe(IWaitPeople guest)
        {
            foreach (var p in WaitPoints)
            {
                var me = p.Find(guest);
                if (me != null)
                    return me;
            }

            return null;
        }

        private WaitLinePoint FindEmptyPoint()
        {
            for (int i = 0; i < WaitPoints.Count; i++)
            {
                var p = WaitPoints[i];
                if (p.Empty)
                    return p;
            }

            return null;
        }

        public WaitLineUser Enqueue(IWaitPeople guest, bool group = true, bool expand = false)
        {
            // Set on every call, even when no place is found.
            lastChangeTime = Time.time; //如果对line有变化，则换时间
            if (group) //优先筛选团体，只能登记到团体队列中
            {
                var findGroupMate = FindMyGroupLine(guest);
                if (findGroupMate != null)
                {
                    // A group mate's spot is reused; the guest's own entry there is returned if it
                    // exists, otherwise the guest is appended behind the mates.
                    return findGroupMate.Find(guest) ?? findGroupMate.Enqueue(guest);
                }
            }

            var me = FindMe(guest);
            if (me != null)
            {
                return me;
            }
            
            //2。队伍有空位
            var empty = FindEmptyPoint();
            if (empty == null)
            {
                //3。没有空位
                if (expand)
                {
                    //队伍想扩充 - 自己是团体或者不团体。
                    var last = WaitPoints.Count - 1;
                    // The new spot copies the last spot's position and direction, so it is placed
                    // on top of it and indexed after it.
                    empty = new WaitLinePoint {point = WaitPoints[last].point, owner = this, index = last + 1};
                    WaitPoints.Add(empty);
                }
                else
                {
                    return null; //不扩充就没有位置了。
                }
            }

            return empty.Enqueue(guest); //返回最终的位置WaitUser
        }

        public void Dequeue(IWaitPeople guest)
        {
            var myLine = FindMyLine(guest);
            if (myLine == null)
            {
                this.ErrorT($"结束排队失败,Id:{Id},未找到队列:{guest}");
                return;
            }
            lastChangeTime = Time.time;  //如果对line有变化，则换时间
            myLine.Dequeue(guest);
            // Only a spot that is now fully empty triggers moving the line forward; a partly
            // vacated group spot stays where it is.
            if (myLine.Empty)
            {
                WaitLineForward();
            }
        }

        /// <summary>
        /// Each pass moves the first occupied spot found after the first empty one, then recurses:
        /// for [A, empty, B, C], B moves to index 1, then C to index 2, until no empty spot comes
        /// before an occupied one.
        /// </summary>
        private void WaitLineForward()
        {
            var count = WaitPoints.Count;
            //使用for loop，list的元素个数在遍历过程中可能会更改
            for (var i = 0; i < count; i++)
            {
                var empty = WaitPoints[i];
                if (empty.Empty)
                {
                    for (var j = i + 1; j < count; j++)
                    {
                        var user = WaitPoints[j];
                        if (!user.Empty)
                        {
                            user.TransferTo(empty);
                            WaitLineForward();
                            return;
                        }
                    }
                }
            }
        }
        
    }

    public class WaitLinePoint
    {
        public readonly List<WaitLineUser> users;
        public PosDir point;
        /// <summary>
        /// Distance between group members on one spot: member 2 stands 0.8 back.
        /// </summary>
        private const float MateDist = 0.4f;
        public WaitLine owner;
        public int index;
        
        public WaitLinePoint()
        {
            users = new List<WaitLineUser>();
        }
        
        public bool Empty => users.Count <= 0;
        public PosDir MatePos(int mateIndex)
        {
            return point.Back(MateDist * mateIndex);
        }

        public void TransferTo(WaitLinePoint other)
        {
            // The target is cleared first, so its previous users are dropped rather than merged.
            other.Clear();
            foreach (var m in users)
            {
                other.users.Add(m);
                // Each user keeps its groupIndex and gets a new place behind the new spot.
                m.SetNewPoint(other);
            }
            Clear();
        }

        public bool Contains(IWaitPeople guest)
        {
            foreach (var w in users)
            {
                if (w.people == guest)
                    return true;
            }

            return false;
        }

        public WaitLineUser Find(IWaitPeople guest)
        {
            foreach (var w in users)
            {
                if (w.people == guest)
                    return w;
            }

            return null;
        }
        
        public WaitLineUser Enqueue(IWaitPeople user)
        {
            // The new member's group index is the current count, so it stands behind everyone
            // already on this spot.
            var userIndex = users.Count;

            WaitLineUser waitLine = new WaitLineUser
            {
                groupIndex = userIndex,
                people = user,
                place = MatePos(userIndex),
                point = this
            };
            users.Add(waitLine);
            return waitLine;
        }

        public void Dequeue(IWaitPeople guest)
        {
            foreach (var u in users)
            {
                if (u.people == guest)
                {
                    users.Remove(u);
                    // Searching again after the removal avoids changing the list while it is being
                    // enumerated, and removes every entry of this guest on this spot.
                    Dequeue(guest);
                    return;
                }
            }
        }

        private void Clear()
        {
            users.Clear();
        }
        
    }

    public class WaitLineUser
    {
        public IWaitPeople people;
        public int groupIndex;
        public PosDir place;
        public WaitLinePoint point;

        public void SetNewPoint(WaitLinePoint p)
        {
            point = p;
            // Keeps the same offset in the group, measured from the new spot.
            place = p.MatePos(groupIndex);
        }
    }
    
    [Serializable]
    public class WorkSlot
    {
        public int index;
        public PosDir place;
        public PosDir GetPoint => place;
    }
}
