/*
 * Places toys on an isometric tile map and tracks which cells they occupy. Once a ToyTilemap is
 * registered, Build loads the hotel's map prefab and recreates saved toys from HotelData
 * placements, forcing each onto its cells. Interactive placement uses an edit state of Idle, Place
 * or Modify: StartPlaceToyPreview shows the grid, spawns a ToyPlacer preview and enters Place or
 * Modify, and drag, cancel and PlaceToy calls then act on that placer. Cell occupancy lives in
 * toyTiles, keyed by a hash of each cell coordinate. TileMapUtility supplies the isometric
 * conversions and that hash.
 */
using Core;
using GameCode.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace GameCode
{
    public class ToySystem : ClassGameSystem<ToySystem>
    {
        /// <summary>
        /// Cartesian size of one tile, used for half-tile snapping offsets and to scale tile-unit
        /// offsets before isometric conversion.
        /// </summary>
        static readonly Vector2 TileSize = new Vector2(0.2885f, 0.2885f);
        /// <summary>
        /// True only between RegisterTilemap and UnRegisterTilemap of the same tilemap; methods
        /// that read _mapGrid rely on callers having checked this.
        /// </summary>
        public bool Initialized => _mapGrid != null;

        /// <summary>
        /// Cell occupancy records, created only when a toy is first placed on a cell and looked up
        /// by the coordinate hash.
        /// </summary>
        public DictList<ToyMapTile> toyTiles;
        AsyncAddressGameObject _toyPlacerSpawn;
        ToyPlacer _toyPlacer;
        SimpleState _editState;
        ToyTilemap _mapGrid;
        /// <summary>
        /// Called with the placed toy's data after each successful PlaceToy, and with null when the
        /// user cancels.
        /// </summary>
        public SimpleAction<ToyData> onPlace;

        protected override void OnAwake()
        {
            onPlace = new SimpleAction<ToyData>();
            _toyPlacerSpawn = new AsyncAddressGameObject("ToyPlacer");
            // Entering Idle here also fires the Idle entry, which does nothing because there is no
            // previous state yet.
            _editState = this.CreateStateEnums<ToyMapEditState>();
            SetEditState(ToyMapEditState.Idle);
        }

        /// <summary>
        /// Replaces the grid and discards all earlier occupancy records; capacity is the sum of
        /// used tiles over every layer, e.g. 120 + 30 gives 150.
        /// </summary>
        public void RegisterTilemap(ToyTilemap tilemap)
        {
            _mapGrid = tilemap;
            toyTiles = new DictList<ToyMapTile>(_mapGrid.maps.Sum(t => t.tilemap.GetUsedTilesCount()));
        }

        /// <summary>
        /// Clears only when the registered grid is the one passed, so a late unregister from an
        /// older map keeps a newer one; toyTiles is left as it is.
        /// </summary>
        public void UnRegisterTilemap(ToyTilemap tilemap)
        {
            if (_mapGrid == tilemap)
                _mapGrid = null;
        }

        /// <summary>
        /// Does nothing when IsActivity is set. The prefab name is "ToyMap" plus the hotel id, and
        /// saved toys are built only if a tilemap is registered by the time that prefab has loaded.
        /// </summary>
        public void Build()
        {
            if (HotelData.Data.IsActivity)
            {
                return;
            }
            AssetManager.instance.InstantiateAsync("ToyMap" + HotelData.HotelId).OnSuccess(o =>
            {
                if (Initialized)
                {
                    BuildMapToys();
                }
            });
        }

        bool IsEditState(ToyMapEditState mode)
        {
            return _editState.IsState((int)mode);
        }

        bool SetEditState(ToyMapEditState mode, object token = null)
        {
            return _editState.FireState((int)mode, token);
        }

        /// <summary>
        /// Returns null when no record has been made for that cell yet.
        /// </summary>
        ToyMapTile Find(Vector3Int coord)
        {
            return toyTiles.Find(TileMapUtility.GetHashCode(coord));
        }
        
        /// <summary>
        /// A placement whose toy id has no player toy is logged and skipped, so the remaining
        /// placements still build.
        /// </summary>
        void BuildMapToys()
        {
            foreach (var place in HotelData.Data.toyPlaces)
            {
                var toyData = PlayerData.Data.FindToy(place.toyId);
                if (toyData != null)
                {
                    BuildToyData(toyData, place);
                }
                else
                {
                    Dbg.ErrorT(this, $"Build placed toy can't find toy data: {place}");
                }
            }
        }

        /// <summary>
        /// Fails only when no grid is registered. A null preset means a new toy and enters Place;
        /// otherwise Modify is entered with the preset as token. The preview spawn is asynchronous,
        /// so the placer may not exist yet when the state changes.
        /// </summary>
        public bool StartPlaceToyPreview(ToyData data, ToyPreset preset = null)
        {
            if (!Initialized)
            {
                return false;
            }
            ShowPlaceArea(data);
            CreatePreviewToy(data, preset);
            SetEditState(preset == null ? ToyMapEditState.Place : ToyMapEditState.Modify, preset);
            return true;
        }

        public void StopPlaceToyPreview()
        {
            HidePlaceArea();
            SetEditState(ToyMapEditState.Idle);
        }
        
        /// <summary>
        /// The early return covers the first Idle entry from OnAwake, so UI singletons are not
        /// touched at startup. Otherwise it undoes OnIdleExit and re-enables camera handling.
        /// </summary>
        void OnIdleEnter()
        {
            if (_editState.lastState == null)
                return;

            if (_toyPlacer)
                _toyPlacer.Clear();
            GameFeatures.HandleCamera = true;
            GameFeatures.ClickGameItem = true;
            UI.UIController<UI.UIMain>.Instance.ShowHiddenFeatures(true);
            UI.UIManager.Instance.Silent = false;
        }

        /// <summary>
        /// Camera handling stays on after leaving Idle; only a drag of the current target turns it
        /// off.
        /// </summary>
        void OnIdleExit()
        {
            UI.UIController<UI.UIMain>.Instance.ShowHiddenFeatures(false);
            GameFeatures.ClickGameItem = false;
            UI.UIManager.Instance.Silent = true;
        }
        
        void OnModifyEnter()
        {
        }

        void OnModifyExit()
        {
            
        }

        void ShowPlaceArea(ToyData data)
        {
            _mapGrid.Show(true);
        }

        void HidePlaceArea()
        {
            _mapGrid.Show(false);
        }

        /// <summary>
        /// The placer is cached for the drag, cancel and clear calls. A new toy starts at the
        /// camera position, a modified one at its current position.
        /// </summary>
        void CreatePreviewToy(ToyData data, ToyPreset preset)
        {
            _toyPlacerSpawn.SafeInvoke(o =>
            {
                _toyPlacer = o.GetComponent<ToyPlacer>();
                
                if (preset == null)
                {
                    o.transform.position = CameraController.instance.Position;
                }
                else
                {
                    o.transform.position = preset.transform.position;
                }
                
                _toyPlacer.AddToy(data, preset);
                o.SetActive(true);
            });
        }

        /// <summary>
        /// Allowed only from Idle and only for a preset that has ToyData; the preset's own tiles
        /// are handled only after the preview started.
        /// </summary>
        public bool TryBeginModifyToy(ToyPreset preset)
        {
            if (IsEditState(ToyMapEditState.Idle))
            {
                if (preset.ToyData == null)
                    return false;
                if (StartPlaceToyPreview(preset.ToyData, preset))
                {
                    preset.PlaceBackMapTiles(false);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Ignored in Idle and for any preset other than the placer's current target; camera
        /// handling is turned off during the drag and turned back on by EndDragPreviewTile.
        /// </summary>
        public void DraggingPreviewTile(Vector2 screenPos, ToyPreset toyPreset)
        {
            if (IsEditState(ToyMapEditState.Idle))
            {
                return;
            }
            if (_toyPlacer && _toyPlacer.IsCurrTarget(toyPreset))
            {
                _toyPlacer.Dragging(screenPos);
                GameFeatures.HandleCamera = false;
            }
        }

        public void EndDragPreviewTile(ToyPreset toyPreset)
        {
            if (IsEditState(ToyMapEditState.Idle))
            {
                return;
            }
            if (_toyPlacer && _toyPlacer.IsCurrTarget(toyPreset))
            {
                GameFeatures.HandleCamera = true;
            }
        }

        /// <summary>
        /// Saved toys go through PlaceToy with init and force set, so cell availability is not
        /// checked; if PlaceToy still returns false, the instance is destroyed and the failure
        /// logged.
        /// </summary>
        void BuildToyData(ToyData data, ToyPlaceData place)
        {
            AssetManager.instance.InstantiateAsync(AssetHelper.ToyPrefab(data.Config.GetRes)).OnSuccess(o =>
            {
                var it = o.GetComponent<ToyPreset>();
                it.ToyData = data;
                it.transform.position = place.position;
                it.PlaceData = place;
                if (!PlaceToy(it, true,true))
                {
                    Tools.DestroyInstance(o);
                    Dbg.ErrorT(this, "BuildToyData Failed: " + data.Config.GetRes + ", " + place.position.ToString("f5"));
                }
            });
        }
        
        /// <summary>
        /// The null notification goes out in every state; the placer is then told to cancel
        /// according to whether a new toy or an existing one was being moved.
        /// </summary>
        public void OnUserCancel()
        {
            onPlace.Call(null);
            if (IsEditState(ToyMapEditState.Modify))
            {
                if (_toyPlacer)
                {
                    _toyPlacer.OnChangePlaceCancel();
                }
            }
            else if (IsEditState(ToyMapEditState.Place))
            {
                if (_toyPlacer)
                    _toyPlacer.OnPlaceCancel();
            }
        }
        
        /// <summary>
        /// In Place state one unit of the toy is consumed first and handed back if no cells are
        /// found. Without force every footprint cell must be free; with force it always succeeds.
        /// On success the preset leaves its old cells before taking the new ones.
        /// </summary>
        public bool PlaceToy(ToyPreset preset, bool init = false, bool force = false)
        {
            if (IsEditState(ToyMapEditState.Place))
            {
                if (!preset.ToyData.Use())
                    return false;
            }

            bool found;
            IList<ToyMapTile> mapTiles;
            if (force)
            {
                ForcePlaceToy(preset, out mapTiles);
                found = true;
            }
            else
            {
                found = TryFindToyMapTiles(preset, out mapTiles);
            }
                
            if (found)
            {
                preset.ClearMapTiles();
                preset.PlaceOnMapTiles(mapTiles);
                preset.OnNewPlace(init);
                onPlace.Call(preset.ToyData);
                return true;
            }
            if (IsEditState(ToyMapEditState.Place))
                preset.ToyData.AddQuantity(1);
            return false;
        }

        /// <summary>
        /// Stops at the first blocked cell and returns false, but records already created for
        /// earlier cells stay in toyTiles.
        /// </summary>
        bool TryFindToyMapTiles(ToyPreset preset, out IList<ToyMapTile> list)
        {
            list = new List<ToyMapTile>(preset.Size);
            foreach (var t in preset.places)
            {
                var mapTile = PlaceToyInCell(t.WorldPos, false);
                if (mapTile == null)
                {
                    return false;
                }
                list.Add(mapTile);
            }

            return true;
        }

        /// <summary>
        /// Every footprint cell gets a record, created if absent, whether or not a tile exists
        /// there or a toy already holds it.
        /// </summary>
        void ForcePlaceToy(ToyPreset preset, out IList<ToyMapTile> list)
        {
            list = new List<ToyMapTile>(preset.Size);
            foreach (var t in preset.places)
            {
                list.Add(PlaceToyInCell(t.WorldPos,true));
            }
        }
        
        public bool CanPlaceInCell(Vector2 worldPos)
        {
            return CanPlaceInCell(worldPos, out _, out _);
        }

        /// <summary>
        /// Converts to a cell and looks up its record without checking tiles or occupancy; mapTile
        /// is null when no record exists.
        /// </summary>
        void ForcePlaceInCell(Vector2 worldPos, out Vector3Int cellPos, out ToyMapTile mapTile)
        {
            cellPos = _mapGrid.grid.WorldToCell(worldPos);
            mapTile = Find(cellPos);
        }
        /// <summary>
        /// Checks visible layers in order, skipping any without a tile at the cell. True means a
        /// layer has the tile and the cell has no record yet (mapTile null) or an empty one. A cell
        /// whose record holds a toy fails on every layer, so the result is false with mapTile null.
        /// </summary>
        public bool CanPlaceInCell(Vector2 worldPos, out Vector3Int cellPos, out ToyMapTile mapTile)
        {
            cellPos = _mapGrid.grid.WorldToCell(worldPos);
            foreach (var data in _mapGrid.maps)
            {
                if (!data.Visible)
                    continue;
                if (data.tilemap.GetTile(cellPos) == null)
                {
                    continue;
                }
                mapTile = Find(cellPos);
                if (mapTile == null)
                {
                    return true;
                }
                if (mapTile.Empty)
                {
                    return true;
                }
            }
            mapTile = null;
            return false;
        }

        /// <summary>
        /// Both paths create the record on first use, so later lookups of that cell find the same
        /// object; a blocked cell returns null.
        /// </summary>
        ToyMapTile PlaceToyInCell(Vector2 worldPos, bool force = false)
        {
            if (force)
            {
                ForcePlaceInCell(worldPos, out var cellPos, out var mapTile);
                if (mapTile == null)
                {
                    mapTile = new ToyMapTile(cellPos);
                    toyTiles.Add(mapTile);
                }
                return mapTile;
            }
            if (CanPlaceInCell(worldPos, out var cellPos2, out var mapTile2))
            {
                if (mapTile2 == null)
                {
                    mapTile2 = new ToyMapTile(cellPos2);
                    toyTiles.Add(mapTile2);
                }
            }
            return mapTile2;
        }

        public Vector3Int WorldToCell(Vector2 worldPos)
        {
            return _mapGrid.grid.WorldToCell(worldPos);
        }
        
        /// <summary>
        /// Uses the registered grid; see the overload below for how the snapped position is built.
        /// </summary>
        public Vector2 UseWorldPosFindPlace(Vector2Int size, Vector2 worldPos, Vector3Int cellPos)
        {
            return UseWorldPosFindPlace(_mapGrid.grid,  size, worldPos, cellPos);
        }
        
        /// <summary>
        /// Starts at the center of cellPos. For each even footprint axis it shifts half a tile
        /// toward the side where worldPos lies in isometric space, and leaves odd axes centered.
        /// For example size (2,1) with D.x = 0.1 gives offset (0.14425, 0), which becomes about
        /// (0.14425, 0.0833) once converted. D exactly zero counts as the negative side.
        /// </summary>
        public Vector2 UseWorldPosFindPlace(Grid tilemap, Vector2Int size, Vector2 worldPos, Vector3Int cellPos)
        {
            var C = tilemap.GetCellCenterWorld(cellPos);

            // 计算相对位置D
            var xy_D = TileMapUtility.CartesianToIsometric(worldPos);
            var xy_B = TileMapUtility.CartesianToIsometric(C);
            Vector2 D = xy_D - xy_B;

            // 计算偏移向量
            Vector2 offset = Vector2.zero;
            if (size.x % 2 == 0)  // Even size, offset towards the side based on D
            {
                float signX = D.x > 0 ? 1 : -1;  // If 'D' is to the right, offset right by half tile width
                offset.x = signX * TileSize.x / 2;  // Adjust for tile width changes
            }
            else  // Odd size, offset by 0
            {
                offset.x = 0;
            }

            if (size.y % 2 == 0)  // Even size, offset towards the side based on D
            {
                float signY = D.y > 0 ? 1 : -1;  // If 'D' is above, offset up by half tile height
                offset.y = signY * TileSize.y / 2;  // Adjust for tile height changes
            }
            else  // Odd size, offset by 0
            {
                offset.y = 0;
            }

            // Apply iso transformation to the offset and add to the C position
            return (Vector2)C + TileMapUtility.CartesianToIsometric(offset);
        }

        Vector2 UseWorldPosFindPlace(Grid tilemap, Vector2Int size, Vector2 worldPos)
        {
            return UseWorldPosFindPlace(tilemap, size, worldPos, tilemap.WorldToCell(worldPos));
        }

        /// <summary>
        /// Picks the cell corner nearest worldPos by world-space signs, half a tile from the center
        /// on each axis with no isometric conversion; a point right of and below the center gives
        /// center + (0.14425, -0.14425), and zero counts as negative.
        /// </summary>
        public Vector2 UseWorldPosFindPlaceCorner(Tilemap tilemap, Vector2 worldPos)
        {
            Vector3Int cellPos = tilemap.WorldToCell(worldPos);
            Vector3 centerPos = tilemap.GetCellCenterWorld(cellPos);

            Vector2 toCorner = (Vector2)(worldPos - (Vector2)centerPos);

            float xDir = toCorner.x > 0 ? 1 : -1;
            float yDir = toCorner.y > 0 ? 1 : -1;

            Vector2 targetCorner = (Vector2)(centerPos + new Vector3(xDir * (TileSize.x / 2), yDir * (TileSize.y / 2))); // Adjust for tile width

            return targetCorner;
        }

        public Vector2 UseWorldPosFindPlaceCenter(Tilemap tilemap, Vector2 worldPos)
        {
            Vector3Int cellPos = tilemap.WorldToCell(worldPos);
            Vector3 centerPos = tilemap.GetCellCenterWorld(cellPos);
            return centerPos;
        }

        /// <summary>
        /// Position of the first tile relative to the footprint center so tiles spaced by TileSize
        /// are centered. For size (2,3): x = -2*0.14425 + 0.14425 = -0.14425 and y = -(3-1)*0.14425
        /// = -0.2885.
        /// </summary>
        public Vector2 CalculateOffset(Vector2 size)
        {
            var halfTileSize = TileSize / 2;
            var offset = Vector2.zero;

            if (size.x % 2f == 0f)
            {
                offset.x = -size.x * halfTileSize.x + halfTileSize.x;
            }
            else
            {
                offset.x = -(size.x -1) * halfTileSize.x;
            }

            if (size.y % 2f == 0f)
            {
                offset.y = -size.y * halfTileSize.y + halfTileSize.y;
            }
            else
            {
                offset.y = -(size.y -1) * halfTileSize.y;
            }

            return offset;
        }

        /// <summary>
        /// With the offset from CalculateOffset for width 2, tile x=0 lands at -0.14425 and x=1 at
        /// +0.14425, symmetric about zero.
        /// </summary>
        public Vector2 GetTileLocalPosition(int x, int y, Vector2 offset)
        {
            var tilePos = new Vector2(x * TileSize.x, y * TileSize.y);
            return tilePos + offset;
        }
        
        /// <summary>
        /// Scales a tile-unit offset by TileSize per axis before converting it, e.g. (1,0) becomes
        /// (0.2885,0) and then about (0.2885, 0.1666).
        /// </summary>
        public Vector2 TileSizeOffset(Vector2 offset)
        {
            return TileMapUtility.CartesianToIsometric(offset * TileSize);
        }
    }
    
    public static class TileMapUtility
    {
        const float IsoScale = 0.57735f; // tan(pi/6)
        
        /// <summary>
        /// The value computed as y is returned first. For tileSize (1,1) and screen (1,0): y =
        /// 0.57735, x = -0.57735, and the result is (0.57735, -0.57735).
        /// </summary>
        public static Vector2 ScreenToMap(Vector2 tileSize, float screenX, float screenY)
        {
            var y = (screenX / tileSize.x + screenY / (tileSize.y * IsoScale)) * IsoScale;
            var x = (screenY / (tileSize.y * IsoScale) - screenX / tileSize.x) * IsoScale;
            return new Vector2(y, x);
        }

        public static Vector2 CartesianToIsometric(Vector2 cartPos)
        {
            return CartesianToIsometric(cartPos.x, cartPos.y);
        }

        /// <summary>
        /// The first component is the difference of the inputs and the second their scaled sum;
        /// (1,1) gives (0, 1.1547).
        /// </summary>
        static Vector2 CartesianToIsometric(float cartesianX, float cartesianY)
        {
            var top = cartesianX - cartesianY;
            var sun = (cartesianX + cartesianY) * IsoScale;
            return new Vector2(top, sun);
        }

        public static Vector2 IsometricToCartesian(Vector2 isometric)
        {
            return IsometricToCartesian(isometric.x, isometric.y);
        }

        /// <summary>
        /// For example (0,1) gives (1.1547, 1.1547) and (1,0) gives (0.57735, -0.57735).
        /// </summary>
        public static Vector2 IsometricToCartesian(float isometricX, float isometricY)
        {
            var x = (2f * isometricY + isometricX) * IsoScale;
            var y = (2f * isometricY - isometricX) * IsoScale;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Packs the coordinates into one int by shifting y 10 bits and z 20 bits before xor;
        /// (3,2,0) gives 3 ^ 2048 = 2051. Find and DictKey both use it, so a coordinate lookup
        /// reaches the same record.
        /// </summary>
        public static int GetHashCode(Vector3Int vector3Int)
        {
            return vector3Int.x ^ (vector3Int.y << 10) ^ (vector3Int.z << 20);
        }
    }

    /// <summary>
    /// Occupancy record for one cell; toy is null while the cell is free, and Clear frees it again.
    /// </summary>
    public class ToyMapTile : IDictListEntry<int>
    {
        public Vector3Int coord;
        public ToyPreset toy;
        
        public ToyMapTile(Vector3Int coord)
        {
            this.coord = coord;
        }

        public int DictKey => TileMapUtility.GetHashCode(coord);
        public bool Empty => toy == null;
        
        public void Clear()
        {
            toy = null;
        }

        public override string ToString()
        {
            return coord.ToString();
        }
    }
}
