/*
 * Runs the main game HUD: OnAwake wires every fixed button to open another screen and builds the
 * red-dot badge trees, and OnOpen subscribes to many reactive player, hotel and feature streams
 * that switch buttons on or off as the data changes. Those subscriptions are added to
 * closeDisposable, while the double-time one made in OnFocus goes to focusDisposable. Red-dot
 * nodes must exist before any SetNumber call, so CreateRedDotChain runs in OnAwake ahead of the
 * badge checks in OnOpen. The static effect helpers check IsUIOpen before touching Instance.
 */
using System;
using System.Linq;
using Config;
using DG.Tweening;
using GameCode.Data;
using GameCode.SDK;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameCode.UI
{
    /// <summary>
    /// Main HUD controller. Button visibility is driven mostly by subscriptions made in OnOpen, and
    /// each handler only shows, hides or opens other screens.
    /// </summary>
    public class UIMain : UIController<UIMain>
    {
        [SerializeField] private Button btnStore;
        [SerializeField] private Button btnMiniGame;
        [SerializeField] private Button btnClean;
        [SerializeField] private Button btnMoney;
        [SerializeField] private Button btnNight;
        [SerializeField] private Button btnStats;
        [SerializeField] private Button btnQuest;
        [SerializeField] private Button btnOperator;
        [SerializeField] private Button btnSelect;
        [SerializeField] private Button btnRate;
        [SerializeField] private Button btnSchool;
        [SerializeField] private Button btnJigsaw;
        [SerializeField] private Button btnToy;
        [SerializeField] private Button btnFirstCharge;
        [SerializeField] private Button btnTimePackage;
        [SerializeField] private Button btnMainQuest;
        [SerializeField] private Button btnLuckyDraw;
        /// <summary>
        /// All of these objects are shown or hidden together by ShowHiddenFeatures, which OnFocus
        /// calls with its focus flag.
        /// </summary>
        [SerializeField] private GameObject[] hiddenFeatures;
        [SerializeField] private DoubleTime doubleTime;
        [SerializeField] private UIActivityButton activityButton;
        [SerializeField] private ManagerPurchaser[] managerPurchasers;
        [SerializeField] private Toast toast;
        public ProfitPopper profitPopper;
        public Canvas topCanvas;
        public UIPocket pocket;
        /// <summary>
        /// Set only on first open. CheckBuildRoomRedDot clears it once no locked room is left, and
        /// from then on that method returns at once.
        /// </summary>
        private bool _hasRoomUnBuilt;
        /// <summary>
        /// Converted to bool in CheckBuildRoomRedDot, which skips its scan while this reads true.
        /// StartCd is called at the end of each full scan.
        /// </summary>
        private Core.TimeCd _lastBuildChecker = new Core.TimeCd(1f);
        /// <summary>
        /// Holds the current achievement-update subscription so UpdateFirstChargeButton can dispose
        /// the previous one before it subscribes again.
        /// </summary>
        private IDisposable _firstChargeWatcher;

        public override bool IsUpdate => false;

        /// <summary>
        /// Listeners are added here rather than in OnOpen, so reopening the screen does not stack
        /// duplicate handlers on these buttons.
        /// </summary>
        protected override void OnAwake()
        {
            profitPopper.Init();
            // Must run before OnOpen, because CheckQuestRedDot and the build and hotel checks set
            // numbers on the nodes created here.
            CreateRedDotChain();
            btnClean.onClick.AddListener(OnClickSponsorClean);
            btnMoney.onClick.AddListener(OnClickSponsorMoney);
            btnNight.onClick.AddListener(OnClickSponsorNight);
            btnRate.onClick.AddListener(OnClickRating);
            btnQuest.onClick.AddListener(OnClickQuest);
            doubleTime.button.onClick.AddListener(OnClickDoubleTime);
            btnStore.onClick.AddListener(OnClickGems);
            btnSchool.onClick.AddListener(OnClickSchool);
            btnMiniGame.onClick.AddListener(OnClickMiniGame);
            btnFirstCharge.onClick.AddListener(OnClickFirstCharge);
            btnTimePackage.onClick.AddListener(OnClickTimePackage);
            btnToy.onClick.AddListener(OnClickToy);
            btnJigsaw.onClick.AddListener(OnClickJigsaw);
            btnMainQuest.onClick.AddListener(OnClickMainQuest);
            btnOperator.onClick.AddListener(OnClickMember);
            btnLuckyDraw.onClick.AddListener(OnClickLuckyDraw);
        }

        private void OnClickLuckyDraw()
        {
            UIController<UILuckyDraw>.OpenUI();
        }

        private void OnClickMainQuest()
        {
            UIController<UIMainQuest>.OpenUI();
        }

        private void OnClickFirstCharge()
        {
            UIController<UIFirstCharge>.OpenUI();
        }

        private void OnClickTimePackage()
        {
            UIController<UITimePackage>.OpenUI();
        }

        private void OnClickToy()
        {
            UIController<UIToyBox>.OpenUI();
        }

        private void OnClickJigsaw()
        {
            UIController<UIJigsaw>.OpenUI();
        }

        private void OnClickMiniGame()
        {
            Game.instance.StartMiniGame();
        }

        /// <summary>
        /// Runs on open and again after every operator add. For each configured purchaser it looks
        /// up the store item and hides the button when the player already owns that operator.
        /// Otherwise it adds a click listener and shows the button.
        /// </summary>
        private void InitManagerPurchaser()
        {
            foreach (var managerPurchaser in managerPurchasers)
            {
                var storeData = ConfigStore.FindOfId(managerPurchaser.storeId);
                var operatorData = PlayerData.Data.FindOperator(storeData.itemId);
                if (operatorData != null)
                {
                    managerPurchaser.button.gameObject.SetActive(false);
                    continue;
                }

                // The foreach variable is scoped to each iteration, so each lambda keeps the
                // storeId of its own purchaser.
                managerPurchaser.button.onClick.AddListener(() => { OnClickPurchaseManager(managerPurchaser.storeId); });
                managerPurchaser.button.gameObject.SetActive(true);
            }
        }

        public void ShowToast(string msg, bool replace = true)
        {
            toast.Start(msg, replace);
        }

        private void OnClickPurchaseManager(int storeId)
        {
            // The hire screen opens only when UITool.TryPurchase returns true.
            if (!UITool.TryPurchase()) return;
            UIManager.instance.OpenCtrl<UIHireOperator>(h => { h.SetProduct(storeId); });
        }

        private void OnClickSchool()
        {
            UIManager.instance.OpenCtrl<UISchool>();
        }

        /// <summary>
        /// When the Animator is disabled, the first call only enables it and does not call Play.
        /// Later calls restart the "enter" state on layer 0 from normalized time 0.
        /// </summary>
        private void PlayEnterAnimation()
        {
            var animator = GetComponent<Animator>();
            if (!animator.enabled)
            {
                animator.enabled = true;
                return;
            }

            animator.Play("enter", 0, 0);
        }

        private void OnDestroy()
        {
            // Removes the "Build" and "SelectHotel" trees made in CreateRedDotChain. The
            // null-conditional skips the call when no RedDotSystem instance exists.
            RedDotSystem.instance?.DestroyTree("Build");
            RedDotSystem.instance?.DestroyTree("SelectHotel");
        }

        public override void OnUpdate(float deltaTime)
        {
        }

        public void ShowHiddenFeatures(bool show)
        {
            foreach (var o in hiddenFeatures)
            {
                o.SetActive(show);
            }

            // The enter animation plays only when the features are being shown, not when they are
            // hidden.
            if (show) PlayEnterAnimation();
        }


        /// <summary>
        /// On gaining focus it runs the running-game checks, re-subscribes the double-time display
        /// into focusDisposable and shows the pocket. The focus flag is passed on in both cases, so
        /// losing focus hides the hidden features.
        /// </summary>
        protected override void OnFocus(bool focus)
        {
            if (focus)
            {
                if (Game.IsRunning)
                {
                    OnGameRunFocus();
                }

                PlayerData.Data.DoubleTime.Subscribe(data =>
                {
                    doubleTime.Update(data);
                }).AddTo(focusDisposable);
                pocket.Show(true);
            }

            ShowHiddenFeatures(focus);
        }

        private void OnGameRunFocus()
        {
            Core.ClassSingleton<QuestSystem>.instance.NotifyCompleteQuests(false);
            Core.ClassSingleton<AchievementSystem>.instance.NotifyCompleteAchievements(false);
            CheckRentalReturns();
        }

        /// <summary>
        /// Each flag is reset before its toast, so a given return is announced once even if focus
        /// is gained again.
        /// </summary>
        private void CheckRentalReturns()
        {
            if (PowerRoomData.rentalReturned)
            {
                PowerRoomData.rentalReturned = false;
                UITool.ShowUIStringToast("Rent/PowerReturn", false);
            }

            if (ItemData.rentalReturned)
            {
                ItemData.rentalReturned = false;
                UITool.ShowUIStringToast("Rent/ItemReturn", false);
            }
        }

        /// <summary>
        /// Runs on every open. Most subscriptions here go to closeDisposable, and each stream that
        /// only reports later changes is followed by a direct call that sets the initial state.
        /// </summary>
        protected override void OnOpen()
        {
            pocket.Init(this);
            // Mini game shows only past the start stage: with startStageId 1, HotelId 1 hides the
            // button and HotelId 2 shows it.
            btnMiniGame.gameObject.SetActive(HotelData.HotelId > ConfigGame.Config.startStageId);
            btnStats.OnClickAsObservable()
                .Subscribe(OnClickStats)
                .AddTo(closeDisposable);
            btnSelect.OnClickAsObservable().Subscribe(OnClickSelectHotel).AddTo(closeDisposable);
            Core.ClassSingleton<GuideSystem>.instance.OnTutorial.Subscribe(OnTutorialEvent).AddTo(closeDisposable);
            // OnTutorial only fires on later tutorial events, so the buttons get their initial
            // state here.
            UpdateTutorialBindingButtons();

            // The build-room badge watch and the quest badge are set up only on the first open.
            if (FirstOpen)
            {
                _hasRoomUnBuilt = HotelData.Data.HasRoomUnBuilt();
                if (_hasRoomUnBuilt)
                {
                    // The room scan runs on money or power changes only while unbuilt rooms
                    // existed at first open.
                    HotelData.Data.SubscribeMoneyAndPowerChange(CheckBuildRoomRedDot)
                        .AddTo(closeDisposable);
                }

                CheckQuestRedDot();
            }

            HotelData.Data.stars
                .Subscribe(OnStarsChangeCheckNewHotelDots)
                .AddTo(closeDisposable);

            // The rating prompt is watched only until the player has rated.
            if (!PlayerData.Data.Rated())
            {
                PlayerData.Data.UserRating.Subscribe(OnUserRatingChange).AddTo(closeDisposable);
            }
            else
            {
                ShowRateButton(false);
            }


            // The money sponsor button starts hidden on every open. The night and clean buttons
            // follow the hotel-state streams below.
            ShowSponsorMoney(false);
            Core.Singleton<HotelManager>.instance.HotelState.IsAllGuestsSlept.Subscribe(ShowSponsorNight)
                .AddTo(closeDisposable);
            Core.Singleton<HotelManager>.instance.HotelState.SpeedCleanEnabled.Subscribe(ShowSponsorClean)
                .AddTo(closeDisposable);

            activityButton.OnOpen();
            doubleTime.Init();

            // ObserveAdd reports only new operators, so the direct call that follows covers the
            // ones already owned.
            PlayerData.Data.Operators.ObserveAdd().Subscribe(OnOperatorDataChange).AddTo(closeDisposable);
            OnOperatorDataChange();
            UpdateFirstChargeButton();
            Core.ClassSingleton<TimePackageManager>.instance.Current
                .Subscribe(data => { UpdateTimePackageButton(); }).AddTo(closeDisposable);
            UpdateTimePackageButton();
            StartPowerRentTime();
            SponsorButtonScale();
            HotelData.Quest.StepQuest.Subscribe(OnStepQuestChange).AddTo(closeDisposable);

            Core.Singleton<CameraController>.instance.ClickEvent
                .Subscribe(v => PlayClickFx(v)).AddTo(closeDisposable);
            Core.ClassSingleton<FeatureManager>.instance.OnFeatureChange.Subscribe(OnLuckyDraw).AddTo(closeDisposable);
            // Applies the current lucky-draw feature state, since OnFeatureChange only reports
            // later changes.
            OnLuckyDraw(Core.ClassSingleton<FeatureManager>.instance);
        }

        private void OnLuckyDraw(FeatureManager manager)
        {
            btnLuckyDraw.gameObject.SetActive(manager.IsFeatureEnable("lucky_draw"));
        }

        private void OnTutorialEvent(string tutorialId)
        {
            UpdateTutorialBindingButtons();
            UpdateFirstChargeButton();
        }

        public void UpdateTutorialBindingButtons()
        {
            // School and operator share one flag, so they always appear together.
            btnJigsaw.gameObject.SetActive(FeatureManager.Instance.IsPetEnable());
            var opEnable = FeatureManager.instance.IsOperatorEnable();
            btnSchool.gameObject.SetActive(opEnable);
            btnOperator.gameObject.SetActive(opEnable);
            btnToy.gameObject.SetActive(FeatureManager.instance.IsToyEnable());
        }

        private void OnStepQuestChange(ConfigQuest.Data data)
        {
            // A null step quest means there is none, and the button is hidden.
            btnMainQuest.gameObject.SetActive(data != null);
        }

        protected override void OnClose(bool destroy)
        {
            toast.Clear();
        }

        protected override void OnState(UIStatus status)
        {
            // Profit pop-ups are cleared on any of the four leaving states, which covers
            // suspension as well as closing.
            if (status is UIStatus.Closed or UIStatus.Suspended or UIStatus.BeginClose or UIStatus.Destroy)
            {
                profitPopper.Clear();
            }
        }

        /// <summary>
        /// The default argument lets OnOpen call this directly without an add event.
        /// </summary>
        private void OnOperatorDataChange(CollectionAddEvent<OperatorData> a = default)
        {
            doubleTime.UpdateButtonStatus();
            InitManagerPurchaser();
        }

        /// <summary>
        /// Achievement updates of any other type return before the watcher is touched. Otherwise it
        /// drops the old watcher and, if no data was passed, looks up the first-charge achievement.
        /// While that achievement has not reached End, it re-subscribes and shows the button only
        /// if operators are enabled. At End it hides the button and leaves no watcher, so updates
        /// stop.
        /// </summary>
        private void UpdateFirstChargeButton(AchievementData data = null)
        {
            if (data != null && data.Config.type != AchievementType.FirstCharge)
                return;
            _firstChargeWatcher?.Dispose();
            data ??= PlayerData.Data.FindAchievement(AchievementType.FirstCharge);
            if (AchievementData.GetStatus(data) != QuestStatus.End)
            {
                _firstChargeWatcher = PlayerData.Data.OnUpdateAchievement.Subscribe(UpdateFirstChargeButton)
                    .AddTo(closeDisposable);
                btnFirstCharge.gameObject.SetActive(FeatureManager.instance.IsOperatorEnable());
            }
            else
            {
                btnFirstCharge.gameObject.SetActive(false);
            }
        }

        private void UpdateTimePackageButton()
        {
            // Both conditions are needed: a valid current package and the operator feature.
            btnTimePackage.gameObject.SetActive(TimePackageManager.instance.IsValid &&
                                                FeatureManager.instance.IsOperatorEnable());
        }

        private void CreateRedDotChain()
        {
            // The "Build" tree is rooted at the stats button, and "MBtnBuild" is the parent node
            // under which CheckBuildRoomRedDot sets one entry per buildable room type. All badges
            // use the same (2, -2) offset on their button.
            var statusNode =
                RedDotSystem.instance.AddNode("Build", "UIMain/StatsButton");
            statusNode.AddLeave(btnStats, new Vector2(2, -2));
            RedDotSystem.instance.AddNode("Build", "MBtnBuild", statusNode);
            RedDotSystem.instance.AddNode("SelectHotel", "UIMain/SelectHotelButton")
                .AddLeave(btnSelect, new Vector2(2, -2));
            RedDotSystem.instance.AddNode("Quest", "UIMain/QuestButton")
                .AddLeave(btnQuest, new Vector2(2, -2));
        }

        private void OnUserRatingChange(int rate)
        {
            // Because of short-circuit evaluation, TriggerUserRating is called only when the
            // rating is 0. The button shows only when that call also returns true.
            ShowRateButton(rate == 0 && SdkLoader.instance.TriggerUserRating());
        }

        public void ShowRateButton(bool show)
        {
            btnRate.gameObject.SetActive(show);
        }

        public void PopMoneyProfit(RoomType type, float value)
        {
            profitPopper.Pop(type, value);
        }

        private void CheckQuestRedDot()
        {
            // Sets the badge to 1 as a flag, not to the number of quests left.
            if (HotelData.Quest.QuestLeft() > 0)
            {
                RedDotSystem.instance.SetNumber("Quest", "UIMain/QuestButton", 1);
            }
        }

        /// <summary>
        /// Clears the whole "Build" tree, then sets a badge for each room type that can be built.
        /// When no locked room is left, _hasRoomUnBuilt is turned off and later calls return early.
        /// </summary>
        private void CheckBuildRoomRedDot()
        {
            if (!_hasRoomUnBuilt) return;
            // Throttle: a burst of money or power changes runs at most one scan until the cooldown
            // ends.
            if (_lastBuildChecker) return;
            RedDotSystem.instance.Clear("Build");
            bool hasLocked = false;
            foreach (var roomData in HotelData.Data.AllRooms)
            {
                // Locked is tracked before the buildability check, so a locked room that cannot be
                // built yet still keeps future scans alive.
                if (!roomData.unlocked)
                    hasLocked = true;
                if (!HotelData.Data.CanBuildRoom(roomData, false)) continue;
                RedDotSystem.instance.SetNumber("Build", roomData.TypeId.ToString(), "MBtnBuild", 1);
            }

            if (!hasLocked)
                _hasRoomUnBuilt = false;
            _lastBuildChecker.StartCd();
        }

        /// <summary>
        /// The stars argument is not used: the total is recounted over all standard maps on each
        /// change. A hotel gets badge 1 only if it has no saved data, is not WIP and the total has
        /// reached its openStar. For example, total 30 against openStar 25 gives 1, and against
        /// openStar 40 gives 0.
        /// </summary>
        private void OnStarsChangeCheckNewHotelDots(int stars)
        {
            var allHotelConfigs = ConfigMap.FindAllOf(MapType.Standard).ToArray();
            (int current, int total) = HotelData.CountingStars(allHotelConfigs);
            foreach (var config in allHotelConfigs)
            {
                var hasData = HotelData.HasHotelData(config.id);
                RedDotSystem.instance.SetNumber("SelectHotel", "NewHotel:" + config.id,
                    "UIMain/SelectHotelButton",
                    hasData || config.WIP || total < config.openStar ? 0 : 1);
            }
        }

        private void OnClickStats(Unit unit)
        {
            UIController<UIHotelManage>.OpenUI(manage => manage.OpenAsStats());
        }

        private void OnClickBuild(Unit u)
        {
            UIHotelManage.OpenBuild();
        }

        private void OnClickSelectHotel(Unit u)
        {
            UIController<UIHotelSelector>.OpenUI();
        }

        private void OnClickMember()
        {
            UIOperator.OpenBag();
        }

        public void OnClickSetting()
        {
            UIController<UISetting>.OpenUI();
        }

        public void OnClickAd()
        {
            UIController<UIHotelManage>.OpenUI(manage => manage.OpenAsAd());
        }

        public void ShowSponsorMoney(bool show)
        {
            btnMoney.gameObject.SetActive(show);
        }

        public void ShowSponsorClean(bool show)
        {
            btnClean.gameObject.SetActive(show);
        }

        public void ShowSponsorNight(bool show)
        {
            btnNight.gameObject.SetActive(show);
        }

        private void OnClickSponsorMoney()
        {
            Core.Singleton<SponsorManager>.instance.OnClickSponsorMan();
        }

        private void OnClickSponsorNight()
        {
            // The night sponsor page opens only when the "Video_Night" ad is ready, and likewise
            // for the clean page below.
            if (!UITool.IsAdReady("Video_Night")) return;
            UIController<UISponsor>.OpenUI(sponsor => sponsor.AsNightPage());
        }

        private void OnClickSponsorClean()
        {
            if (!UITool.IsAdReady("Video_Clean")) return;
            UIController<UISponsor>.OpenUI(sponsor => sponsor.AsCleanPage());
        }

        private void OnClickQuest()
        {
            UIController<UIQuest>.OpenUI();
        }

        private void OnClickDoubleTime()
        {
            UIController<UIDoubleTime>.OpenUI();
        }

        private void OnClickRating()
        {
            UIController<UIRating>.OpenUI();
        }

        private void OnClickGems()
        {
            OpenUIStore();
        }

        private void OpenUIStore()
        {
            UIStore.OpenStore();
        }

        [SerializeField] private Text rentPowerTime;
        [SerializeField] private SlicedFilledImage rentPowerBar;
        private bool _isSponsorButtonScaling;

        /// <summary>
        /// While power is rented, each tick writes the localized time text and sets the bar fill to
        /// the tick value divided by powerRent.Length. Otherwise the bar's parent is hidden.
        /// </summary>
        private void StartPowerRentTime(PowerRoomData prd)
        {
            if (prd.PowerInRent())
            {
                prd.powerRent.Time.second.Subscribe(i =>
                {
                    rentPowerTime.text = i.Seconds2Localized2();
                    rentPowerBar.fillAmount = i / prd.powerRent.Length;
                }).AddTo(closeDisposable);
                rentPowerBar.SetParentActive(true);
            }
            else
            {
                rentPowerBar.SetParentActive(false);
            }
        }

        /// <summary>
        /// With no power room it returns before subscribing, so the rent bar is left as it is. Each
        /// rent change runs the per-room setup again.
        /// </summary>
        private void StartPowerRentTime()
        {
            var prd = HotelData.Data.FindRoomData<PowerRoomData>();
            if (prd == null) return;
            prd.powerRent.OnChange.Subscribe(data => { StartPowerRentTime(prd); })
                .AddTo(closeDisposable);

            StartPowerRentTime(prd);
        }

        /// <summary>
        /// Below 1000 coins the money sponsor button pulses between scale 1 and 0.8 over 0.8
        /// seconds, looping without end. The flag keeps later coin changes from restarting the
        /// pulse. At 1000 or more it kills the tween and resets the scale. For example, 900 starts
        /// the pulse, 950 changes nothing and 1200 stops it.
        /// </summary>
        private void SponsorButtonScale()
        {
            var button = btnMoney.transform;
            HotelData.Data.Coin.RCoin.Subscribe(d =>
            {
                if (d < 1000)
                {
                    if (!_isSponsorButtonScaling)
                    {
                        button.DOKill();
                        button.localScale = Vector3.one;
                        button.DOScale(0.8f, 0.8f).SetLoops(-1, LoopType.Yoyo);
                        _isSponsorButtonScaling = true;
                    }
                }
                else if (_isSponsorButtonScaling)
                {
                    button.DOKill();
                    button.localScale = Vector3.one;
                    _isSponsorButtonScaling = false;
                }
            }).AddTo(closeDisposable);
        }

        /// <summary>
        /// Passing false only turns off the override and leaves sortingOrder as it was. Passing
        /// true raises the pocket canvas to order 1.
        /// </summary>
        public void BringPocket2Front(bool sorting = true)
        {
            var pocketCanvas = pocket.GetComponent<Canvas>();
            pocketCanvas.overrideSorting = sorting;
            if (sorting)
                pocketCanvas.sortingOrder = 1;
        }

        /// <summary>
        /// Only runs if the main-quest button is active. It moves the button's parent to the screen
        /// centre at scale 2 over 0.6 seconds, holds for 1 second, then returns it to anchored
        /// position zero and scale 1. An "Fx" child of that parent is shown during the move and
        /// hidden at the end.
        /// </summary>
        public void ShowOffMainQuestButton()
        {
            if (!btnMainQuest.gameObject.activeSelf)
                return;
            var buttonTransform = btnMainQuest.transform.parent.GetComponent<RectTransform>();
            var centerPos = new Vector2(canvas.pixelRect.width, canvas.pixelRect.height) / 2;
            var target = buttonTransform.parent.GetComponent<RectTransform>()
                .InverseTransformPoint(centerPos);

            void ShowButtonFx(bool visible)
            {
                var buttonFx = btnMainQuest.transform.parent.Find("Fx");
                buttonFx.gameObject.SetActive(visible);
            }

            // positioning ui button
            DOTween.Sequence()
                .AppendCallback(() => ShowButtonFx(true))
                .Join(buttonTransform.DOAnchorPos(target, 0.6f))
                .Join(buttonTransform.DOScale(2, 0.6f))
                .AppendInterval(1)
                .Append(buttonTransform.DOScale(1, 0.6f))
                .Join(buttonTransform.DOAnchorPos(Vector2.zero, 0.6f))
                .AppendCallback(() => ShowButtonFx(false));
        }

        /// <summary>
        /// worldPositionStays is false, so the pooled effect keeps its local layout under the top
        /// canvas.
        /// </summary>
        public void PlayGreatFx()
        {
            Core.Singleton<SoundManager>.instance.PlaySfxAsync("Sfx_Great");
            var greatFx = Core.ClassSingleton<PoolManager>.instance.SpawnFx("great");
            greatFx.transform.SetParent(topCanvas.transform, false);
        }

        public static void PlayCoinBlowFx()
        {
            // Does nothing when the main UI is not open, so Instance is not used then.
            if (!IsUIOpen) return;
            FxTool.PlayCoinBlowFx(Instance.transform);
        }

        public static void PlayClickFx(Vector3 screenPos)
        {
            if (!IsUIOpen) return;
            var ui = Core.ClassSingleton<PoolManager>.instance.SpawnFx("click", screenPos);
            // It leaves when spawning failed or the pooled object already has a parent. Only a
            // root-level effect is moved under the top canvas.
            if (!ui || ui.transform.parent != null) return;
            ui.transform.SetParent(Instance.topCanvas.transform);
        }
    }

    /// <summary>
    /// Links one store item id to the button that hires it. It is serializable so the pairs can be
    /// set in the inspector.
    /// </summary>
    [Serializable]
    public class ManagerPurchaser
    {
        public int storeId;
        public Button button;
    }
}
