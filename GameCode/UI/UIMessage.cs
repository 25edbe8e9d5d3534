/*
 * Shows a reusable dialog with one OK button, OK and No buttons, or a video button, and switches
 * the prefab layout through two UIStateHelper components: the one on this GameObject picks Single,
 * Double or Video, while type2State picks normal or payment content. Static Show methods open the
 * dialog through OpenUI and configure it in the open callback, and the private As methods store
 * the button handlers and pick the layout. A button click runs its stored handler and then closes
 * the dialog, so the same instance can be shown again with new text and handlers.
 */
namespace GameCode.UI
{
    using System;
    using Config;
    using Core;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.Localization;
    using UnityEngine.Localization.Components;
    using UnityEngine.UI;

    public class UIMessage : UIController<UIMessage>
    {
        /// <summary>
        /// State names used by UIStateHelper; they must match the state names configured on the
        /// prefab.
        /// </summary>
        const string Normal = "Type1";
        const string Pay = "Type2";
        const string Single = "Single";
        const string Double = "Double";
        const string Video = "Video";
        /// <summary>
        /// Found in OnAwake with GetComponent, so the UIStateHelper must sit on the same GameObject
        /// as this controller.
        /// </summary>
        UIStateHelper _state;
        public Text title;

        [SerializeField] 
        public Button okButton;
        
        [SerializeField] 
        private Button noButton;

        [SerializeField] 
        private Button videoButton;

        [SerializeField] 
        public Text message;

        [SerializeField] 
        private GameObject costAsset;

        [SerializeField] 
        private UIStateHelper type2State;

        [SerializeField] 
        private Text itemText;

        /// <summary>
        /// A button whose handler is null still closes the dialog, because the click uses a
        /// null-conditional invoke before Close.
        /// </summary>
        private event Action OnOk, OnNo;

