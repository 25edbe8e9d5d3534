/*
 * Tracks one UI screen's controller and lifecycle status, and performs the open, close, hide and
 * destroy steps that UIManager sequences. Status moves from BeginOpen to Opened through the
 * controller's open callback, and from BeginClose to Closed or Destroy through its close callback.
 * When the controller is gone, these steps finish at once. Focus is a reactive flag that changes
 * only when its value differs, so the controller hears each change once.
 */
namespace GameCode.UI
{
    using System;
    using Core;
    using UniRx;
    using UnityEngine;

    public class UIMetadata : IDictListEntry, IDictListEntry<int>
    {
        public string name;
        public float openTime;
        public UIController controller;
        public string group;
        public int order;

        public readonly ReactiveProperty<UIStatus> status;
        int _openTimes;

        [NonSerialized] public BoolReactiveProperty isFocus;

        /// <summary>
        /// Unity's object check makes this false once the controller or its object is destroyed,
        /// and GameObject is read only after the controller passes.
        /// </summary>
        public bool Alive => controller && GameObject;

        public GameObject GameObject => controller.gameObject;

        /// <summary>
        /// Gives the key that UIManager uses to find entries by name.
        /// </summary>
        public int DictKey => name.GetHashCode();
        
        public override string ToString()
        {
            return name ?? "";
        }

        #region 状态值

        /// <summary>
        /// UI是否完全激活
        /// </summary>
        public bool IsOpen => IsActive() && IsOpenStatus;

        /// <summary>
        /// 状态值为打开的相关状态
        /// </summary>
        public bool IsOpenStatus => status.Value >= UIStatus.BeginOpen && status.Value <= UIStatus.Opened;

        /// <summary>
        /// 打开动画完成后则返回true
        /// </summary>
        public bool Opened => IsActive() && status.Value >= UIStatus.Opened;

        /// <summary>
        /// 是否第一次打开UI,用于过场动画等
        /// </summary>
        public bool FirstOpen => _openTimes == 1;


        /// <summary>
        /// 界面是否获取焦点,最新打开的界面才有获取焦点,包括NoFocus
        /// </summary>
        public bool IsFocus
        {
            get => isFocus.Value && IsOpen;
            set => isFocus.Value = value;
        }

        bool IsActive()
        {
            return Alive && GameObject.activeSelf;
        }

        #endregion

        public UIMetadata()
        {
            status = new ReactiveProperty<UIStatus>();
            isFocus = new BoolReactiveProperty();
        }

        public void BeginOpen()
        {
            // Counts every open, including reopens of a cached screen, and FirstOpen relies on
            // this count.
            _openTimes++;
            openTime = Time.time;
            status.Value = UIStatus.BeginOpen;
        }

        public void EndOpen()
        {
            if (Alive)
            {
                GameObject.SetActive(true);
                // Status reaches Opened only when the controller invokes the callback passed here.
                controller._OnOpen(OnOpened);
            }
            else OnOpened();
        }

        public bool OnSpawn()
        {
            // Checked after an asynchronous load. A Suspended, Closed or Destroy status set in the
            // meantime is applied to the new object, and any status other than BeginOpen returns
            // false.
            switch (status.Value)
            {
                case UIStatus.BeginOpen:
                    return true;
                case UIStatus.Suspended:
                    GameObject.SetActive(false);
                    break;
                case UIStatus.Closed:
                    OnClosed(false);
                    break;
                case UIStatus.Destroy:
                    Destroy();
                    break;
            }

            return false;
        }

        void OnOpened()
        {
            status.Value = UIStatus.Opened;
        }

        public void Close(bool destroy = false, Action onClosed = null)
        {
            // Set first so that a reopen can see the close is still in progress.
            status.Value = UIStatus.BeginClose;
            if (Alive)
            {
                controller._OnClose(destroy, () => OnClosed(destroy, onClosed));
            }
            else OnClosed(destroy, onClosed);
        }

        void OnClosed(bool destroy, Action onClosed = null)
        {
            // Drops focus before hiding or destroying, so the controller hears the change while it
            // is still alive.
            Focus(false);
            if (destroy) Destroy();
            else
            {
                if (Alive) GameObject.SetActive(false);
                status.Value = UIStatus.Closed;
            }

            onClosed?.Invoke();
        }

        public void Focus(bool focus)
        {
            // Does nothing when the value is the same, so controllers never get duplicate focus
            // calls.
            if (isFocus.Value == focus) return;
            isFocus.Value = focus;
            if (Alive) controller._OnFocus(focus);
        }

        public void Destroy()
        {
            if (Alive)
            {
                controller._OnDestroy();
                controller.gameObject.DestroyInstance();
            }
            // Sets the Destroy status even when nothing was alive.
            status.Value = UIStatus.Destroy;
        }

        public void SetController(UIController ctrl)
        {
            controller = ctrl;
            // Links both ways so the controller can reach its entry.
            ctrl.SetMetaData(this);
        }

        /// <summary>
        /// 设置界面的可见性
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (visible)
            {
                // Only a suspended screen comes back, and it returns as Opened.
                if (status.Value != UIStatus.Suspended) return;
                if (Alive) GameObject.SetActive(true);
                status.Value = UIStatus.Opened;
            }
            else
            {
                // Screens that are not fully open are not suspended.
                if (!IsOpen) return;
                if (Alive) GameObject.SetActive(false);
                status.Value = UIStatus.Suspended;
            }
        }
    }
}
