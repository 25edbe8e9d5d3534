/*
 * Drives the on-screen placement editor for a single toy: it takes a toy (an existing preset or
 * one instantiated from an addressable prefab), parents it under itself, and shows one pooled
 * preview tile per footprint cell. Dragging snaps the placer to grid cells through ToySystem, and
 * after each move it re-checks placement so the tiles turn green or red and the OK button enables
 * or disables. OK asks ToySystem to place the toy and then detaches it; cancel defers to
 * ToySystem. `_highlight` follows the current toy from SetToyPreset until UnSetToyPreset.
 */
using System.Collections.Generic;
using Core;
using DG.Tweening;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace GameCode
{
    public class ToyPlacer : EngineActorController
    {
        public GameObject tilePrefab;
        public Button ok;
        public Button no;
        public Transform arrowNw;
        public Transform arrowNe;
        public Transform arrowSw;
        public Transform arrowSe;

        private GameObjectPool _tilePool;
        private AsyncOperationHandle<GameObject> _toyHandle;
        private SelectedHighlight _highlight;
        private Vector3Int _lastCellPos;

        private List<PreviewTile> Tiles { get; set; }

        private ToyPreset ToyItem { get; set; }

        private Vector2Int Size => ToyItem.size;

        private void Awake()
        {
            _tilePool = new GameObjectPool(tilePrefab);
            // Starts with room for 64 tiles so that typical footprints add tiles without the list
            // reallocating.
            Tiles = new List<PreviewTile>(64);
            if (Application.isPlaying)
            {
                // The camera is assigned only in play mode, so edit-mode Awake never reads
                // CameraController.instance.
                GetComponentInChildren<Canvas>().worldCamera = CameraController.instance.Camera;
            }

            ok.onClick.AddListener(OnClickPlace);
            no.onClick.AddListener(OnClickCancel);

            _highlight = new SelectedHighlight();
        }

        private void OnEnable()
        {
            // Resetting to zero means cell (0,0,0) counts as already visited after each enable, so
            // a drag that starts there moves nothing until it leaves that cell.
            _lastCellPos = Vector3Int.zero;
            this.Register();
        }

        private void OnDisable()
        {
            this.UnRegister();
        }

        /// <summary>
        /// Drops the toy reference, returns every preview tile to the pool and hides the placer;
        /// the toy object itself is not detached here.
        /// </summary>
        public void Clear()
        {
            ToyItem = null;
            ClearPreviewTiles();
            gameObject.SetActiveIf(false);
        }

        public void OnChangePlaceCancel()
        {
            // The Unity bool check also treats a destroyed preset as absent. The toy is unparented
            // first, then the preset moves itself back to its stored PlaceData position and
            // reclaims its map tiles.
            if (ToyItem)
            {
                UnSetToyPreset(ToyItem);
                ToyItem.OnChangePlaceCancel();
            }
        }

        public void OnPlaceCancel()
        {
            // Only a handle created by the async branch of AddToy is valid; AddToy resets it to
            // default for supplied presets, so an existing toy is never released here.
            if (_toyHandle.IsValid())
            {
                Addressables.Release(_toyHandle);
            }
        }

        public void AddToy(ToyData data, ToyPreset preset)
        {
            if (!preset)
            {
                // Placement setup waits for the instantiated prefab, so ToyItem stays unset until
                // the load succeeds.
                _toyHandle = AssetManager.instance.InstantiateAsync(AssetHelper.ToyPrefab(data.Config.GetRes)).OnSuccess(o =>
                {
                    var toyPreset = o.GetComponent<ToyPreset>();
                    SetToyPreset(toyPreset,data);
                });
            }
            else
            {
                _toyHandle = default;
                SetToyPreset(preset,data);
            }
        }

        private void SetToyPreset(ToyPreset preset, ToyData data)
        {
            var tr = preset.transform;
            tr.SetParent(transform, false);
            // Local z of -5 keeps the toy offset in depth from the placer while it is edited;
            // UnSetToyPreset later resets z through SetPosZ0.
            tr.localPosition = new Vector3(0.0f, 0.0f, -5.0f);
            preset.OnManualPlaceStart();
            preset.ToyData = data;

            ToyItem = preset;
            // The order matters: ToyItem must be set before UpdateSize and UpdateTileStatus,
            // because both read it through Size and CanPlace.
            UpdateSize();
            UpdateTileStatus();

            _highlight.Init(tr.gameObject);
            _highlight.Selected = true;
        }

        private void UnSetToyPreset(ToyPreset preset)
        {
            preset.transform.SetParent(null);
            preset.transform.SetPosZ0();
            preset.OnManualPlaceComplete();

            _highlight.Selected = false;
            _highlight.Clear();
        }

        private void OnClickCancel()
        {
            SoundManager.instance.PlayClickSfx();

            ToySystem.instance.OnUserCancel();
            EndEdit();
        }

        private void OnClickPlace()
        {
            SoundManager.instance.PlayClickSfx();

            // Nothing happens while CanPlace is false or no toy is held, even though the button is
            // also made non-interactable.
            if (!IsValid()) return;

            // The toy is detached only when ToySystem accepts it; on failure it stays under the
            // placer, still editable, and a toast with the "PlaceError" key is shown.
            if (ToySystem.instance.PlaceToy(ToyItem))
            {
                UnSetToyPreset(ToyItem);
                EndEdit();
            }
            else
            {
                UITool.ShowToast("PlaceError");
            }
        }

        private void EndEdit()
        {
            ToySystem.instance.StopPlaceToyPreview();
        }

        private bool IsValid()
        {
            return ToyItem != null && ToyItem.CanPlace;
        }

        private void ClearPreviewTiles()
        {
            // Each tile is reset, then the pool reclaims all spawned objects at once, and the list
            // is emptied so that the next ShowPreviewTiles starts fresh.
            foreach (var tile in Tiles)
            {
                tile.Destroy();
            }

            _tilePool.RecycleAll();
            Tiles.Clear();
        }

        private void UpdateSize()
        {
            AdjustCanvasBySize();
            AdjustArrowBySize();
            ShowPreviewTiles();
        }

        private void AdjustCanvasBySize()
        {
            // Lifts the button group with the smaller footprint side: a 3x2 toy gives (2-1)*0.2 =
            // 0.2, while a 1x1 toy stays at 0.
            ok.transform.parent.localPosition = new Vector2(0.0f, (Mathf.Min(Size.x, Size.y) - 1)*0.2f);
        }

        private void AdjustArrowBySize()
        {
            // Each arrow sits half a footprint side away along one axis (NE/SW on x, NW/SE on y),
            // converted to a local offset by ToySystem.
            arrowNe.localPosition = ToySystem.instance.TileSizeOffset(new Vector2(Size.x / 2.0f, 0.0f));
            arrowSe.localPosition = ToySystem.instance.TileSizeOffset(new Vector2(0.0f, -Size.y / 2.0f));
            arrowNw.localPosition = ToySystem.instance.TileSizeOffset(new Vector2(0.0f, Size.y / 2.0f));
            arrowSw.localPosition = ToySystem.instance.TileSizeOffset(new Vector2(-Size.x / 2.0f, 0.0f));
        }

        private void UpdatePlaceButtonStatus(bool valid)
        {
            ok.interactable = valid;
        }

        public void ShowPreviewTiles()
        {
            // One tile per footprint cell, placed at that cell's isometric offset; the tile keeps
            // a reference to the preset's own ToyPlaceInfo, so SetStatus writes back into the
            // preset's places.
            foreach (var info in ToyItem.places)
            {
                var tile = _tilePool.Spawn();
                tile.transform.SetParent(transform, false);
                tile.transform.localPosition = info.isoLocalPos;

                var pt = new PreviewTile
                {
                    sprite = tile.GetComponent<SpriteRenderer>(),
                    transform = tile.transform,
                    info = info
                };
                Tiles.Add(pt);
            }
        }

        protected override void OnUpdate(float deltaTime)
        {
            _highlight.Update();
        }

        public bool IsCurrTarget(ToyPreset target)
        {
            return ToyItem == target;
        }

        public void Dragging(ToyPreset target, Vector2 screenPos)
        {
            if (ToyItem == target)
            {
                Dragging(screenPos);
            }
        }

        public void Dragging(Vector2 screenPos)
        {
            var worldPos = CameraController.instance.Camera.ScreenToWorldPoint(screenPos);
            var cellPos = ToySystem.instance.WorldToCell(worldPos);
            // The position is recomputed only when the pointer crosses into a new cell, which
            // limits snapping and validity checks to one per cell change.
            if (cellPos != _lastCellPos)
            {
                transform.SetPosVector2(ToySystem.instance.UseWorldPosFindPlace(Size, worldPos, cellPos));
                UpdateTileStatus();
                _lastCellPos = cellPos;
            }
        }

        private void UpdateTileStatus()
        {
            if (ToyItem == null)
            {
                return;
            }
            // CanPlace is recomputed from the new position before the button and tiles read it;
            // every tile gets the same overall result, not a per-cell one.
            ToyItem.UpdatePlaceState();
            UpdatePlaceButtonStatus(ToyItem.CanPlace);

            foreach (var tile in Tiles)
            {
                tile.SetStatus(ToyItem.CanPlace);
            }
        }

        public class PreviewTile
        {
            public Transform transform;
            public SpriteRenderer sprite;
            public ToyPlaceInfo info;

            public Vector2 Position => transform.position;

            public void SetStatus(bool allow)
            {
                info.valid = allow;
                sprite.color = allow ? Color.green : Color.red;
            }

            public void Destroy()
            {
            }
        }
    }
}