        protected override void OnAwake()
        {
            _state = GetComponent<UIStateHelper>();
            okButton.onClick.AddListener(() =>
            {
                OnOk?.Invoke();
                // Every button callback runs before Close, so callbacks can still read the dialog.
                Close();
            });
            noButton.onClick.AddListener(() =>
            {
                OnNo?.Invoke();
                Close();
            });
            videoButton.onClick.AddListener(() =>
            {
                OnVideo?.Invoke();
                Close();
            });
        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(bool destroy)
        {
            // Empties the text so a reused dialog does not briefly show the previous message
            // before the next one is set.
            SetMessage(null);
            // OnVideo is cleared on close because AsVideo adds with +=, and handlers would
            // otherwise pile up across reuses. OnOk and OnNo are replaced on each show instead.
            OnVideo = null;
        }

        public void SetMessage(string msg)
        {
            message.text = msg;
        }

        public void SetTitle(string text)
        {
            // The localizer is disabled so it cannot overwrite the title text set here.
            title.GetComponent<LocalizeStringEvent>().enabled = false;
            title.text = text;
        }

        public void SetTitle(string table, string key)
        {
            title.GetComponent<LocalizeStringEvent>().enabled = false;
            UITool.SetLocalizedString(title, table, key);
        }

        public void SetOkButtonTitle(string text)
        {
            // GetComponentInChildren also checks the button's own GameObject, so the first Text
            // found there or below gets the new caption.
            okButton.GetComponentInChildren<Text>().text = text;
        }

        public void SetNoButtonTitle(string text)
        {
            noButton.GetComponentInChildren<Text>().text = text;
        }

        public void AsNormal()
        {
            type2State.SetState(Normal);
        }

        public void AsPayment()
        {
            type2State.SetState(Pay);
        }

        public void AsPaymentMessage(PlayerItemType rewardType, float value, string msg)
        {
            // Only type2State changes here, and the Single or Double button layout is left as it
            // is. AsNormal resets this content state, so a payment layout chosen in an onOpen
            // callback stays only in the overloads that call onOpen after AsNormal.
            AsPayment();
            costAsset.SetPrice(rewardType, value);
            itemText.text = msg;
        }

        public void AsPaymentMessage(PlayerItemType rewardType, float value, string table, string key)
        {
            AsPayment();
            costAsset.SetPrice(rewardType, value);
            UITool.SetLocalizedString(itemText, table, key);
        }

        private event Action OnVideo;

        public void AsVideo(Action action)
        {
            // Unlike OnOk and OnNo, handlers are added here rather than replaced. Each call
            // appends to OnVideo, and one click runs all stored handlers once before closing.
            _state.SetState(Video);
            OnVideo += action;
        }

        private void AsSingle()
        {
            _state.SetState(Single);
        }

        private void AsSingle(Action onOk)
        {
            // OnNo is not touched here, so any handler set by an earlier double dialog stays
            // stored, although the Single layout is shown.
            OnOk = onOk;
            AsSingle();
        }

        private void AsSingle(string msg, Action onOk)
        {
            AsSingle(onOk);
            SetMessage(msg);
        }

        private void AsDouble(string msg, Action onOk, Action onNo = null)
        {
            SetMessage(msg);
            AsDouble(onOk, onNo);
        }

        private void AsDouble(Action onOk, Action onNo = null)
        {
            OnOk = onOk;
            OnNo = onNo;
            AsDouble();
        }

        private void AsDouble()
        {
            _state.SetState(Double);
        }

        public static void ShowAsSingle(string msg, Action action = null, Action<UIMessage> onOpen = null)
        {
            OpenUI(message =>
            {
                onOpen?.Invoke(message);
                message.AsNormal();
                // onOpen runs before the mode is set, so this overload overrides any mode onOpen
                // chose; the later overloads run onOpen last.
                message.AsSingle(msg, action);
            });
        }

        public static void ShowAsSingle(LocalizedString ls, Action action = null)
        {
            OpenUI(message =>
            {
                message.AsNormal();
                // The message and the OK action are applied only after localization resolves, so
                // the dialog briefly shows without text.
                UITool.OnLocalizedText(ls, msg => { message.AsSingle(msg, action); });
            });
        }

        public static void ShowAsDouble(string msg, Action onOk = null, Action onNo = null)
        {
            OpenUI(message =>
            {
                message.AsNormal();
                message.AsDouble(msg, onOk, onNo);
            });
        }

        public static void ShowAsDouble(LocalizedString ls, Action onOk = null, Action onNo = null)
        {
            OpenUI(message =>
            {
                message.AsNormal();
                UITool.OnLocalizedText(ls, msg => { message.AsDouble(msg, onOk, onNo); });
            });
        }

        public static void ShowAsDouble(Action<UIMessage> onOpen, Action onOk = null, Action onNo = null)
        {
            OpenUI(message =>
            {
                message.AsNormal();
                message.AsDouble(onOk, onNo);
                // onOpen runs after the Double layout and its handlers are set, so it can change
                // the title, the button captions or the payment content without being overridden.
                onOpen?.Invoke(message);
            });
        }

        public static void ShowAsSingle(Action<UIMessage> onOpen, Action onOk = null)
        {
            OpenUI(message =>
            {
                message.AsNormal();
                message.AsSingle(onOk);
                onOpen?.Invoke(message);
            });
        }

        public static void ShowAsSingle(string tableName, string key, Action onOk = null,
            Action<UIMessage> onOpen = null)
        {
            // This goes through the onOpen overload, so AsSingle stores onOk before the lambda
            // below runs. The localized message is applied last, when its lookup succeeds.
            ShowAsSingle(ui =>
            {
                // The caller's onOpen runs before AsNormal in this lambda, so a payment content
                // state it sets is reset to normal.
                onOpen?.Invoke(ui);
                ui.AsNormal();
                // The message arrives asynchronously after the dialog is already showing.
                UITool.GetLocalizedText(tableName, key).OnSuccess(ui.SetMessage);
            }, onOk);
        }

        public static void ShowAsDouble(string tableName, string key, Action onOk = null, Action onNo = null,
            Action<UIMessage> onOpen = null)
        {
            ShowAsDouble(ui =>
            {
                onOpen?.Invoke(ui);
                ui.AsNormal();
                UITool.GetLocalizedText(tableName, key).OnSuccess(ui.SetMessage);
            }, onOk, onNo);
        }

        public static void ShowAsDouble(string tableName, string key, Action<UIMessage> onOpen = null)
        {
            // Passes null for both handlers, so either button only closes the dialog.
            ShowAsDouble(tableName, key, null, null, onOpen);
        }
    }
}
