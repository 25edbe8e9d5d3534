// Stand-in for Unity's 2D physics types and the Grid: inert property bags (no physics engine runs); bounds and grid cells are computed from the transform.
using System;

namespace UnityEngine
{
    // ---- 2D ----

    public sealed class Rigidbody2D : Component
    {
        /// <summary>The body's position is its transform's.</summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// Only stored: no physics step moves the transform by it or changes it, unlike Unity.
        /// </summary>
        public Vector2 velocity { get; set; }

        public bool simulated { get; set; } = true;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        /// <summary>The world box around the shape.</summary>
        public virtual Bounds bounds
        {
            get
            {
                var c = transform.TransformPoint(offset);
                return new Bounds(c, Vector3.zero);
            }
        }

        internal Bounds WorldBounds(Vector2 localMin, Vector2 localMax)
        {
            var corners = new[]
            {
                transform.TransformPoint(new Vector3(localMin.x, localMin.y, 0)),
                transform.TransformPoint(new Vector3(localMax.x, localMin.y, 0)),
                transform.TransformPoint(new Vector3(localMin.x, localMax.y, 0)),
                transform.TransformPoint(new Vector3(localMax.x, localMax.y, 0)),
            };
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var p in corners)
            {
                minX = Math.Min(minX, p.x);
                minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x);
                maxY = Math.Max(maxY, p.y);
            }
            var z = transform.position.z;
            return new Bounds(new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, z), new Vector3(maxX - minX, maxY - minY, 0));
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds => WorldBounds(offset - size / 2f, offset + size / 2f);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>
        /// The square's rotated corners are boxed, unlike Unity, which boxes the circle itself; at
        /// 45 degrees with radius 0.5 and unit scale the corners reach about 0.707, giving a width
        /// of about 1.414 where Unity gives 1.
        /// </summary>
        public override Bounds bounds => WorldBounds(offset - Vector2.one * radius, offset + Vector2.one * radius);
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        public override Bounds bounds
        {
            get
            {
                if (points == null || points.Length == 0) return base.bounds;
                var min = points[0];
                var max = points[0];
                foreach (var p in points)
                {
                    min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                    max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
                }
                return WorldBounds(offset + min, offset + max);
            }
        }
    }

    /// <summary>What OnCollisionEnter2D/Stay2D receive (nothing sends them here).</summary>
    public class Collision2D
    {
        public Collider2D collider { get; set; }

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Vector2 relativeVelocity { get; set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
    }

    public static class Physics2D
    {
        public static bool autoSimulation { get; set; } = true;

        /// <summary>No physics world here: a ray hits nothing.</summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) => 0;
    }

    // ---- grids ----

    /// <summary>A layout of cells (rectangles or isometric diamonds of cellSize) in its transform's space.</summary>
    public class GridLayout : Behaviour
    {
        public enum CellLayout
        {
            Rectangle = 0,
            Hexagon = 1,
            Isometric = 2,
            IsometricZAsY = 3,
        }

        [SerializeField] private Vector3 m_CellSize = new Vector3(1, 1, 0);
        [SerializeField] private CellLayout m_CellLayout = CellLayout.Rectangle;

        public virtual Vector3 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        public virtual CellLayout cellLayout
        {
            get => m_CellLayout;
            set => m_CellLayout = value;
        }

        private bool Isometric => cellLayout == CellLayout.Isometric || cellLayout == CellLayout.IsometricZAsY;

        /// <summary>A point of cell space (cell (x, y) spans x..x+1, y..y+1) in local space.</summary>
        private Vector3 CellToLocalInterpolated(float x, float y, float z)
        {
            var size = cellSize;
            // Hexagon uses the rectangle formula and IsometricZAsY keeps z on the local z axis,
            // unlike Unity, which offsets hexagon rows and folds z into y for IsometricZAsY.
            return Isometric
                ? new Vector3((x - y) * size.x / 2f, (x + y) * size.y / 2f, z * size.z)
                : new Vector3(x * size.x, y * size.y, z * size.z);
        }

        private Vector3Int LocalToCell(Vector3 local)
        {
            var size = cellSize;
            float x, y;
            if (Isometric)
            {
                var u = size.x == 0 ? 0 : local.x / (size.x / 2f);
                var v = size.y == 0 ? 0 : local.y / (size.y / 2f);
                x = (u + v) / 2f;
                y = (v - u) / 2f;
            }
            else
            {
                x = size.x == 0 ? 0 : local.x / size.x;
                y = size.y == 0 ? 0 : local.y / size.y;
            }
            var z = size.z == 0 ? 0 : local.z / size.z;
            return new Vector3Int(Mathf.FloorToInt(x), Mathf.FloorToInt(y), Mathf.FloorToInt(z));
        }

        /// <summary>The cell that holds the world point.</summary>
        public Vector3Int WorldToCell(Vector3 worldPosition) => LocalToCell(transform.InverseTransformPoint(worldPosition));

        /// <summary>The middle of the cell in world space.</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position)
            => transform.TransformPoint(CellToLocalInterpolated(position.x + 0.5f, position.y + 0.5f, position.z));
    }

    /// <summary>The grid that lays out its child tilemaps.</summary>
    public sealed class Grid : GridLayout
    {
    }
}
