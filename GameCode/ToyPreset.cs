/*
 * Describes a placeable toy: in Awake it builds footprint cells from `size` (and from `pathSize`
 * when `usePathSize` is set), forwards pointer clicks and drags to ToySystem, and checks each
 * footprint cell with ToySystem to compute CanPlace. When placed, it records PlaceData through
 * ToyData and, for non-walkable toys, clears path penalties at the old spot before setting them at
 * the new one. It also keeps the list of map tiles it occupies, so a cancelled move can reclaim
 * them. ToyPlaceInfo holds one footprint cell and turns its isometric offset into a world
 * position, either from the owning transform or from an explicit centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using GameCode.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace GameCode
{
    public class ToyPreset : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerClickHandler, IEndDragHandler
    {
        public Vector2Int size;
        public Vector2Int pathSize = Vector2Int.one;
        public bool walkable;
        public bool usePathSize;

        public ToyPlaceInfo[] places;

        public ToyPlaceInfo[] pathPlaces;

        public bool dragStart;

        private BoxCollider2D _collider;

        public ToyData ToyData { get; set; }

        private IList<ToyMapTile> MapTiles { get; set; }

        public ToyPlaceData PlaceData { get; set; }

        public bool CanPlace { get; private set; }

        public int Size => size.x * size.y;

        private void Awake()
        {
            var spr = GetComponentInChildren<SpriteRenderer>();
            // The collider is added at runtime on the sprite's object and sized to the sprite
            // bounds, with its offset taken from the bounds centre relative to this transform.
            _collider = spr.gameObject.AddComponent<BoxCollider2D>();
            _collider.offset = transform.InverseTransformPoint(spr.sprite.bounds.center);
            _collider.size = spr.sprite.bounds.size;
            // Needs ToySystem.instance to exist already, because BuildPieces asks it for offsets
            // and tile positions.
            places = BuildPieces(size);
            if (usePathSize)
            {
                pathPlaces = BuildPieces(pathSize);
            }
        }

        private ToyPlaceInfo[] BuildPieces(Vector2Int buildSize)
        {
            // Cells are stored x-major: index = x * buildSize.y + y, so in a 2x3 footprint cell
            // (1,0) is at index 3. A zero dimension yields an empty array.
            var res = new ToyPlaceInfo[buildSize.x * buildSize.y];
            var offset = ToySystem.instance.CalculateOffset(buildSize);
            var index = 0;
            for (int x = 0; x < buildSize.x; x++)
            {
                for (int y = 0; y < buildSize.y; y++)
                {
                    res[index] = new ToyPlaceInfo(ToySystem.instance.GetTileLocalPosition(x, y, offset), transform);
                    index++;
                }
            }

            return res;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (dragStart)
            {
                ToySystem.instance.TryBeginModifyToy(this);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            ToySystem.instance.DraggingPreviewTile(eventData.position, this);
        }

        public bool UpdatePlaceState()
        {
            // Placement stays true until the first cell ToySystem rejects; an empty footprint
            // always counts as placeable.
            CanPlace = true;
            foreach (var piece in places)
            {
                if (!ToySystem.instance.CanPlaceInCell(piece.WorldPos))
                {
                    CanPlace = false;
                    break;
                }
            }

            return CanPlace;
        }

        /// 标记阻挡,一旦创建就一直存在
        public void OnNewPlace(bool init)
        {
            // 移除就的碰撞
            if (PlaceData != null)
            {
                if (!walkable)
                {
                    // The transform has already moved, so the old cells are rebuilt from the
                    // stored PlaceData position through WorldPosMatrix rather than from the
                    // transform.
                    var oldPos = PlaceData.position;
                    // Old cells are freed before new ones are blocked, so cells that the old and
                    // new spots share end up blocked.
                    UpdatePathGraph(usePathSize ? pathPlaces : places, true, oldPos);
                }
            }

            if (!init)
            {
                PlaceInAnimation();
            }

            // 放置新的
            var pos = transform.position;
            // 抽进去
            PlaceData = ToyData.Place(PlaceData, pos);
            if (!walkable)
            {
                // With no centre given, the current transform positions are used, marking the new
                // spot.
                UpdatePathGraph(usePathSize ? pathPlaces : places, false);
            }
        }

        private void PlaceInAnimation()
        {
            transform.localScale = Vector3.one;
            transform.DOPunchScale(Vector3.one * 1.2f, 0.5f);
        }

        private void UpdatePathGraph(ToyPlaceInfo[] ps, bool walk, Vector2? worldCenter = null)
        {
            foreach (var piece in ps)
            {
                UpdatePathGraph(worldCenter == null ? piece.WorldPos : piece.WorldPosMatrix(worldCenter.Value), walk);
            }
        }

        private void UpdatePathGraph(Vector2 worldPos, bool walk)
        {
            var node = AstarPath.active.data.gridGraph.GetNearest(worldPos);
            if (node.node != null)
            {
                // 0 marks a cell as free to walk, 100 as blocked; the nearest grid node is used,
                // so a position between nodes affects only one node.
                node.node.Penalty = (uint) (walk ? 0 : 100);
            }
        }

        public void OnManualPlaceStart()
        {
            // While being placed, the sprite moves to the "Player" layer and leaves the iso
            // sorting manager; OnManualPlaceComplete restores "Runtime" and re-registers it.
            GetComponentInChildren<SpriteRenderer>().sortingLayerName = "Player";
            var iso = GetComponentInChildren<IsoSpriteSorting>();
            if (iso)
            {
                IsoSpriteSortingManager.UnregisterSprite(iso);
            }
        }

        public void OnManualPlaceComplete()
        {
            GetComponentInChildren<SpriteRenderer>().sortingLayerName = "Runtime";
            var iso = GetComponentInChildren<IsoSpriteSorting>();
            if (iso)
            {
                IsoSpriteSortingManager.RegisterSprite(iso);
            }
        }

        public void OnChangePlaceBegin()
        {
        }

        public void OnChangePlaceCancel()
        {
            // 切换失败 变回去
            if (PlaceData == null)
            {
                // Reverting requires an earlier placement, since the fallback position comes from
                // PlaceData.
                throw new Exception("OnChangePlaceCancelPlaceDataNull");
            }

            transform.position = PlaceData.position;

            PlaceBackMapTiles(true);
        }

        public void PlaceOnMapTiles(IList<ToyMapTile> mapTiles)
        {
            // The list instance is stored as given, not copied; ClearMapTiles later empties that
            // same list.
            MapTiles = mapTiles;
            foreach (var mapTile in mapTiles)
            {
                mapTile.toy = this;
            }
        }

        public void PlaceBackMapTiles(bool place)
        {
            if (MapTiles == null)
            {
                return;
            }

            foreach (var mapTile in MapTiles)
            {
                // Passing false releases the tiles but keeps the list, so a later call with true
                // can reclaim the same tiles.
                mapTile.toy = place ? this : null;
            }
        }


        public void ClearMapTiles()
        {
            if (MapTiles == null)
            {
                return;
            }

            foreach (var mapTile in MapTiles)
            {
                mapTile.Clear();
            }

            MapTiles.Clear();
            MapTiles = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The click sound plays only when ToySystem accepts the start of an edit.
            if (ToySystem.instance.TryBeginModifyToy(this))
            {
                SoundManager.instance.PlayClickSfx();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            ToySystem.instance.EndDragPreviewTile(this);
        }
    }

    public class ToyPlaceInfo
    {
        public Vector2 localPos;
        public Vector2 isoLocalPos;

        public bool valid;

        public ToyPlaceInfo(Vector2 pos, Transform owner)
        {
            localPos = pos;
            isoLocalPos = TileMapUtility.CartesianToIsometric(pos);
            _owner = owner;
        }

        public Vector2 WorldPosMatrix(Vector2 worldCenter)
        {
            // Translates the isometric offset by the given centre only, ignoring this transform's
            // rotation and scale: offset (0.5, 0.25) with centre (3, 4) gives (3.5, 4.25).
            return Matrix4x4.TRS(worldCenter, Quaternion.identity, Vector3.one).MultiplyPoint3x4(isoLocalPos);
        }

        /// <summary>
        /// Goes through the owner transform, so the result follows its current position, rotation
        /// and scale.
        /// </summary>
        public Vector2 WorldPos => _owner.TransformPoint(isoLocalPos);

        private readonly Transform _owner;
    }
}
