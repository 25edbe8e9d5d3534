// Stand-in for the A* Pathfinding Project's paths: Path, ABPath, MultiTargetPath and OnPathDelegate (straight lines from start to end).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>A path request. It is done, with its vectorPath filled, when the Seeker calls back on a later frame.</summary>
    public abstract class Path
    {
        internal bool m_Done;
        internal bool m_Error;

        /// <summary>Called when the path is done, unless the Seeker was given its own callback.</summary>
        public OnPathDelegate callback;

        /// <summary>The points of the path, from start to end.</summary>
        public List<Vector3> vectorPath = new List<Vector3>();

        /// <summary>True when the path failed (or its request was replaced by a newer one on the same Seeker).</summary>
        public bool error => m_Error;

        public bool IsDone() => m_Done;

        /// <summary>The length of vectorPath.</summary>
        public float GetTotalLength()
        {
            var length = 0f;
            for (var i = 1; i < vectorPath.Count; i++) length += (vectorPath[i] - vectorPath[i - 1]).magnitude;
            return length;
        }

        /// <summary>Fills the path; the Seeker calls it just before the callback.</summary>
        internal abstract void Calculate();
    }

    /// <summary>A path from a start point to an end point: the straight line between them.</summary>
    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        public Vector3 originalStartPoint;
        /// <summary>Exactly the end point that was asked for.</summary>
        public Vector3 originalEndPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var path = new ABPath();
            path.Setup(start, end, callback);
            return path;
        }

        protected void Setup(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            this.callback = callback;
            originalStartPoint = startPoint = start;
            originalEndPoint = endPoint = end;
        }

        internal override void Calculate()
        {
            vectorPath = new List<Vector3> { startPoint, endPoint };
        }
    }

    /// <summary>
    /// A path from one start to several ends. As an ABPath it describes the chosen end, the nearest one (originalEndPoint is exactly
    /// that end); with pathsForAll, vectorPaths holds the line to every end.
    /// </summary>
    public class MultiTargetPath : ABPath
    {
        public Vector3[] targetPoints;
        public Vector3[] originalTargetPoints;
        public bool pathsForAll;
        public int chosenTarget = -1;
        public List<Vector3>[] vectorPaths;

        public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, bool pathsForAll, OnPathDelegate callback = null)
        {
            var path = new MultiTargetPath
            {
                targetPoints = (Vector3[])targets.Clone(),
                originalTargetPoints = (Vector3[])targets.Clone(),
                pathsForAll = pathsForAll
            };
            path.Setup(start, targets.Length > 0 ? targets[0] : start, callback);
            return path;
        }

        internal override void Calculate()
        {
            if (targetPoints.Length == 0)
            {
                m_Error = true;
                return;
            }
            chosenTarget = 0;
            for (var i = 1; i < targetPoints.Length; i++)
            {
                if ((targetPoints[i] - startPoint).sqrMagnitude < (targetPoints[chosenTarget] - startPoint).sqrMagnitude) chosenTarget = i;
            }
            if (pathsForAll)
            {
                vectorPaths = new List<Vector3>[targetPoints.Length];
                for (var i = 0; i < targetPoints.Length; i++) vectorPaths[i] = new List<Vector3> { startPoint, targetPoints[i] };
            }
            originalEndPoint = originalTargetPoints[chosenTarget];
            endPoint = targetPoints[chosenTarget];
            base.Calculate();
        }
    }
}
