/*
 * Drives the tutorial overlay: a dimming blocker image, pooled cut-out masks that mark where to
 * tap, a pointer-finger clicker, and a dialogue box that slides in beside a speaking 3D model on
 * the left or right. Mask and clicker methods turn world positions into screen positions, fade the
 * blocker dark and spawn a mask; hiding fades the blocker to clear and returns the masks to the
 * pool. A click on the guide circle is forwarded by a raycast to the real UI element underneath,
 * and the callback's result decides whether the clicker hides. A flag set while the dialogue box
 * slides stops dialogue clicks from advancing the guide step mid-animation.
 */
using System;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UINovice : UIController<UINovice>
    {
        [Header("对话框，聊天框")]
        public GameObject dialoguePanel;
        public Text dialogueContent;
        [Header("模型")]
        public UIModel3D leftNpc;
        public UIModel3D rightNpc;
        [Header("遮罩")]
        public Sprite circle;
        public Sprite rectangle;
        public UIListItemRectTransformPool guideMaskPool;
        public RectTransform guideClicker;
        /// <summary>
        /// Alpha of the black blocker used when SetBlockerColor is given no colour.
        /// </summary>
        public float darkAlpha = 0.75f;
        public Image blocker;

        protected override void OnAwake()
        {
            guideMaskPool.Init(4);
            // Reused by every raycast in ExecuteEvent; RaycastAll empties it before filling it.
            _raycastResults = new List<RaycastResult>(8);
            // This child is the box that StartDialogue and EndDialogue slide; if the path is
            // missing, Find returns null and the GetComponent call throws.
            _dialogBox = dialoguePanel.transform.Find("Rect/Panel").GetComponent<RectTransform>();
        }

        public AsyncGameObject guider;
        private RectTransform _dialogBox;
        private GameObject _guider;
        private GameObject _guest;
        private List<RaycastResult> _raycastResults;

        private void Start()
        {
            ActiveBlockClick(false);
            // _guider stays null until the async instantiation succeeds, so SetGuiderSpeaker hands
            // the left model whatever _guider holds at that moment.
            guider.Instantiate().OnSuccess(o => { _guider = o; });
        }

        /// <summary>
        /// 可以点击屏幕空白的区域，空白区域屏蔽了点击事件
        /// </summary>
        /// <param name="active"></param>
        public void ActiveBlockClick(bool active)
        {
            // includeInactive is true so the button can still be found after it has been hidden.
            blocker.GetComponentInChildren<Button>(true).gameObject.SetActive(active);
        }

        public override bool IsUpdate => true;

        public override void OnUpdate(float deltaTime)
        {
            leftNpc.UpdateModel();
            rightNpc.UpdateModel();
        }

        /// <summary>
        /// Tweens on the dialogue box and the blocker are killed so no tween or its callback
        /// touches destroyed objects; the guest is released only if one was set.
        /// </summary>
        private void OnDestroy()
        {
            leftNpc.Destroy();
            rightNpc.Destroy();
            _dialogBox.DOKill();

            guider.Destroy();
            if (_guest) Tools.ReleaseInstance(_guest);
            blocker.DOKill();
        }

        public void SetGuest(GameObject guest)
        {
            _guest = guest;
        }

        private void SetModelPosY(float y)
        {
            // Moves the container of the left model's renderer; only y changes, and the anchored x
            // is kept.
            var rt =  leftNpc.renderer.transform.parent.GetComponent<RectTransform>();
            var pos = rt.anchoredPosition;
            pos.y = y;
            rt.anchoredPosition = pos;
        }

        private void SetGuiderSpeaker()
        {
            leftNpc.Show(_guider);
            rightNpc.Show(false);
            // Text sits at x = 34 while the left guider speaks and at -34 while the right guest
            // speaks.
            dialogueContent.rectTransform.anchoredPosition =
                dialogueContent.rectTransform.anchoredPosition.Set(34, null);
        }

        private void SetGuestSpeaker()
        {
            rightNpc.Show(_guest);
            leftNpc.Show(false);
            dialogueContent.rectTransform.anchoredPosition =
                dialogueContent.rectTransform.anchoredPosition.Set(-34, null);
        }

        public void ShowGuideClickerWorldPosition(Vector2 worldPos)
        {
            SetGuideClickerWorldPosition(worldPos);
        }

        /// <summary>
        /// A null colour means black at darkAlpha (0.75 by default). With fade, the target's RGB is
        /// applied at once and only alpha tweens over 0.5 s. Example: from clear (0,0,0,0) to the
        /// default, the colour becomes black at alpha 0 and then fades to 0.75.
        /// </summary>
        private void SetBlockerColor(Color? color = null, bool fade = false)
        {
            if (!color.HasValue)
            {
                var tmp = Color.black;
                tmp.a = darkAlpha;
                color = tmp;
            }
            // The running fade is killed before the equality check, so a fade stopped halfway
            // toward the same colour is restarted from where it stopped.
            blocker.DOKill();
            if (blocker.color == color) return;
            if (fade)
            {
                var c = color.Value;
                c.a = blocker.color.a;
                blocker.color = c;
                blocker.DOFade(color.Value.a, 0.5f);
            }
            else
            {
                blocker.color = color.Value;
            }

        }

        public  void EnableBlocker(bool value)
        {
            blocker.gameObject.SetActiveIf(value);
        }

        public void ShowGuideMaskScreenPosition(Vector2 screenPos, GuideMaskShape shape = GuideMaskShape.Round)
        {
            // With no size given, the mask is 150 by 150.
            ShowGuideMaskScreenPosition(screenPos, shape, new Vector2(150, 150));
        }

        public void ShowGuideMaskWorldPosition(Vector2 worldPos, GuideMaskShape shape, Vector2 size)
        {
            // The Vector3 screen point is narrowed to a Vector2, dropping depth.
            var screenPos = CameraController.instance.Camera.WorldToScreenPoint(worldPos);
            ShowGuideMaskScreenPosition(screenPos, shape, size);
        }

        /// <summary>
        /// Each call spawns one more mask, so several can show at once until ClearGuideMasks
        /// returns them all. Round uses size.x for both sides, so (200, 80) gives a 200 by 200
        /// circle; Square uses a sliced sprite at the full size. Any other shape keeps whatever
        /// sprite the pooled item already had.
        /// </summary>
        public void ShowGuideMaskScreenPosition(Vector2 screenPos, GuideMaskShape shape, Vector2 size)
        {
            SetBlockerColor(fade: true);
            var guideMask = guideMaskPool.SpawnItem();
            guideMask.position = screenPos;
            var image = guideMask.GetComponent<Image>();
            switch (shape)
            {
                case GuideMaskShape.Round:
                    image.sprite = circle;
                    image.type = Image.Type.Simple;
                    guideMask.sizeDelta = new Vector2(size.x, size.x);
                    break;
                case GuideMaskShape.Square:
                    image.sprite = rectangle;
                    image.type = Image.Type.Sliced;
                    image.fillCenter = true;
                    guideMask.sizeDelta = size;
                    break;
            }
            guideMask.gameObject.SetActive(true);
        }

        public void ShowGuideClickerPosition(Vector2 screenPos)
        {
            // The clicker always gets a round 150 by 150 mask at the same screen point.
            ShowGuideMaskScreenPosition(screenPos, GuideMaskShape.Round);
            guideClicker.position = screenPos;
            guideClicker.gameObject.SetActive(true);
        }

        public void SetGuideClickerWorldPosition(Vector2 worldPos)
        {
            var screenPos = RectTransformUtility.WorldToScreenPoint(CameraController.instance.Camera, worldPos);
            ShowGuideClickerPosition(screenPos);
        }

        /// <summary>
        /// Fades the blocker out rather than cutting it, then hides the finger and returns every
        /// mask to the pool.
        /// </summary>
        public void HideGuideClicker()
        {
            SetBlockerColor(Color.clear, true);
            guideClicker.gameObject.SetActive(false);
            ClearGuideMasks();
        }

        public void ShowHighlightArea(Vector2 center, Vector2 size)
        {
            ShowGuideMaskScreenPosition(center, GuideMaskShape.Square, size);
        }

        public void HideHighlightArea()
        {
            // Any fade still running from SetBlockerColor is killed before the colour is set
            // instantly, so it cannot repaint the blocker afterwards.
            blocker.DOKill();
            // The guide clicker is left as it is; only HideGuideClicker hides it.
            blocker.color = Color.clear;
            ClearGuideMasks();
        }

        public void SetPointerFingerScale(Vector2 scale)
        {
            // Requires a child named Finger under the clicker.
            var finger = guideClicker.transform.Find("Finger");
            finger.localScale = scale;
        }

        public void ClearGuideMasks()
        {
            guideMaskPool.Clear();
        }

        /// <summary>
        /// Masks are cleared only when a GuideMask task is current; with none, a blocker click does
        /// nothing.
        /// </summary>
        public void OnClickBlocker()
        {
            var current = AI.Tasks.Guide.GuideMask.Current;
            if (current != null)
            {
                current.OnClicked();
                ClearGuideMasks();
            }
        }

        /// <summary>
        /// Must be set before the guide circle can be clicked; returning true means the click was
        /// consumed.
        /// </summary>
        public Func<BaseEventData, bool> onGuideCircleClick;

        public void OnClickGuideCircle(BaseEventData eventData)
        {
            if (onGuideCircleClick(eventData))
            {
                HideGuideClicker();
            }
        }

        /// <summary>
        /// eventData must be a PointerEventData, or the cast throws. Every object under the pointer
        /// except the pressed one gets the click in raycast order, stopping at the first that
        /// handles it.
        /// </summary>
        public bool ExecuteEvent(BaseEventData eventData, GuideClickType gct, string targetName)
        {
            var pointerEventData = (PointerEventData)eventData;
            EventSystem.current.RaycastAll(pointerEventData, _raycastResults);
            foreach (var rr in _raycastResults)
            {
                //  忽略指针静止时的结果
                if (rr.gameObject == pointerEventData.pointerPress)
                    continue;
                if (ExecuteEvent(rr.gameObject, gct, pointerEventData, targetName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Any tries Button, EventTrigger and PointerClick with the non-short-circuit |, so all
        /// three run. An object under a Button that also has an EventTrigger receives both clicks;
        /// Toggle is not part of Any.
        /// </summary>
        public bool ExecuteEvent(GameObject go, GuideClickType gct, PointerEventData eventData, string targetName)
        {
            var handled = false;
            if (gct == GuideClickType.Any)
            {
                //  点击Unity内置组件
                return handled | ExecuteEvent(go, GuideClickType.Button, eventData, targetName)
                          | ExecuteEvent(go, GuideClickType.EventTrigger, eventData, targetName)
                          | ExecuteEvent(go, GuideClickType.PointerClick, eventData, targetName);
            }

            // A null or empty targetName matches every object; otherwise the hit object's own name
            // must match exactly, even though Button and Toggle are searched on its parents.
            if (!string.IsNullOrEmpty(targetName) && targetName != go.name)
            {
                return false;
            }

            switch (gct)
            {
                case GuideClickType.Button:
                {
                    // Searching the parents means a hit on a child such as the button's label
                    // still clicks the button; EventTrigger and PointerClick must sit on the hit
                    // object itself.
                    var button = go.GetComponentInParent<Button>();
                    if (!button) return false;
                    button.OnPointerClick(eventData);
                    handled = true;
                }
                    break;
                case GuideClickType.Toggle:
                {
                    var toggle = go.GetComponentInParent<Toggle>();
                    if (!toggle) break;
                    UITool.SetToggle(toggle, true, true);
                    handled = true;
                }
                    break;
                case GuideClickType.EventTrigger:
                {
                    var trigger = go.GetComponent<EventTrigger>();
                    if (!trigger) break;
                    trigger.OnPointerClick(eventData);
                    handled = true;
                }
                    break;
                case GuideClickType.PointerClick:
                {
                    var pc = go.GetComponent<PointerClick>();
                    if (!pc) break;
                    pc.clickEvent.Invoke(eventData);
                    handled = true;
                }
                    break;
            }

            return handled;
        }

        #region Dialogue

        public void StartDialogue()
        {
            // A running slide tween is completed, running its cleanup, and the flag cleared, so
            // clicks are not blocked forever.
            if (_dialogBoxTween)
            {
                _dialogBox.DOKill(true);
                _dialogBoxTween = false;
            }

            // Sliding in happens only while the panel is inactive: the box moves from y -456 to
            // -200 over 0.6 s and the blocker goes to black at alpha 0.3. If EndDialogue's
            // slide-out is running, completing it above hides the panel, so this branch then
            // slides it back in.
            if (!dialoguePanel.activeSelf)
            {
                SetBlockerColor(new Color(0, 0, 0, 0.3f), true);
                dialoguePanel.SetActive(true);
                _dialogBox.anchoredPosition = new Vector2(0, -456);
                
                _dialogBoxTween = true;
                _dialogBox.DOAnchorPosY(-200, 0.6f).onComplete = () => _dialogBoxTween = false;
            }
        }
        
        public void EndDialogue()
        {
            SetBlockerColor(Color.clear, true);
            // Set before the tween starts, so OnClickDialogue ignores clicks during the slide-out.
            _dialogBoxTween = true;
            // Panel and models are hidden only after the 0.3s slide-out. StartDialogue completes
            // a running tween, so this cleanup still runs.
            _dialogBox.DOAnchorPosY(-456, 0.3f).onComplete += () =>
            {
                _dialogBoxTween = false;
                dialoguePanel.SetActive(false);
                leftNpc.Show(false);
                rightNpc.Show(false);
            };
        }

        public void SetDialogue(Config.ConfigGuide.Data config)
        {
            // The side is chosen by the config flag: guest on the right, guider on the left.
            if (config.IsGuestDialog)
            {
                SetGuestSpeaker();
            }
            else
            {
                SetGuiderSpeaker();
            }
            dialogueContent.text = config.content;
        }

        /// <summary>
        /// True while the dialogue box is sliding in or out; the tween callbacks and StartDialogue
        /// clear it.
        /// </summary>
        bool _dialogBoxTween  = false;

        private bool IsDialogueEnd()
        {
            return !_dialogBoxTween;
        }

        public void OnClickDialogue()
        {
            // Advances only when no slide is running and a guide system is active.
            if (IsDialogueEnd() && GuideSystem.current != null)
            {
                GuideSystem.current.NextStep();
            }
        }

        #endregion

        public void PlayGreatFx()
        {
            SoundManager.instance.PlaySfxAsync("Sfx_Great");
            var fx = PoolManager.instance.SpawnFx("great");
            // Passing false keeps the effect's local position and scale relative to the canvas's
            // fx child.
            fx.transform.SetParent(canvas.transform.Find("fx").transform, false);
        }
    }
}
