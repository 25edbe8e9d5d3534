// Stand-in for the A* Pathfinding Project's Seeker: starts path requests and calls back on a later frame.
using UnityEngine;
using UnityEngine.StandIn;

namespace Pathfinding
{
    /// <summary>
    /// A path started here is calculated at the start of the next frame, then the callback runs. Starting a new path before
    /// that cancels the earlier one (it ends with error and no callback), as does destroying the Seeker.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
        [System.NonSerialized] private Path m_Current;

        public Path StartPath(Path p, OnPathDelegate callback = null)
        {
            if (m_Current != null && !m_Current.IsDone())
            {
                m_Current.m_Error = true;
                m_Current.m_Done = true;
            }
            m_Current = p;
            var onDone = callback ?? p.callback;
            Player.NextFrame(() =>
            {
                if (p.IsDone()) return;
                if (!this)
                {
                    p.m_Error = true;
                    p.m_Done = true;
                    return;
                }
                p.Calculate();
                p.m_Done = true;
                onDone?.Invoke(p);
            });
            return p;
        }

        public MultiTargetPath StartMultiTargetPath(Vector3 start, Vector3[] endPoints, bool pathsForAll, OnPathDelegate callback = null)
        {
            var path = MultiTargetPath.Construct(start, endPoints, pathsForAll, callback);
            StartPath(path, callback);
            return path;
        }
    }
}
