/*
 * Doubly linked list with a hash-code lookup, used by ActorEngine for its per-phase update lists.
 * AddLast appends in constant time, and Remove unlinks through the lookup without a scan. A
 * removed node is marked disposed but keeps its next and prev, so a walk holding it can still step
 * on.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary> 链表，授权控制器赋予LinkNode </summary>
    public class Linker<T> : IDisposable
    {
        public LinkerNode<T> head;// 首

        public LinkerNode<T> last;// 尾

        /// <summary>
        /// Kept in step with the number of linked nodes; ActorEngine reads it to notice removals
        /// during a walk.
        /// </summary>
        public int count;

        /// <summary>
        /// Maps each entry's GetHashCode to its node, so two entries with the same hash code count
        /// as duplicates.
        /// </summary>
        private readonly Dictionary<int, LinkerNode<T>> m_Lookup;

        public Linker()
        {
            m_Lookup = new Dictionary<int, LinkerNode<T>>();
        }

        /// <summary> 添加条目 </summary>
        public void AddLast(T entry)
        {
            int hashCode = entry.GetHashCode();
            if (m_Lookup.ContainsKey(hashCode))
            {
                Dbg.Error("Duplicated entry:" + entry);
                return;
            }
            LinkerNode<T> node = new LinkerNode<T>(entry);
            // The first entry becomes head. Since last is still null, the linking below is
            // skipped, and head and last end up as the same node.
            if (head == null) head = node;

            if (Equals(head, last))
                head.next = node;
            if (last != null)
            {
                last.AddNext(node);
                node.AddPrev(last);
            }
            count++;
            last = node;
            m_Lookup.Add(entry.GetHashCode(), node);
        }

        public bool Remove(T entry)
        {
            var hashCode = entry.GetHashCode();
            if (m_Lookup.TryGetValue(hashCode, out var node))
            {
                if (node.prev != null)
                {
                    node.prev.next = node.next;
                }
                if (node.next != null)
                {
                    node.next.prev = node.prev;
                }
                // Removing the head or tail moves it to the neighbour; removing the only node
                // leaves both null.
                if (Equals(node, head)) head = node.next;
                if (Equals(node, last)) last = node.prev;
                count--;
                node.Dispose();
                m_Lookup.Remove(hashCode);
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            head = last = null;
            m_Lookup.Clear();
            count = 0;
        }
    }

    /// <summary> 链表结点 </summary>
    public class LinkerNode<T>
    {
        public LinkerNode<T> next;
        public LinkerNode<T> prev;
        public T curr;
        public bool disposed;

        public LinkerNode(T entry)
        {
            curr = entry;
        }

        /// <summary> 将node作为下一个结点 </summary>
        public void AddNext(LinkerNode<T> node)
        {
            next = node;
        }

        public void AddPrev(LinkerNode<T> node)
        {
            prev = node;
        }

        public void Dispose()
        {
            curr = default;
            disposed = true;
        }
    }
}
