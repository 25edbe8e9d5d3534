/*
 * Singly linked chain stored inside each controller; every node holds only its successor, reached
 * through ILinkNode.Link.
 */
namespace Core
{
    public struct ActorLinkNode<T> where T : class, ILinkNode<T>
    {
        public bool hasNext;
        public T nextNode;

        /// <summary>
        /// Appends at the tail by recursing down the chain. Link returns by ref, so the write lands
        /// in the real node rather than a copy. The cost grows with chain length.
        /// </summary>
        public void Add(T node)
        {
            if (!hasNext)
            {
                hasNext = true;
                nextNode = node;
            }
            else nextNode.Link.Add(node);
        }

        /// <summary>
        /// A node that is not in the chain leaves the chain unchanged, since the recursion stops at
        /// the tail.
        /// </summary>
        public void Remove(T node)
        {
            if (!hasNext) return;
            // Splices the matched node out by taking over its successor. The removed node's own
            // link is reset.
            if (ReferenceEquals(nextNode, node))
            {
                if (nextNode.Link.hasNext)
                    nextNode = nextNode.Link.nextNode;
                else
                {
                    hasNext = false;
                    nextNode = null;
                }
                node.Link.hasNext = false;
                node.Link.nextNode = null;
            }
            else nextNode.Link.Remove(node);
        }

        /// <summary>
        /// Clears recursively from the tail back, unlinking every node.
        /// </summary>
        public void Clear()
        {
            if (hasNext)
            {
                nextNode.Link.Clear();
                nextNode = null;
                hasNext = false;
            }
        }
    }
}
