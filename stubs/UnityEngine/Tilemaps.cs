// Stand-in for Unity's UnityEngine.Tilemaps (Tilemap, TilemapRenderer, TileBase): a tilemap keeps its tiles by cell and lays them out through its parent Grid.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
    }

    public sealed class Tilemap : GridLayout
    {
        [SerializeField] private List<Vector3Int> m_Cells = new List<Vector3Int>();
        [SerializeField] private List<TileBase> m_Tiles = new List<TileBase>();

        public Color color { get; set; } = Color.white;

        /// <summary>The Grid this tilemap belongs to (its parent's): its cells are the grid's, placed at the tilemap's transform.</summary>
        private Grid LayoutGrid => transform.parent != null ? transform.parent.GetComponentInParent<Grid>() : null;

        public override Vector3 cellSize
        {
            get => LayoutGrid != null ? LayoutGrid.cellSize : base.cellSize;
            set => base.cellSize = value;
        }

        public override CellLayout cellLayout
        {
            get => LayoutGrid != null ? LayoutGrid.cellLayout : base.cellLayout;
            set => base.cellLayout = value;
        }

        public TileBase GetTile(Vector3Int position)
        {
            var index = m_Cells.IndexOf(position);
            return index < 0 ? null : m_Tiles[index];
        }

        /// <summary>Puts a tile in a cell (null clears it); maps are painted in the editor, so only a test calls this.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            var index = m_Cells.IndexOf(position);
            if (index >= 0)
            {
                m_Cells.RemoveAt(index);
                m_Tiles.RemoveAt(index);
            }
            if (tile == null) return;
            m_Cells.Add(position);
            m_Tiles.Add(tile);
        }

        /// <summary>How many different tiles the map uses.</summary>
        public int GetUsedTilesCount()
        {
            var used = new HashSet<TileBase>();
            foreach (var tile in m_Tiles) used.Add(tile);
            return used.Count;
        }
    }

    public sealed class TilemapRenderer : Renderer
    {
    }
}
