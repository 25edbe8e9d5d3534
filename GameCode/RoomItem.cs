/*
 * Manages one placeable room item: it holds its ItemData, loads the prefab or prefabs for the
 * current level and wires the loaded model into iso sprite sorting, seat presets, highlighting and
 * camera focus. SetItemDataAndSpawn must run before most members, because almost everything reads
 * ItemData, whose getter logs an error and returns null while unset. Loading goes through
 * SpawnItem, and SetGameObject finishes the model and then notifies the owning Room. Level-up,
 * rent and buy-rented requests are sent with MsgHelper.Send, and the data change runs in the reply
 * callback between the Owner's before and after level-up hooks. The static selectedItem is shared
 * by all instances, so selecting one item unselects the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Core;
using Config;
using GameCode.AI.Tasks;
using GameCode.Data;
using GameCode.UI;

namespace GameCode
{
    /// <summary>
    /// Registered with ActorEngine in Start and removed in OnDestroy. Instances can be sorted
    /// through IComparable, which puts static or data-less items first, then unlocked items, then
    /// locked items.
    /// </summary>
    public class RoomItem : EngineActorController, IComparable<RoomItem>, IComparable
    {
        /// <summary>
        /// Message ids passed to MsgHelper.Send by LevelUp, StartRent and BuyRented. Each data
        /// change runs only inside the callback given with its id.
        /// </summary>
        private const int MsgRoomItemUpdate = 100;
        private const int MsgRoomItemRent = 102;
        private const int MsgRoomItemBuyRent = 103;

        /// <summary>
        /// Marked ES3Serializable, so the Easy Save serializer includes this field.
        /// </summary>
        [ES3Serializable]
        public int locateId;

        /// <summary>
        /// 用来确定房间内道具定位中心点，一般都是取道具位置
        /// 当道具比如足球比赛 或者体育馆 由于特殊性可以几个手工定义下中心点
        /// </summary>
        public  Transform customCenter;

        /// <summary>
        /// Backing field for ItemData. It is read through the ItemData getter, which reports an
        /// error when the field is unset instead of throwing to the caller.
        /// </summary>
        private ItemData _itemData;
        [Serializable]
        public class IsoSortingInfo
        {
            [SerializeField]
            private IsoSpriteSorting otherIso;

            [SerializeField]
            private RoomItem otherItem;

            [SerializeField]
            private NameSorting[] namedItem;

            [Serializable]
            public class NameSorting
            {
                public IsoSpriteSorting other;
                public string[] itemNames;

                /// <summary>
                /// Returns without work when other or gameObject is null. Names that match no child
                /// are skipped, so a partial match still attaches the children that were found.
                /// </summary>
                public void Attach(GameObject gameObject)
                {
                    if (other == null)
                    {
                        return;
                    }

                    if (gameObject == null)
                    {
                        return;
                    }

                    foreach (var objName in itemNames)
                    {
                        var target = gameObject.transform.FindInChild(objName);
                        if (target == null)
                        {
                            continue;
                        }

                        AttachIso(target.gameObject, other);
                    }
                }

                /// <summary>
                /// Reverse of Attach for the same list of names. Missing children are skipped in
                /// the same way.
                /// </summary>
                public void UnAttach(GameObject gameObject)
                {
                    if (other == null)
                    {
                        return;
                    }

                    if (gameObject == null)
                    {
                        return;
                    }

                    foreach (var objName in itemNames)
                    {
                        var target = gameObject.transform.Find(objName);
                        if (target == null)
                        {
                            continue;
                        }

                        UnAttachIso(target.gameObject, other);
                    }
                }
            }
            /// <summary>
            /// Reference comparison with otherItem. ReAttachIsoSorting uses it to find the settings
            /// that depend on one particular item.
            /// </summary>
            public bool HasItemAttach(RoomItem item)
            {
                return item == otherItem;
            }
            /// <summary>
            /// Stops at the first target that applies. For example, when otherItem is set but its
            /// model has no IsoSpriteSorting yet, AttachUnderItem returns false and otherIso is
            /// tried next. Named children are used only when neither of the other two targets
            /// applies.
            /// </summary>
            public void SetItem(RoomItem item)
            {
                if (AttachUnderItem(item))
                {
                    return;
                }
                if (!AttachItemIso(item))
                {
                    AttachByNames(item);
                }
            }

            /// <summary>
            /// Mirrors the priority in SetItem, so the detach reaches the same target as the
            /// earlier attach. This holds only while otherItem and its model are in the same state
            /// as when SetItem ran.
            /// </summary>
            public void RemoveItem(RoomItem item)
            {
                if (UnAttachUnderItem(item))
                {
                    return;
                }
                if (!UnAttachItemIso(item))
                {
                    AttachByNames(item, false);
                }
            }

            /// <summary>
            /// The attach flag chooses Attach or UnAttach on every NameSorting. This path searches
            /// item.ItemGameObject, the spawned model, while the other two paths pass the
            /// RoomItem's own gameObject.
            /// </summary>
            private void AttachByNames(RoomItem item, bool attach = true)
            {
                if (namedItem == null)
                {
                    return;
                }
                foreach (var n in namedItem)
                {
                    if (attach)
                    {
                        n.Attach(item.ItemGameObject);
                    }
                    else
                    {
                        n.UnAttach(item.ItemGameObject);
                    }
                }
            }

            /// <summary>
            /// When the item has its own IsoSpriteSorting (GetComponentInChildren also checks the
            /// object itself), it is handed to the parent through AttachBy. Otherwise every child
            /// renderer takes the parent's sorting layer and order and is registered with the
            /// parent, so it sorts as part of the parent.
            /// </summary>
            public static void AttachIso(GameObject item, IsoSpriteSorting parentIso)
            {
                IsoSpriteSorting iso = item.GetComponentInChildren<IsoSpriteSorting>();
                if (iso)
                {
                    parentIso.AttachBy(iso);
                    return;
                }

                int sortingId = parentIso.SortingLayerId;
                int sortingOrder = parentIso.RendererSortingOrder;
                Renderer[] renderers = item.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    r.sortingLayerID = sortingId;
                    r.sortingOrder = sortingOrder;
                }

                parentIso.AddRenderer(renderers);
            }

            /// <summary>
            /// Undoes AttachIso by the same branch test. In the renderer branch the renderers are
            /// only removed from renderersToSort, and the sorting layer and order set by AttachIso
            /// stay on them.
            /// </summary>
            public static void UnAttachIso(GameObject item, IsoSpriteSorting parentIso)
            {
                IsoSpriteSorting iso = item.GetComponentInChildren<IsoSpriteSorting>();
                if (iso)
                {
                    parentIso.DettachFrom(iso);
                    return;
                }

                Renderer[] renderers = item.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    parentIso.renderersToSort.Remove(r);
                }
            }

            /// <summary>
            /// Returns true when otherIso is assigned and handled the attach, which tells SetItem
            /// to skip the named-children step.
            /// </summary>
            private bool AttachItemIso(RoomItem item)
            {
                if (otherIso)
                {
                    AttachIso(item.gameObject, otherIso);
                    return true;
                }

                return false;
            }
            
            /// <summary>
            /// Succeeds only when otherItem has a spawned model that contains an IsoSpriteSorting.
            /// A false result lets SetItem fall back to otherIso.
            /// </summary>
            private bool AttachUnderItem(RoomItem item)
            {
                if (otherItem != null && otherItem.ItemGameObject)
                {
                    IsoSpriteSorting iso = otherItem.ItemGameObject.GetComponentInChildren<IsoSpriteSorting>();
                    if (iso)
                    {
                        AttachIso(item.gameObject, iso);
                        return true;
                    }
                }

                return false;
            }
            /// <summary>
            /// Same test as AttachUnderItem, so a detach follows the attach path whenever
            /// otherItem's model is unchanged.
            /// </summary>
            private bool UnAttachUnderItem(RoomItem item)
            {
                if (otherItem != null && otherItem.ItemGameObject)
                {
                    IsoSpriteSorting iso = otherItem.ItemGameObject.GetComponentInChildren<IsoSpriteSorting>();
                    if (iso)
                    {
                        UnAttachIso(item.gameObject, iso);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns whether otherIso handled the detach. When it is false, RemoveItem detaches
            /// the named children.
            /// </summary>
            private bool UnAttachItemIso(RoomItem item)
            {
                if (otherIso)
                {
                    UnAttachIso(item.gameObject, otherIso);
                    return true;
                }

                return false;
            }

        }
        /// <summary>
        /// Per-level object layouts. GetLevelSettings substitutes a single default entry when this
        /// array is null or empty.
        /// </summary>
        [SerializeField]
        public ItemLevelSetting[] levelSettings;
        /// <summary>
        /// Re-initialised for whichever object is on show: the spawned model, the grey preview, or
        /// a parking locker.
        /// </summary>
        private SelectedHighlight _highlight;
        /// <summary>
        /// Set at the start of a non-empty SpawnItem and cleared in CompleteSpawn. While it is
        /// true, IsOpTooFast blocks level-up, rent and buy requests.
        /// </summary>
        private bool _isItemSpawning;
        /// <summary>
        /// Shared by all instances. OnSelected unselects the previous holder before taking the
        /// slot, and OnUnSelected clears it only when this item holds it.
        /// </summary>
        public static RoomItem selectedItem;
        /// <summary>
        /// Subscription to rent changes. StartRentTime replaces it, and BuyRented disposes it.
        /// </summary>
        private IDisposable _rentSubscriber;

        /// <summary>
        /// Grey next-level model shown while this item is locked and selected.
        /// </summary>
        private readonly PreviewItem _previewItem = new PreviewItem();

        /// <summary>
        /// Read through ItemConfig and ItemData.Config, so it needs ItemData to be set.
        /// </summary>
        public virtual ItemType ItemType { get { return ItemConfig.itemType; } }
        public Config.ConfigItem.Data ItemConfig { get { return ItemData.Config; } }
        public GameObject ItemGameObject { get; set; }
        public Room Owner { get; set; }
        public event Action<GameObject> NewItemObject;
        public event Action<RoomItem> BuildSpawn;
        public event Action<RoomItem> DestroyOld;
        public virtual bool Unlocked
        {
            get
            {
                return ItemData.Unlocked;
            }
        }
        /// <summary>
        /// State.tableState holds the preset's seat state between ClearOldItem and the next
        /// SetGameObject, so seat data carries over from the old model to the new one.
        /// </summary>
        public RoomItemState State { get; private set; }
        /// <summary>
        /// Taken from the spawned model in SetGameObject. It stays null until a model with a
        /// RoomItemPreset exists, and CanUse, StartUse and the seat callbacks all check for that.
        /// </summary>
        public RoomItemPreset Preset { get; protected set; }

        /// <summary>
        /// 当道具经营道具为空nullItemId存在有时候 道具升级使用本类转换到一个空道具时，道具id会受到影响
        /// </summary>
        public int Id
        {
            get
            {
                return ItemData.Id;
            }
        }

        public virtual ItemData ItemData
        {
            // The exception is thrown and caught in the same place only to log it, together with
            // the transform's hierarchy path, through e.Error. The getter then returns null.
            // Callers that dereference the result, such as ItemType and Id, get a
            // NullReferenceException; CurrLevelSetting tolerates null with ?.
            get
            {
                try
                {
                    if (this._itemData == null)
                    {
                        throw new Exception("获取道具数据错误,未初始化:" + transform.GetHierarchyPath());
                    }
                    return _itemData;
                }
                catch (Exception e)
                {
                    e.Error("道具错误");
                    return null;
                }
            }
            set { _itemData = value; }
        }

        /// <summary>
        /// 某些道具 对应多种等级
        /// </summary>
        public int ItemIconType
        {
            // Maps a few types to the id of another icon. For example, UnderParkingLot reports
            // ParkingOpen and UnderMoneyPot reports MoneyPot11. All other types report their own
            // numeric value.
            get
            {
                if (ItemType == ItemType.ParkingSlot)
                {
                    // Parking lots use the start level's config id as their icon. ParkingSlot is the
                    // fallback when there is no start level.
                    return ItemConfig.StartLevel()?.id ?? (int)ItemType.ParkingSlot;
                }

                if (ItemType == ItemType.UnderParkingLot)
                {
                    return (int)ItemType.ParkingOpen;
                }
                if (ItemType == ItemType.UnderMoneyPot)
                {
                    return (int)ItemType.MoneyPot11;
                }
                return (int)ItemType;
            }
        }

        public bool IsStatic
        {
            get { return ItemType == ItemType.Static; }
        }

        /// <summary>
        /// 只有在生成后调用
        /// </summary>
        public void OnBuildSpawn()
        {
            BuildSpawn?.Invoke(this);
            if (ItemData.InRent())
            {
                StartRentTime();
            }
        }

        public PointerClick Clicker { get; private set; }

        /// <summary>
        /// Creates State, the highlight and the click component before anything else uses them.
        /// GetLevelSettings may store its default single entry here during play.
        /// </summary>
        protected virtual void Awake()
        {
            State = new RoomItemState();
            _highlight = new SelectedHighlight();
            Clicker = gameObject.AddComponent<PointerClick>();
            EnableClickEvent(true);
            foreach (var levelSetting in GetLevelSettings())
            {
                levelSetting.Init(this);
            }

        }

        /// <summary>
        /// Registers with ActorEngine. OnDestroy removes the registration and uses ?. so that it
        /// does nothing when the engine instance is null.
        /// </summary>
        void Start()
        {
            ActorEngine.instance.AddController(this, true);
        }

        void OnDestroy()
        {
            ActorEngine.instance?.RemoveController(this);
        }


        /// <summary>
        /// Awake turns this on once. Passing false removes the OnPointerClick listener from the
        /// PointerClick added in Awake.
        /// </summary>
        public void EnableClickEvent(bool enable)
        {
            if (enable)
                Clicker.clickEvent.AddListener(OnPointerClick);
            else
                Clicker.clickEvent.RemoveListener(OnPointerClick);
        }

        private bool IsSpawningItem()
        {
            return _isItemSpawning;
        }

        public bool Usable { get { return Unlocked; } }

        /// <summary>
        /// Returns false for locked items and for items with no Preset yet, meaning no model has
        /// loaded. Otherwise the preset decides whether userCount users fit.
        /// </summary>
        public bool CanUse(int userCount)
        {
            if (!Usable)
            {
                return false;
            }
            return Preset && Preset.CanIn(userCount);
        }

        /// <summary>
        /// Order matters: the preset state is saved into State before ClearState wipes it, so a
        /// later SetGameObject can restore it. Sorting is detached through CurrLevelSetting, which
        /// follows ItemData.level, so this call matches the model only while the level is the one
        /// the model was built for.
        /// </summary>
        public void ClearOldItem()
        {
            DestroyOld?.Invoke(this);
            if (Preset)
            {
                State.tableState = Preset.SaveState();
                //清除旧床位
                Preset.ClearState();
            }
            if (ItemGameObject)
            {
                foreach (ItemObjectSetting i in this.CurrLevelSetting.Objects)
                {
                    i.iso.RemoveItem(this);
                }
                ItemGameObject.gameObject.SetActive(false);
                ItemGameObject.DestroyInstance();
                ItemGameObject = null;
            }
        }

        /// <summary>
        /// Runs only for an unlocked item that still has a preview instance. It detaches sorting
        /// with the level 1 settings (or the first entry when there is no level 1), the same
        /// settings the preview was loaded with.
        /// </summary>
        private void ClearPreviewItem()
        {
            if (Unlocked && _previewItem.IsValid)
            {
                foreach (ItemObjectSetting i in GetLevelSetting(1).Objects)
                {
                    i.iso.RemoveItem(this);
                }
                _previewItem.item.instance.SetActive(false);
                _previewItem.item.instance.DestroyInstance();
            }
        }

        /// <summary>
        /// Removes any leftover preview and plays smoke. With several objects, one effect plays at
        /// each placer. With a single object, one effect plays at GetCenterPosition.
        /// </summary>
        public void OnLevelUp()
        {
            ClearPreviewItem();
            if (this.CurrLevelSetting.Objects.Length > 1)
            {
                foreach (var i in this.CurrLevelSetting.Objects)
                {
                    PoolManager.instance.SpawnFxs("act_smoke", (Vector3)i.placer.Position);
                }
            }
            else
            {
                var spawnPos = GetCenterPosition();
                PoolManager.instance.SpawnFxs("act_smoke", (Vector3)spawnPos);
            }
        }

        /// <summary>
        /// Priority order: customCenter, then the centre of the model's Collider2D bounds, then the
        /// default placer position of the current level. An item with no model and no customCenter
        /// therefore centres on its placer.
        /// </summary>
        private Vector2 GetCenterPosition()
        {

            if (customCenter==null)
            {
                if (ItemGameObject)
                {
                    var collider = ItemGameObject.GetComponent<Collider2D>();
                    if (collider)
                    {
                        return collider.bounds.center;
                    }

                }

                return CurrLevelSetting.DefaultObject.placer.Position;
            }

            return customCenter.position;
        }

        /// <summary>
        /// Runs SetItem again only for settings whose otherItem is the given item. For example,
        /// when that item spawns a new model with its own IsoSpriteSorting, this item's renderers
        /// move under that model.
        /// </summary>
        public void ReAttachIsoSorting(RoomItem item)
        {
            foreach (var i in CurrLevelSetting.Objects)
            {
                if (i.iso.HasItemAttach(item))
                {
                    i.iso.SetItem(this);
                }
            }
        }

        /// <summary>
        /// Attaches every object of the current level, then gives every IsoSpriteSorting under this
        /// transform the item's transform through SetScaleTransform. That includes spawned models,
        /// because they are parented under this transform.
        /// </summary>
        public void AttachIsoSorting()
        {
            foreach (var i in CurrLevelSetting.Objects)
            {
                i.iso.SetItem(this);
            }

            var isoEle = GetComponentsInChildren<IsoSpriteSorting>();
            foreach (var i in isoEle)
            {
                i.SetScaleTransform(transform);
            }
        }

        /// <summary>
        /// True for exactly six types: spacecraft, treadmill, largeOrgan, BarberChair,
        /// RoomBroadcast and karaoke.
        /// </summary>
        private bool UsableItemType()
        {
            switch (ItemType)
            {
                case ItemType.spacecraft:
                case ItemType.treadmill:
                case ItemType.largeOrgan:
                case ItemType.BarberChair:
                case ItemType.RoomBroadcast:
                case ItemType.karaoke: return true;
                default: return false;
            }
        }

        /// <summary>
        /// A null object, which SpawnItem reports for an empty asset path, is ignored. Sorting is
        /// attached only after the room has finished building. The seat state saved by ClearOldItem
        /// is loaded back before the level override is applied. The event and the Owner
        /// notification come last, so listeners see a finished Preset.
        /// </summary>
        private void SetGameObject(GameObject newGameObject)
        {
            if (newGameObject == null)
            {
                return;
            }
            ItemGameObject = newGameObject;
            _highlight.Init(newGameObject);
            if (IsSelected)
            {
                _highlight.Selected = true;
            }

            if (Owner.HasBuiltCompleted)
            {
                AttachIsoSorting();
            }

            Preset = newGameObject.GetComponentInChildren<RoomItemPreset>();
            // When the model has no preset, State.tableState is kept and waits for a later model.
            if (Preset != null)
            {
                if (State.tableState != null)
                {
                    Preset.LoadState(State.tableState);
                    State.tableState = null;
                }

                OverridePreset(CurrLevelSetting);
            }
            NewItemObject?.Invoke(newGameObject);
            Owner.OnItemGameObjectSpawned(this);
        }

        /// <summary>
        /// Two modes. When presetOverrideInfo has a preset, seats are edited field by field and the
        /// method returns there. Otherwise, when presetOverride is set, whole enter, place and
        /// useLocalPos values are copied from the seat with the same index.
        /// </summary>
        private void OverridePreset(ItemLevelSetting setting)
        {
            var po = setting.presetOverrideInfo;
            if (po!=null && po.preset)
            {
                var overridePreset = po.preset;
                foreach (var seat in Preset.seats)
                {
                    // With overrideAllByOne, every seat takes the template seat with index 0. For
                    // example, three seats all get seat 0's enter point. Seats with no matching
                    // template are left alone.
                    var overrideSeat = overridePreset.FindSeatOfIndex(po.overrideAllByOne?0:seat.index);
                    if (overrideSeat!=null)
                    {
                        if (po.overrideEnter)
                        {
                            // A template point stored as local is first turned into world space
                            // through this item's transform. It is then turned into the target
                            // seat table's local space when the seat uses local positions.
                            Vector2 pos = overrideSeat.useLocalPos ? (Vector2)transform.TransformPoint(overrideSeat.enter.position) : overrideSeat.enter.position;
                            if (seat.useLocalPos)
                            {
                                seat.enter.position = seat.Table.LocalPos(pos);
                            }
                            else
                            {
                                seat.enter.position = pos;
                            }
                            if (po.overrideDir)
                            {
                                seat.enter.direction = overrideSeat.enter.direction;
                            }
                        }

                        // Like the enter block, this block checks seat.useLocalPos.
                        if (setting.presetOverrideInfo.overridePlace)
                        {
                            Vector2 pos = overrideSeat.useLocalPos ? (Vector2)transform.TransformPoint(overrideSeat.place.position) : overrideSeat.place.position;
                            if (seat.useLocalPos)
                            {
                                seat.place.position = seat.Table.LocalPos(pos);
                            }
                            else
                            {
                                seat.place.position = pos;
                            }
                            if (po.overrideDir)
                            {
                                seat.place.direction = overrideSeat.place.direction;
                            }
                        }
                    }
                }

                return;
            }
            //预设模板
            var presetOverride = setting.presetOverride;
            if (presetOverride)
            {
                foreach (var seat in Preset.seats)
                {
                    // Seats with no index match in the template keep their current values.
                    Seat match = presetOverride.seats.FirstOrDefault(s => s.index == seat.index);
                    if (match!=null)
                    {
                        seat.enter = match.enter;
                        seat.place = match.place;
                        seat.useLocalPos = match.useLocalPos;
                    }
                }
            }
        }


        /// <summary>
        /// The highlight follows the show flag, so hiding the preview also clears the highlight.
        /// </summary>
        private void ShowPreviewItem(bool show)
        {
            _highlight.Selected = show;
            if (show)
            {
                _previewItem.Show();
            }
            else
            {
                _previewItem.Hide();
            }
        }

        private void HighlightSelect(GameObject target)
        {
            _highlight.Init(target);
            _highlight.Selected = true;
        }

        /// <summary>
        /// Locked items get a grey preview of the next level. It is loaded on first selection and
        /// shown again afterwards. Unlocked items are only highlighted. Parking slots leave this
        /// path and focus on a locker instead.
        /// </summary>
        public void OnSelected()
        {
            if (selectedItem!=null)
            {
                selectedItem.OnUnSelected();
            }
            selectedItem = this;

            if (ItemType == ItemType.ParkingSlot)
            {
                SelectParkingSlot();
                return;
            }

            var spawnPos = GetCenterPosition();
            //道具用灰色预览
            if (!Unlocked)
            {
                if (_previewItem.IsValid)
                {
                    ShowPreviewItem(IsSelected);
                }
                else
                {
                  // The preview level comes from the next level's config. Hide and Show use it to
                  // decide whether the preview is drawn translucent.
                  var nextLevel= ItemConfig.Next();
                  _previewItem.level = nextLevel.level;
                  if (_previewItem.item.instance)
                  {
                      ShowPreviewItem(IsSelected);
                  }
                  else
                  {
                     
                      // A load starts only when StartSpawn reports true. The completion callback
                      // reads IsSelected at that later time, so if another item was selected while
                      // the preview was loading, the preview is hidden instead of shown.
                      if (_previewItem.item.StartSpawn())//加载中
                      {
                          SpawnItem(nextLevel.path, nextLevel.level, previewItem =>
                          {
                              HighlightSelect(previewItem);
                              _previewItem.item.OnSpawnComplete(previewItem);
                              //attach iso
                              AttachIsoSorting();

                              ShowPreviewItem(IsSelected);
                          });
                        }
                  }
                }
            }
            else
            {
                _highlight.Selected = true;
            }

            // Uses the position computed before any asynchronous load. For a locked item without a
            // model, this falls back to customCenter or the placer position.
            CameraFocusOnItem(spawnPos);
        }

        /// <summary>
        /// 获取停车位的最后一个停车位
        /// </summary>
        public void SelectParkingSlot()
        {
            // Assumes Owner is a RoomParking. The highlight and focus go to the locker object of
            // the spot returned by FindLast, not to this item's model.
            var parkingCarSpot = ((RoomParking) Owner).FindLast().locker;

            Vector3 spawnPos = parkingCarSpot.transform.position;
                
            HighlightSelect(parkingCarSpot);

            CameraFocusOnItem(spawnPos);
        }

        /// <summary>
        /// A focusSizeOverride of zero or less leaves the camera's orthographic size unchanged.
        /// Only the focus position moves.
        /// </summary>
        public void CameraFocusOnItem(Vector2 focusPosition)
        {
            var focusSizeOverride = CurrLevelSetting.focusSizeOverride;
            if (focusSizeOverride>0)
            {
                Singleton<CameraController>.instance.SetFocusOrthographicSize(focusSizeOverride);
            }
            Singleton<CameraController>.instance.FocusOn(focusPosition, false);
        }

        /// <summary>
        /// Does nothing unless this item is the current selection. For locked items, hiding the
        /// preview also clears the highlight, so the early return skips nothing.
        /// </summary>
        public void OnUnSelected()
        {
            if (IsSelected )
            {
                Singleton<CameraController>.instance.FreeLook();
                selectedItem = null;

                if (!Unlocked)
                {
                    ShowPreviewItem(false);
                    return;
                }

                _highlight.Selected = false;
            }
        }

        /// <summary>
        /// False for door1 and door2 only. Every other type returns true.
        /// </summary>
        private bool NeedPosSnap2Pose()
        {
            return ItemType switch
            {
                ItemType.door1 => false,
                ItemType.door2 => false,
                _ => true
            };
        }

        /// <summary>
        /// Takes the first empty seat the preset reports. It logs an error and returns false when
        /// there is no preset or no free seat.
        /// </summary>
        public bool StartUse(UseRoomItem user)
        {
            if (Preset == null)
            {
                Dbg.ErrorO(this, $"无法使用道具,房间:{Owner}");
                return false;
            }
            var seat = Preset.FindEmptySeat();
            if (seat == null)
            {
                Dbg.ErrorO(this, $"位置未找到,房间:{Owner}");
                return false;
            }
            user.SeatInTable(seat);
            return true;
        }

        //結束使用道具
        public void EndUse(GameObject user)
        {
            if (Preset)
            {
                Preset.Leave(user);
            }
        }

        /// <summary>
        /// 道具用户开始使用时,其使用的动画的起始
        /// </summary>
        public virtual void OnItemUseActionStart(GameObject user)
        {
            if (Preset)
            {
                Preset.FindMySeat(user)?.SitDown(user);
            }
            Owner.OnItemUseStart(this, user);
        }

        public virtual void OnItemUseActionEnd(GameObject user)
        {
            Owner.OnItemUseEnd(this, user);
        }
        /// <summary>
        /// 角色完全脱离道具的姿势结束
        /// </summary>
        public void OnItemPoseEnd(GameObject user)
        {
            if (Preset)
            {
                Preset.FindMySeat(user)?.StandUp(user);
            }
        }

        #region 显示管理

        /// <summary>
        /// Advances the highlight each update tick.
        /// </summary>
        protected override void OnUpdate(float deltaTime)
        {
            _highlight.Update();
        }

        #endregion

        #region 道具生成&创建

        /// <summary>
        /// The default entry is written back only while the application is playing, so calls
        /// outside play mode leave the serialized field empty and build a new default each time.
        /// </summary>
        private ItemLevelSetting[] GetLevelSettings()
        {
            var ret = levelSettings;
            if (levelSettings == null || levelSettings.Length == 0)
            {
                ret = new ItemLevelSetting[1] {new ItemLevelSetting()};
                if (UnityEngine.Application.isPlaying)
                {
                    levelSettings = ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses level 1 when ItemData is null.
        /// </summary>
        private ItemLevelSetting CurrLevelSetting
        {
            get
            {
                return GetLevelSetting(ItemData?.level ?? 1);
            }
        }

        /// <summary>
        /// Falls back to the first array entry when no entry matches. For example, with entries for
        /// levels 1 and 3, asking for level 2 returns whichever entry is first.
        /// </summary>
        private ItemLevelSetting GetLevelSetting(int level)
        {
            var l = GetLevelSettings();
            foreach (ItemLevelSetting i in l)
            {
                if (i.level == level)
                {
                    return i;
                }
            }
            return l[0];
        }

        /// <summary>
        /// The fullAssetPath flag is taken from the level's default object placer.
        /// </summary>
        public string GetAssetPath(string res, int level)
        {
            return GetAssetPath(res, level, GetLevelSetting(level).DefaultObject.placer.fullAssetPath);
        }
        private string GetAssetPath(string res, int level, bool fullPath)
        {
            return fullPath ? AssetHelper.RoomItemPrefabFull(res) : AssetHelper.RoomItemPrefab(res, level);
        }
        /// <summary>
        /// With useDir, the direction name is appended after an underscore. For example, a base
        /// path P and a direction named X give "P_X".
        /// </summary>
        private string GetAssetPath(RoomItemPlacer placer, string res, int level)
        {
            var assetPath = GetAssetPath(res, level, placer.fullAssetPath);
            var ret = assetPath;
            if (placer.useDir)
            {
                ret = assetPath + "_" + Direction.GetData(placer.dir).name;
            }
            return ret;
        }
        /// <summary>
        /// 根据资源加载道具
        /// </summary>
        private async void SpawnItem(string assetPath, int level, Action<GameObject> onSpawn = null)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                Observable.NextFrame().Subscribe(_ =>
                {
                    onSpawn?.Invoke(null);
                });
                return;
            }
            var settings = GetLevelSetting(level).Objects;
            _isItemSpawning = true;
            void CompleteSpawn(GameObject go)
            {
                onSpawn?.Invoke(go);
                _isItemSpawning = false;
            }
            //生成物品
            var cout = settings.Length;
            Transform parent;
            if (cout > 1)
            {
                var itemGameObject = new GameObject(name);//为了摆设
                parent = itemGameObject.transform;
                parent.SetParent(transform, false);
                var tasks = new Task[cout];
                for (int i = 0; i < cout; i++)
                {
                    // Declared inside the loop, so each completion lambda keeps its own setting
                    // and placer.
                    var everyItem = settings[i];
                    var place = everyItem.placer;
                    var path = GetAssetPath(place, assetPath, level);
                    AsyncOperationHandle handle = AssetManager.instance.InstantiateAsync(path, parent, o =>
                    {
                        SetTransform(o, place);
                        everyItem.Current = o;
                    });
                    tasks[i] = handle.Task;
                    Owner.AddLoadingItem(ref handle);
                }
                await Task.WhenAll(tasks);
                CompleteSpawn(itemGameObject);
            }
            else
            {
                // A single object is instantiated directly under this transform, and its own
                // completion callback finishes the spawn.
                parent = transform;
                var everyItem = settings[0];
                var place = everyItem.placer;
                var path = GetAssetPath(place, assetPath, level);
                AsyncOperationHandle handle = AssetManager.instance.InstantiateAsync(path, o =>
                {
                    SetTransform(o, place);
                    everyItem.Current = o;
                    CompleteSpawn(o);//完成后
                }, Vector2.zero, Quaternion.identity, parent);
                Owner.AddLoadingItem(ref handle);
            }
        }

        /// <summary>
        /// The position is local to the parent: the container in the multi-object case, or this
        /// transform otherwise.
        /// </summary>
        private void SetTransform(GameObject go, RoomItemPlacer rip)
        {
            go.transform.localPosition = rip.LocalPosition;
            if (rip.mirror)
            {
                go.transform.localScale = Utility.SetNew(go.transform.localScale, -1);
            }
        }

        /// <summary>
        /// ItemData is set first so that the ItemData-based lookups during the spawn work. A locked
        /// config calls onSpawn at once with no model. Otherwise SetGameObject runs before onSpawn.
        /// </summary>
        public void SetItemDataAndSpawn(ItemData itemData, Action<RoomItem> onSpawn = null)
        {
            ItemData = itemData;
            var cfg = itemData.Config;
            if (!cfg.Unlocked)
            {
                onSpawn?.Invoke(this);
                return;
            }
            SpawnItem(cfg.path, itemData.level, go =>
            {
                SetGameObject(go);
                onSpawn?.Invoke(this);
            });
        }

        #endregion

        #region UI 交互

        /// <summary>
        /// Active only when GameFeatures.ClickGameItem is set. Clicking the item that is already
        /// selected skips OnSelected but still opens the room UI.
        /// </summary>
        private void OnPointerClick(PointerEventData a)
        {
            if (GameFeatures.ClickGameItem)
            {
                Singleton<SoundManager>.instance.PlayClickSfx();
                if (selectedItem != this)
                {
                    OnSelected();
                }

                Owner.OpenUIRoomWithService(room =>
                {
                });
            }
        }

        public bool IsSelected
        {
            get { return selectedItem == this; }
        }

        #endregion

        /// <summary>
        /// Static items and items without data compare as equal to each other and before all
        /// others. The rest compare by key = type + costType * 10000, minus 10000000 when unlocked.
        /// For example, type 5 with cost type 2 gives 20005, or -9979995 when unlocked, so unlocked
        /// items come first as long as the keys stay below 10000000.
        /// </summary>
        public int CompareTo(RoomItem other)
        {
            //事件是空地类型
            if ((IsStatic || ItemData == null) && (other.IsStatic || other.ItemData == null))
            {
                return 0;
            }
            if (IsStatic || ItemData == null)
            {
                return -1;
            }
            if (other.IsStatic || other.ItemData == null)
            {
                return 1;
            }

            var costType = (int) ItemData.Config.costType * 10000;
            var costType2 = (int) other.ItemData.Config.costType * 10000;
            var a = (int)ItemType + costType;
            var a1 = Unlocked ? a - 10000000 : a;
            var b = (int)other.ItemType + costType2;
            var b1 = other.Unlocked ? b - 10000000 : b;
            return a1 - b1;
        }

        /// <summary>
        /// Casts the argument and uses the typed comparison.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((RoomItem) obj);
        }

        /// <summary>
        /// Shows the "TooFast" toast and returns true while a spawn is in progress.
        /// </summary>
        public bool IsOpTooFast()
        {
            if (IsSpawningItem())
            {
                UITool.ShowUIStringToast("TooFast", true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A true result means the request was sent, not that the level changed. The level changes
        /// in the message callback, between the Owner's before and after hooks. TryLevelUp
        /// returning false gives false, and an HException is shown as a toast and also gives false.
        /// </summary>
        public bool LevelUp(Action<MsgData> complete)
        {
            try
            {
                //加载中的话 不处理
                if (IsOpTooFast())
                {
                    return false;
                }
                if (ItemData.TryLevelUp(out var cfg))
                {
                    MsgHelper.Send(MsgRoomItemUpdate, (MsgData msg) =>
                    {
                        Owner.OnBeforeItemLevelUp(this);
                        ItemData.LevelUp(cfg);
                        Owner.OnAfterItemLevelUp(this);
                        Singleton<SoundManager>.instance.PlaySfx("Sfx_LevelUp");
                        complete?.Invoke(msg);
                    });
                    return true;
                }
                return false;
            }
            catch (HException e)
            {
                e.Warning("道具升级");
                UITool.ShowToastException(e);
                return false;
            }

        }

        public bool TryRent()
        {
            return TryRent(out var _);
        }
        /// <summary>
        /// Returns false for soft failures: spawning in progress, item not rentable, or not enough
        /// power. Missing data or missing next-level config throw localized exceptions instead. The
        /// power check uses the difference between the two levels; for example, a next level
        /// costing 5 over a current 3 needs 2.
        /// </summary>
        private bool TryRent(out ConfigItem.Data nextItemConfig)
        {
            nextItemConfig = null;
            if (IsOpTooFast())
            {
                return false;
            }
            var itemData = ItemData;
            if (itemData == null)
            {
                throw LocalizationManager.NewException("DataError");
            }
            if (!itemData.Rentable)
            {
                return false;
            }
            if (!itemData.Config.HasNextLevel)
            {
                throw LocalizationManager.NewException("NextLevelNotFound");
            }
            nextItemConfig = Config.ConfigItem.FindNextLevel(itemData.id);
            if (nextItemConfig == null)
            {
                Dbg.ErrorT(this, "道具租聘,下级配置未找到: " + itemData.Config.nextLevelId);
                throw LocalizationManager.NewException("ConfigError");
            }

            if (!DataHelper.EnoughPower(nextItemConfig.powerCost- itemData.Config.powerCost, true))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// nextItem is found by TryRent before sending and is captured for OnRent in the reply
        /// callback.
        /// </summary>
        public bool StartRent(Action<MsgData> complete)
        {
            try
            {
                if (TryRent(out var nextItem))
                {
                    MsgHelper.Send(MsgRoomItemRent, msg =>
                    {
                        OnRent(nextItem);
                        complete?.Invoke(msg);
                    });
                    return true;
                }
                return false;
            }
            catch (HException e)
            {
                e.Warning("道具租聘");
                UITool.ShowToastException(e);
                return false;
            }

        }

        /// <summary>
        /// Only applies to items that are in rent. The price is GetLevelUpCost for the previous
        /// level's config, in that config's cost type. Missing data or missing previous config
        /// throw, and not enough currency returns false.
        /// </summary>
        public bool TryBuyRentedItem(ItemData itemData, out ConfigItem.Data prevConfig)
        {
            prevConfig = null;
            if (itemData == null)
            {
                throw LocalizationManager.NewException("DataError");
            }
            if (!itemData.InRent())
            {
                return false;
            }

            prevConfig = itemData.Config.PrevLevel;
            if (prevConfig == null)
            {
                throw LocalizationManager.NewException("ConfigError");
            }

            if (!DataHelper.EnoughCost(prevConfig.costType, itemData.GetLevelUpCost(prevConfig), true))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Calls the before and after hooks with no data change between them, so the Owner rebuilds
        /// for data the rent expiry has already changed.
        /// </summary>
        private void OnRentReturn()
        {
            UITool.ShowUIStringToast("Rent/ItemReturn", true);
            Owner.OnBeforeItemLevelUp(this);
            Owner.OnAfterItemLevelUp(this);
        }

        /// <summary>
        /// The rent data and its watcher change between the Owner's before and after hooks, so the
        /// Owner sees both the old state and the new one.
        /// </summary>
        private void OnRent(ConfigItem.Data config)
        {
            Owner.OnBeforeItemLevelUp(this);
            ItemData.Rent(config);
            StartRentTime();
            Owner.OnAfterItemLevelUp(this);
            Singleton<SoundManager>.instance.PlaySfx("Sfx_LevelUp");
            UITool.ShowUIStringToast("Rent/Success", true);
        }

        /// <summary>
        /// Disposes any earlier subscription first, so at most one watcher exists. Each rent change
        /// that leaves the item out of rent triggers OnRentReturn.
        /// </summary>
        private void StartRentTime()
        {
            _rentSubscriber?.Dispose();
            _rentSubscriber = ItemData.rent.OnChange.Subscribe(data =>
            {
                if (!ItemData.InRent())
                {
                    OnRentReturn();
                }
            });
        }
        /// <summary>
        /// The subscription is disposed before BuyRentedItem, so a rent change made by the purchase
        /// cannot reach OnRentReturn.
        /// </summary>
        public bool BuyRented(Action<MsgData> complete)
        {
            try
            {
                if (TryBuyRentedItem(ItemData, out var prevConfig))
                {
                    MsgHelper.Send(MsgRoomItemBuyRent, msg =>
                    {
                        _rentSubscriber?.Dispose();
                        ItemData.BuyRentedItem();
                        complete?.Invoke(msg);
                    });
                    return true;
                }
                return false;
            }
            catch (HException e)
            {
                e.Warning("购买租赁道具");
                UITool.ShowToastException(e);
                return false;
            }

        }
        /// <summary>
        /// Only previews of level 1 or lower are drawn translucent: Show sets alpha 0.6 and Hide
        /// restores 1. Higher-level previews are shown fully opaque.
        /// </summary>
        private class PreviewItem
        {
            public int level;
            private const float ZeroToOneAlpha = 0.6f;

            public bool IsValid
            {
                // Tests the loaded instance, so a preview that is still loading counts as not
                // valid.
                get { return this.item.instance != null; }
            }
            /// <summary>
            /// 生成的的灰色道具
            /// </summary>
            public readonly AsyncSpawnObject<GameObject> item = new AsyncSpawnObject<GameObject>();


            /// <summary>
            /// Changes only the alpha of every SpriteRenderer under the instance. Other renderer
            /// types keep their colour.
            /// </summary>
            private void SetAlpha(float alpha)
            {
                var spriteRenderers = item.instance.GetComponentsInChildren<SpriteRenderer>();
                foreach (var sr in spriteRenderers)
                {
                    var color = sr.color;
                    color.a = alpha;
                    sr.color = color;
                }
            }
            public void Hide()
            {
                if (!IsValid)
                {
                    return;
                }

                if (level <= 1)
                {
                    SetAlpha(1.0f);
                }
                item.instance.SetActive(false);
            }

            public void Show()
            {
                if (!IsValid)
                {
                    return;
                }
                if (level <= 1)
                {
                    SetAlpha(ZeroToOneAlpha);
                }
                item.instance.SetActive(true);
            }
        }
    }
}
