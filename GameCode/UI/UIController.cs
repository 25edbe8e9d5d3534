/*
 * Provides the shared base for UI panels: a generic static front end and a MonoBehaviour that
 * manages a panel's lifecycle and its open and close animation. The generic class finds, opens and
 * closes the single panel of type T through the UIManager singleton. The manager is expected to
 * call SetMetaData, then _OnOpen, _OnFocus, _OnClose or _OnDestroy, and these call the virtual
 * hooks that subclasses override. closeDisposable is created at the start of each open and
 * disposed when the close animation ends or the panel is destroyed, so subscriptions a subclass
 * adds in OnOpen live exactly as long as that open.
 */
using System;
using System.Linq.Expressions;
using Core;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    /// <summary>
    /// T is the concrete panel type itself, so the static members of each subclass work on that
    /// subclass's own panel.
    /// </summary>
    public abstract class UIController<T> : UIController where T : UIController<T>
    {
        /// <summary>
        /// Asks the UIManager for the live controller of type T; IsUIOpen treats a null result as
        /// closed.
        /// </summary>
        public static T Instance => Singleton<UIManager>.Instance.FindCtrl<T>();

        public static bool IsUIOpen
        {
            get
            {
                var ins = Instance;
                if (ins == null)
                {
                    return false;
                }
                return ins.IsOpen;
            }
        }
        
        /// <summary>
        /// The callback receives the typed panel, so callers can configure it, as the toy and store
        /// screens do.
        /// </summary>
        public static void OpenUI(Action<T> complete = null)
        {
            Singleton<UIManager>.instance.OpenCtrl(complete);
        }


        public static void CloseUI(bool destroy = false, Action onClosed = null)
        {
            Singleton<UIManager>.instance.CloseUI<T>(destroy, onClosed);
        }
    }

    public abstract class UIController : MonoBehaviour
    {

        public string uiName;

        [NonSerialized] public Canvas canvas;

        [SerializeField] public Animation anim;

        /// <summary>
        /// Runs the popup and close animation: the panel scales from 0.3 to 1 over 0.3 seconds, and
        /// the blocker image fades between alpha 0 and 0.8.
        /// </summary>
        [System.Serializable]
        public class Animation
        {
            public bool enable = true;

            public bool useFade = true;

            /// <summary>
            /// Set to false while a scale tween runs and to true when it completes or is killed in
            /// OnDestroy; Finish and OnDestroy use it to skip work when nothing is running.
            /// </summary>
            [NonSerialized] public bool tweenCompleted;

            [SerializeField] private Transform panel;

            [SerializeField] private Image blocker;

            private const float StartAlpha = 0f;

            private const float EndAlpha = 0.8f;

            private const float StartScale = 0.3f;

            private const float Duration = 0.3f;


            /// <summary>
            /// Puts the panel in its closed pose (scale 0.3, blocker transparent) before the first
            /// Popup. An unassigned panel is looked up as the child "Panel", and an unassigned
            /// blocker as "Blocker".
            /// </summary>
            public void Init(Transform transform)
            {
                if (!enable)
                {
                    return;
                }

                panel = panel == null ? transform.Find("Panel") : panel;
                panel.localScale = new Vector3(StartScale, StartScale, 1);
                if (useFade)
                {
                    blocker = blocker == null ? Utility.GetComponent<Image>(transform, "Blocker") : blocker;
                    if (blocker)
                    {
                        blocker.SetAlpha(StartAlpha);
                    }
                }
            }

            /// <summary>
            /// Returns true when disabled, after running the callback at once; otherwise returns
            /// false and runs the callback when the scale tween completes.
            /// </summary>
            public bool Popup(Action onOpened = null)
            {
                if (!enable)
                {
                    onOpened?.Invoke();
                    return true;
                }

                if (useFade)
                {
                    if (blocker)
                    {
                        blocker.SetAlpha(StartAlpha);
                        blocker.DOFade(EndAlpha, Duration);
                    }
                }

                tweenCompleted = false;
                // Kills any running tween first, so reopening during a close restarts from scale
                // 0.3 instead of fighting the close tween.
                panel.DOKill();
                panel.localScale = new Vector3(StartScale, StartScale, 1);
                panel.DOScale(1, Duration).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    tweenCompleted = true;
                    onOpened?.Invoke();
                });
                return false;
            }

            public bool Close(Action onClosed = null)
            {
                if (!enable)
                {
                    onClosed?.Invoke();
                    return true;
                }

                if (useFade)
                {
                    if (blocker)
                    {
                        blocker.DOFade(StartAlpha, Duration);
                    }
                }

                tweenCompleted = false;
                // The InBack ease pulls the panel slightly outward before it shrinks; onClosed
                // runs only once the tween completes.
                panel.DOScale(StartScale, Duration).SetEase(Ease.InBack).OnComplete(() =>
                {
                    tweenCompleted = true;
                    onClosed?.Invoke();
                });
                return false;
            }

            /// <summary>
            /// Ends a running close at once: its tweens jump to their end and its callback runs now.
            /// </summary>
            public void Finish()
            {
                if (tweenCompleted || !enable) return;
                if (useFade && blocker) blocker.DOKill(true);
                if (panel) panel.DOKill(true);
            }

            /// <summary>
            /// Kills the tweens without completing them, so pending open or close callbacks never
            /// run for a destroyed panel.
            /// </summary>
            public void OnDestroy()
            {
                if (!tweenCompleted)
                {
                    if (panel)
                    {
                        panel.DOKill();
                    }

                    if (useFade)
                    {
                        if (blocker)
                        {
                            blocker.DOKill();
                        }
                    }

                    tweenCompleted = true;
                }
            }
        }

        public bool overrideCanvasScaler = true;

        public UIMetadata Metadata { get; set; }

        public bool IsOpen => Metadata.IsOpen;

        public bool Opened => Metadata.Opened;

        public bool FirstOpen => Metadata.FirstOpen;

        /// <summary>
        /// Reads the current value of Metadata's observable status; SetMetaData must have run
        /// first, as for IsOpen, Opened and FirstOpen.
        /// </summary>
        public UIStatus Status => Metadata.status.Value;

        public CompositeDisposable closeDisposable;

        public CompositeDisposable focusDisposable;

        /// <summary>
        /// By default a panel gets per-frame OnUpdate calls only while open; subclasses can
        /// override this.
        /// </summary>
        public virtual bool IsUpdate => IsOpen;

        /// <summary>
        /// Init runs before anything can call Popup, so the first popup starts from the closed
        /// pose. DontDestroyOnLoad keeps the panel across scene loads, and OnAwake runs last so
        /// subclasses see canvas already set.
        /// </summary>
        private void Awake()
        {
            anim.Init(transform);
            canvas = GetComponentInChildren<Canvas>();
            AdjustCanvasScaler();
            GameObject.DontDestroyOnLoad(gameObject);
            OnAwake();
        }

        private void AdjustCanvasScaler()
        {
            if (!overrideCanvasScaler)
            {
                return;
            }
            CanvasScaler scaler = GetComponentInChildren<CanvasScaler>();
            if (scaler)
            {
                // 根据比例来确定Match值
                scaler.matchWidthOrHeight = GetCorrectedMatchRatio();

            }
        }

        /// <summary>
        /// Picks the CanvasScaler match from the width/height ratio: 0.7 or more gives 1 (match
        /// height), 0.4 or less gives 0 (match width), and values between use ratio/0.5625 - 0.5.
        /// For example, 1080x1920 gives 0.5625, so 1 - 0.5 = 0.5, and a ratio of 0.6 gives about
        /// 0.567.
        /// </summary>
        protected float GetCorrectedMatchRatio()
        {
            float match = 0.5f;
            float comparison = 0.5625f;
            float screenRatio = (float) Screen.width / Screen.height;
            if (screenRatio >= 0.7f)
            {
                match = 1f;
            }
            else if (screenRatio <= 0.4f)
            {
                match = 0f;
            }
            else
            {
                match = Mathf.Clamp01(screenRatio / comparison - 0.5f);
            }
            return match;
        }


        /// <summary>
        /// Each call adds a new subscription to status that is not disposed here, so OnState fires
        /// for every status change of this metadata.
        /// </summary>
        public void SetMetaData(UIMetadata metadata)
        {
            Metadata = metadata;
            Metadata.status.Subscribe(OnState);
        }

        public virtual void OnUpdate(float deltaTime)
        {
        }


        protected virtual void OnState(UIStatus status)
        {
        }

        /// <summary>
        /// A fresh closeDisposable is created before OnOpen so subclasses can attach subscriptions
        /// to it. An exception in OnOpen is logged and the popup still runs, and onComplete runs
        /// once the popup animation ends.
        /// </summary>
        public void _OnOpen(Action onComplete)
        {
            closeDisposable = new CompositeDisposable();
            try
            {
                OnOpen();
            }
            catch (Exception e)
            {
                Utility.Error(e, "OnOpen:" + name);
            }
            SendMessage("OnUIOpen", SendMessageOptions.DontRequireReceiver);
            anim.Popup(() =>
            {
                try
                {
                    onComplete?.Invoke();
                }
                catch (Exception e)
                {
                    Utility.Error(e, "OnPopup:" + name);
                }
            });
        }

        public void _OnClose(bool destroy, Action onComplete)
        {
            // All close work waits for the close animation. Subscriptions are disposed first, then
            // the OnUIClose message, OnClose and onComplete run in that order; an exception skips
            // the remaining steps and is logged.
            anim.Close(() =>
            {
                try
                {
                    closeDisposable?.Dispose();
                    SendMessage("OnUIClose", destroy, SendMessageOptions.DontRequireReceiver);
                        
                    OnClose(destroy);
                    onComplete?.Invoke();
                }
                catch (Exception e)
                {
                    Utility.Error(e, "OnUIClose:" + name);
                }
            });
        }

        /// <summary>
        /// Unlike _OnClose, this runs at once without animation and always reports destroy = true
        /// to both the message receivers and OnClose.
        /// </summary>
        public void _OnDestroy()
        {
            anim.OnDestroy();
            focusDisposable?.Dispose();
            closeDisposable?.Dispose();
            
            SendMessage("OnUIClose", true, SendMessageOptions.DontRequireReceiver);
            OnClose(true);
        }

        /// <summary>
        /// Losing focus drops the subscriptions made for the focused state; gaining it starts a new
        /// container before OnFocus runs, so OnFocus(true) can add to it.
        /// </summary>
        public void _OnFocus(bool focus)
        {
            if (!focus)
            {
                focusDisposable?.Dispose();
            }
            else
            {
                focusDisposable = new CompositeDisposable();
            }

            OnFocus(focus);
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnOpen()
        {
        }

        protected virtual void OnClose(bool destroy)
        {
        }

        protected virtual void OnFocus(bool focus)
        {
        }

        public virtual void Close()
        {
            Singleton<UIManager>.instance.CloseUI(this);
        }

        public void Destroy()
        {
            Singleton<UIManager>.instance.CloseUI(this, true);
        }

        /// <summary>
        /// Runs action once, the first time status equals stat, and then ends the subscription.
        /// </summary>
        public void SubscribeStatus(UIStatus stat, Action action)
        {
            var disposer = new UniRxDisposer();
            var done = false;
            disposer.disposable = Metadata.status.Subscribe(status =>
            {
                if (!done && status == stat)
                {
                    done = true;
                    action?.Invoke();
                    disposer.disposable?.Dispose();
                }

            });
            // If the status already matched during Subscribe (a reactive property emits its
            // current value on subscribe), disposer.disposable was still unassigned inside the
            // callback. The subscription is therefore disposed here.
            if (done)
            {
                disposer.disposable?.Dispose();
            }
        }
    }
}
