// Stand-in for the A* Pathfinding Project's AstarPath component and its graph data (a grid whose nodes keep their penalty).
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>The scene's pathfinding component; `active` is the one that woke last.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    [System.NonSerialized] public AstarData data = new AstarData();

    private void Awake()
    {
        active = this;
    }

    private void OnDestroy()
    {
        if (active == this) active = null;
    }
}

namespace Pathfinding
{
    public class AstarData
    {
        public GridGraph gridGraph = new GridGraph();
    }

    /// <summary>A grid of one-unit cells without bounds; a node is made for a cell when first asked for, and keeps what is set on it.</summary>
    public class GridGraph
    {
        private readonly Dictionary<(int, int), GridNode> m_Nodes = new Dictionary<(int, int), GridNode>();

        public NNInfo GetNearest(Vector3 position)
        {
            var cell = (Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y));
            if (!m_Nodes.TryGetValue(cell, out var node)) m_Nodes[cell] = node = new GridNode();
            return new NNInfo(node, new Vector3(cell.Item1 + 0.5f, cell.Item2 + 0.5f, position.z));
        }
    }

    public struct NNInfo
    {
        public readonly GraphNode node;
        public readonly Vector3 position;

        public NNInfo(GraphNode node, Vector3 position)
        {
            this.node = node;
            this.position = position;
        }
    }

    public abstract class GraphNode
    {
        /// <summary>Extra cost of walking through the node.</summary>
        public uint Penalty { get; set; }
    }

    public class GridNode : GraphNode
    {
    }
}
