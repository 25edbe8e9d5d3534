/*
 * Keeps every UI screen as a UIMetadata entry found by the hash of its name. Screens are opened by
 * reusing a cached entry or by loading a controller prefab asynchronously, and closed by hiding or
 * destroying them. Typed calls turn a controller type into a name through UILocation. After each
 * open or close, entries are sorted by canvas sorting order and open time, only the first open
 * entry gets focus, and Event fires so that waiters such as InvokeOnly can check again. The
 * manager also drives the per-frame update of each alive controller from the game loop.
 */
namespace GameCode.UI
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using Core;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// UI管理
    /// </summary>
    public class UIManager : GameSystem<UIManager>, IGameLooper
    {
        private UILocation _location;

        /// <summary>
        /// Entries are looked up by name hash through Find and iterated in display order through
        /// list, which UpdateUIOrders sorts.
        /// </summary>
        DictList<UIMetadata> Collection { get; set; }

        /// <summary>
        /// 静默模式,无视UI
        /// </summary>
        public bool Silent { get; set; }

        public SafeEvent<UIMetadata> Event { get; private set; }

        #region 系统接口

        protected override void OnAwake()
        {
            _location = new UILocation();
            Collection = new DictList<UIMetadata>(32);
            Event = new SafeEvent<UIMetadata>();
            // Registers as a looper so that OnUpdate runs each frame; on destroy the manager is
            // removed before all screens are destroyed.
            Game.instance.AddLooper(this);
        }

        protected override void _OnDestroy()
        {
            if (Game.instance) Game.instance.RemoveLooper(this);
            DestroyAll();
        }

        #endregion

        #region 查询

        /// <summary>
        /// 覆盖UI页面,注意:不具有传递特性
        /// </summary>
        public void OverwriteLocation<T>(string location)
        {
            // The override applies only to the exact type T and replaces any name already cached
            // for it.
            _location.SetLocation<T>(location);
        }

        /// <summary>
        /// 检查界面是否处于顶层
        /// </summary>
        public bool IsFocusOn<T>() where T : UIController
        {
            var ctrl = FindCtrl<T>();
            // Returns false when no controller exists for T.
            return ctrl && ctrl.Metadata.isFocus.Value;
        }

        /// <summary>
        /// 界面是否处于开启状态
        /// </summary>
        public bool IsOpen<T>() where T : UIController
        {
            var ctrl = FindCtrl<T>();
            return ctrl && ctrl.IsOpen;
        }

        /// <summary>
        /// 找到界面控制器
        /// </summary>
        public T FindCtrl<T>() where T : UIController
        {
            // The cast throws if the entry under that name holds a controller of another type, for
            // example when two types are mapped to one name.
            return (T) FindCtrl(_location.GetLocation<T>());
        }

        /// <summary>
        /// 找到界面控制器
        /// </summary>
        public UIController FindCtrl(string uName)
        {
            // Returns null when no entry has that name.
            return FindUI(uName)?.controller;
        }

        /// <summary>
        /// 通过类名查找UI控制器
        /// </summary>
        public UIController FindCtrlOfTypeName(string typeName)
        {
            // Scans all entries in a line, skipping ones whose controller is gone; the first match
            // by short class name wins.
            foreach (var metadata in Collection)
                if (metadata.Alive && metadata.controller.GetType().Name == typeName)
                    return metadata.controller;
            return null;
        }

        /// <summary>
        /// 找到界面元数据
        /// </summary>
        UIMetadata FindUI(string uName)
        {
            // Matches entries through their DictKey, which is the hash of the name.
            return Collection.Find(uName.GetHashCode());
        }

        #endregion


        #region 打开

        /// <summary>
        /// 打开界面(异步)
        /// </summary>
        /// <param name="uName">界面名称,一般与控制器名称相同,可以通过SetLocation设置更灵活的名称</param>
        /// <param name="complete">打开后的回调</param>
        public void OpenUI(string uName, Action<UIMetadata> complete = null)
        {
            OpenUI(new UIOpenData()
            {
                name =uName,afterOpen = complete 
            });
        }

        /// <summary>
        /// 打开界面(异步)
        /// </summary>
        public void OpenUI<T>(Action<UIMetadata> complete = null) where T : UIController
        {
            OpenUI(_location.GetLocation<T>(), complete);
        }

        public async Task<T> OpenUIAsync<T>() where T : UIController
        {

            var data = await OpenUI(new UIOpenData()
            {
                name = _location.GetLocation<T>()
            });
            // OpenUI yields null in silent mode or after a failure.
            return (T)data.controller;
        }

        public void OpenCtrl<T>(Action<T> complete = null) where T : UIController
        {
            // Adapts the metadata callback into a callback typed on the controller.
            OpenUI<T>(info => { complete?.Invoke((T) info.controller); });
        }

        public async Task<UIMetadata> OpenUI(UIOpenData data)
        {
            // In silent mode nothing opens, and neither afterOpen nor onEnd runs.
            if (Silent) return null;
            try
            {
                // 先尝试获取
                var metadata = FindUI(data.name);
                // A reopen during the close animation ends that close first, so its callbacks run
                // before the open; a destroying close takes the entry away and a new one is made.
                if (metadata != null && metadata.status.Value == UIStatus.BeginClose && metadata.Alive)
                {
                    metadata.controller.anim.Finish();
                    metadata = FindUI(data.name);
                }
                if (metadata != null)
                {
                    // A cached entry is reused: its open count, open time and status are updated
                    // without loading anything.
                    metadata.BeginOpen();
                }
                else
                {
                    // 创建元数据
                    metadata = new UIMetadata {name = data.name};
                    // The entry is marked BeginOpen and added before the await, so a close or
                    // another open during loading finds it.
                    metadata.BeginOpen();
                    Collection.Add(metadata);
                    // 获取界面控制器
                    var address = AssetHelper.UIController(data.Address);
                    try
                    {
                        var go = await Session.WithSession(AssetManager.instance.InstantiateAsync(address));
                        metadata.SetController(go.GetComponentInChildren<UIController>());
                    }
                    catch
                    {
                        // A failed load removes the entry and rethrows to the outer handler, which
                        // logs the error, runs onEnd and returns null.
                        Collection.Remove(metadata);
                        throw;
                    }
                }

                // OnSpawn returns false if the status changed while loading, for example because a
                // close arrived. The open steps are then skipped, but onEnd still runs.
                if (metadata.OnSpawn())
                {
                    metadata.EndOpen();
                    // afterOpen runs after EndOpen has started the controller's open and before
                    // focus is recomputed.
                    data.afterOpen?.Invoke(metadata);
                    UpdateUIOrders();
                    Event.Invoke(metadata);
                }

                // onEnd runs after afterOpen on success, and also on failure.
                data.onEnd?.Invoke();
                return metadata;
            }
            catch (Exception e)
            {
                e.Error("OpenUI");
                data.onEnd?.Invoke();
                return null;
            }
        }

        /// <summary>
        /// 同时打开几个页面
        /// </summary>
        public async Task OpenUIs(params UIOpenData[] data)
        {
            // All opens start before any of them is awaited, so their loads overlap.
            var tasks = new Task[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                tasks[i] = OpenUI(data[i]);
            }

            await Task.WhenAll(tasks);
            foreach (var task in tasks)
            {
                task.Dispose();
            }
        }

        #endregion

        #region 关闭

        void CloseUI(UICloseData data)
        {
            var metadata = FindUI(data.name);
            // An unknown name is logged rather than thrown.
            if (metadata != null)
                CloseUI(metadata, data.destroy, data.onClosed);
            else
                Dbg.ErrorT(this, "CloseUINotFound:" + data.name);
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="metadata">界面元数据</param>
        /// <param name="destroy">true表示删除缓存,false表示仅隐藏</param>
        /// <param name="onClosed">关闭后的回调</param>
        void CloseUI(UIMetadata metadata, bool destroy = false, Action onClosed = null)
        {
             // The callback runs when the controller finishes closing, or at once when the
             // controller is gone; only then is the entry removed and the order recomputed.
             metadata.Close(destroy, () =>
             {
                 // The entry is removed only on destroy, so hidden screens stay cached for a fast
                 // reopen.
                 if (destroy) Collection.Remove(metadata);
                 UpdateUIOrders();
                 Event.Invoke(metadata);
                 onClosed?.Invoke();
             });
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="controller">控制器名称</param>
        /// <param name="destroy">true表示删除缓存,false表示仅隐藏</param>
        /// <param name="onClosed">关闭后的回调</param>
        public void CloseUI(string controller, bool destroy = false, Action onClosed = null)
        {
            CloseUI(new UICloseData()
            {
                name = controller,
                destroy = destroy,
                onClosed = onClosed
            });
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="destroy">true表示删除缓存,false表示仅隐藏</param>
        /// <param name="onClosed">关闭后的回调</param>
        public void CloseUI(UIController controller, bool destroy = false, Action onClosed = null)
        {
            CloseUI(controller.uiName, destroy, onClosed);
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="destroy">true表示删除缓存,false表示仅隐藏</param>
        /// <param name="onClosed">关闭后的回调</param>
        public void CloseUI<T>(bool destroy = false, Action onClosed = null) where T : UIController
        {
            CloseUI(_location.GetLocation<T>(), destroy, onClosed);
        }

        /// <summary>
        /// 删除所有界面
        /// </summary>
        private void DestroyAll()
        {
            // Destroys every entry from a copy of the list and then clears the collection; no
            // close callbacks or events fire.
            foreach (var metadata in Collection.list.ToArray())
            {
                metadata.Destroy();
            }

            Collection.Clear();
        }

        /// <summary>
        /// 关闭一个组的界面
        /// </summary>
        public void CloseByGroup(string group, bool destroy = false)
        {
            // Iterates a copy because a destroying close can remove entries from the list in its
            // callback.
            foreach (var metadata in Collection.list.ToArray())
            {
                // The group match ignores case, and a null group matches only another null group.
                if (String.Equals(metadata.group, group, StringComparison.OrdinalIgnoreCase))
                    CloseUI(metadata, destroy);
            }
        }

        #endregion

        #region 单例界面

        /// <summary>
        /// 检查当前界面除了指定界面外全部静默了
        /// </summary>
        public bool IsOnly(string uiName)
        {
            // 弹窗也算界面,需要全部静默
            var find = false;
            foreach (var metadata in Collection.list)
            {
                // Counts only entries whose status lies in the open range, whether or not their
                // object is active.
                if (metadata == null || !metadata.IsOpenStatus) continue;
                if (metadata.name != uiName) return false;
                find = true;
            }

            // Also returns false when nothing is open, including when the named screen itself is
            // closed.
            return find;
        }

        /// <summary>
        /// 检查当前界面除了指定界面外全部静默了,然后执行复合操作
        /// </summary>
        public void InvokeOnly(string uiName, Action action, object target = null)
        {
            if (IsOnly(uiName))
            {
                action?.Invoke();
                return;
            }

            // The handler is keyed by target, or by the action itself when no target is given, and
            // it marks itself dead after its action runs once.
            var t = target ?? action;
            // Checks again on every open or close event until the named screen is the only open
            // one.
            Event.Add(t, metadata =>
            {
                if (IsOnly(uiName))
                {
                    action?.Invoke();
                    Event.MarkDead(t);
                }
            });
        }

        #endregion
        #region 状态

        /// <summary>
        /// 更新界面层级,确保持续最久的界面是顶层的
        /// </summary>
        void UpdateUIOrders()
        {
            // Higher sorting order comes first, and ties put the later-opened screen first; any
            // pair involving a dead controller compares as equal.
            Collection.list.Sort((u1, u2) =>
            {
                if (u1.Alive && u2.Alive)
                {
                    var c1 = u1.controller.canvas.sortingOrder;
                    var c2 = u2.controller.canvas.sortingOrder;
                    return c1 != c2 ? c2 - c1 : (int) (Math.Sign(u2.openTime - u1.openTime));
                }

                return 0;
            });
            var top = false;
            var count = Collection.list.Count;
            for (var i = 0; i < count; i++)
            {
                var metadata = Collection.list[i];
                // order becomes the sorted index, with 0 at the top.
                metadata.order = i;
                if (metadata.IsOpen)
                {
                    // Only the first open entry in sorted order gets focus and every other open
                    // entry loses it; entries that are not open are left as they are.
                    if (top) metadata.Focus(false);
                    else
                    {
                        top = true;
                        metadata.Focus(true);
                    }
                }
            }
        }

        /// <summary>
        /// 设置所有界面的可见性
        /// </summary>
        public void SetAllVisible(bool visible)
        {
            foreach (var metadata in Collection.list)
            {
                // Only suspended screens are shown again and only open ones are suspended; all
                // other screens are unchanged.
                metadata.SetVisible(visible);
            }
        }

        #endregion
        #region update

        public bool IsUpdate => true;
        public bool IsFixedUpdate => false;
        public bool IsLateUpdate => false;

        public void OnUpdate(float deltaTime)
        {
            // An index loop that re-reads Count each pass is used, so changes to the list during
            // controller updates do not throw as a foreach would.
            for (var i = 0; i < Collection.list.Count; i++) {
                var metadata = Collection.list[i];
                // Ticks only alive controllers that opt in through IsUpdate, whether or not they
                // are open.
                if (metadata.Alive && metadata.controller.IsUpdate) metadata.controller.OnUpdate(deltaTime);
            }
        }

        public void OnFixedUpdate(float deltaTime)
        {
            // Do nothing
        }

        public void OnLateUpdate(float deltaTime)
        {
            // Do nothing
        }

        #endregion
    }
}
