/*
 * Runs the detail panel for one operator: its name, stat rows, radar chart, skill texts, 3D model,
 * training and deploy buttons. Operator must be set before Show is called. Show builds
 * closeDisposable, subscribes to operator replacements and quality changes, and then activates the
 * object, so OnEnable fills every view through UpdateInfo. The radar chart is drawn by a coroutine
 * that waits for the popup tween to finish. OnDisable stops both countdowns, disposes
 * closeDisposable (which UIOperatorTrainItemUsage also adds to) and hands control back to the
 * owning UIOperator.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UIController = GameCode.UI.UIController;
using GameCode.Data;
using Core;
using UniRx;
using UnityEngine.Localization;

namespace GameCode.UI
{
    public class UIOperatorDetailPage : MonoBehaviour
    {
        public Text operatorName;
        /// <summary>
        /// Initialised with this transform in Awake and popped up on every enable; its
        /// tweenCompleted flag holds back the radar chart.
        /// </summary>
        [SerializeField] public UIController.Animation anim;
        public Button trainingButton;
        public Text trainingTime;
        public Text trainingStart;
        public Button deployButton;
        public LocalizedString deployText;
        public LocalizedString returnText;
        public Button closeButton;
        public UITrainingStatsSelector selector;
        public UIOperatorStatsList statsGrid;
        UIStatsRadarChart _statsRadarChart;
        UIStateHelper _state;
        [SerializeField] UIModel3DOperator operatorModel;
        /// <summary>
        /// Holds every subscription made while the page is open, including the ones
        /// UIOperatorTrainItemUsage.Show adds. It is recreated on each Show and disposed in
        /// OnDisable.
        /// </summary>
        public CompositeDisposable closeDisposable;
        /// <summary>
        /// Completes once anim reports tweenCompleted; a new one is built on each enable.
        /// </summary>
        WaitUntil _waitUtilTween;
        /// <summary>
        /// Handle returned by UITool.SubscribeCountdown and passed back in on the next call;
        /// destroyed in OnDisable, as is _trainingCountdown.
        /// </summary>
        ReactiveSecond _deployCountdown;
        ReactiveSecond _trainingCountdown;

        /// <summary>
        /// Read by OnEnable, every update method and the TrainItemUsage child, so it has to be
        /// assigned before the page is shown.
        /// </summary>
        public OperatorData Operator { get; set; }

        /// <summary>
        /// The UIOperator parent found in Awake. It is told when the page hides and disables, and
        /// it supplies DeployingRoom for deploying.
        /// </summary>
        UIOperator Owner { get; set; }

        UIOperatorTrainItemUsage TrainItemUsage { get; set; }

        /// <summary>
        /// True from OnEnable until OnDisable. Show subscribes to Quality before it activates the
        /// page, so a value delivered while subscribing finds this false and raises no toast.
        /// </summary>
        public bool IsShown { get; private set; }

        /// <summary>
        /// Resolves the sibling, parent and child components once and wires the three buttons.
        /// Init(5) matches the five stat rows that SpawnStatsList creates.
        /// </summary>
        public void Awake()
        {
            anim.Init(transform);
            _state = GetComponent<UIStateHelper>();
            Owner = GetComponentInParent<UIOperator>();
            TrainItemUsage = GetComponentInChildren<UIOperatorTrainItemUsage>();
            statsGrid.Init(5);
            _statsRadarChart = GetComponentInChildren<UIStatsRadarChart>();
            trainingButton.onClick.AddListener(OnClickTraining);
            deployButton.onClick.AddListener(OnClickDeploy);
            closeButton.onClick.AddListener(OnClickClose);
        }

        /// <summary>
        /// Subscriptions go into a new container first, so the OnEnable triggered by SetActive can
        /// add the chart coroutine to it.
        /// </summary>
        public void Show()
        {
            closeDisposable = new CompositeDisposable();
            PlayerData.Data.Operators.ObserveReplace()
                .Subscribe(OnOperatorUpdate)
                .AddTo(closeDisposable);
            Operator.Quality
                .Subscribe(OnOperatorQualityChange)
                .AddTo(closeDisposable);
            
            gameObject.SetActive(true);
            TrainItemUsage.Show();
        }

        void OnOperatorQualityChange(int quality)
        {
            // Only quality changes that happen while the page is visible are announced.
            if (IsShown)
            {
                UITool.ShowLocalizedToast(nameof(UIOperator), "QualityUp");
            }
        }

        /// <summary>
        /// Driven from outside; the model is updated only while this object is active itself.
        /// </summary>
        public void OnUpdate()
        {
            if (gameObject.activeSelf)
            {
                operatorModel.UpdateModel();
            }
        }

        /// <summary>
        /// Refreshes every view; it runs on enable and whenever the operators collection replaces
        /// this operator's entry.
        /// </summary>
        void UpdateInfo()
        {
            UpdateTrainingButton();
            UpdateDeployButton();
            // Adding the coroutine to closeDisposable means that closing the page before the tween
            // ends also stops the pending chart update.
            Observable.FromCoroutine(UpdateStatsChart, false).Subscribe().AddTo(closeDisposable);
            SpawnStatsList();
            ShowSkillInfos();
        }

        IEnumerator UpdateStatsChart()
        {
            yield return _waitUtilTween;
            ShowStatsChart(Operator);
        }

        void OnOperatorUpdate(CollectionReplaceEvent<OperatorData> cre)
        {
            // Uses == against the displayed Operator, so replacements of other operators' entries
            // are ignored.
            if (cre.NewValue == Operator) UpdateInfo();
        }

        /// <summary>
        /// 作为训练员选择器
        /// </summary>
        public void AsTrainStudentSelector()
        {
            // OnEnable resets the state to "Standard", so this has to be called after the page has
            // been shown.
            _state.SetState("TrainStudentSelector");
        }

        public void Hide()
        {
            // The stat-type selector is closed before deactivation; OnDisable then runs before the
            // owner is told the page closed.
            selector.Close();
            gameObject.SetActive(false);
            Owner.OnOperatorDetailClose(Operator);
        }

        void OnEnable()
        {
            operatorName.text = Operator.Config.name;
            UpdateInfo();
            // Each enable starts in the "Standard" state.
            _state.SetState("Standard");
            anim.Popup();
            _waitUtilTween = new WaitUntil(() => anim.tweenCompleted);
            operatorModel.Instantiate(Operator.Config.path);
            IsShown = true;
        }

        void OnDisable()
        {
            _deployCountdown?.Destroy();
            _trainingCountdown?.Destroy();
            // Ends every subscription from Show and from TrainItemUsage.Show.
            closeDisposable.Dispose();
            operatorModel.SetActive(false);
            Owner.OnBackTo();
            IsShown = false;
        }

        void OnDestroy()
        {
            // Disabling only hides the model; the spawned model is released here.
            operatorModel.UnSpawn();
        }

        void SpawnStatsList()
        {
            statsGrid.Clear();

            // Casts 1 to 5 to OpStatsType, one row per stat; the value 0 is never shown.
            for (int i = 1; i <= 5; i++)
            {
                UIOperatorStats stats = statsGrid.SpawnItem();
                Config.OpStatsType statsType = (Config.OpStatsType)i;
                stats.UpdateStats(statsType, Operator);
            }
        }

        void ShowSkillInfos()
        {
            SetSkillDetail(1);
            SetSkillDetail(2);
            SetSkillDetail(3);
        }

        void SetSkillDetail(int index)
        {
            // Looks up Panel/Panel/Skills/Skill1 to Skill3 by path; index 2, for example, finds
            // "Skill2".
            var skillTransform = transform.Find("Panel").Find("Panel").Find("Skills").Find("Skill" + index);
            var skillCfg = Operator.Config.GetSkill(index);
            // A skill that is not configured hides its text line.
            if (skillCfg == null)
            {
                skillTransform.gameObject.SetActive(false);
                return;
            }

            var skillPara = Operator.GetSkillValue(index);
            string valueStr;
            if (skillCfg.type == Config.SkillType.AddOfflineTime)
            {
                var maxOffline = Config.ConfigVariable.MaxOfflineHours();
                // Offline-time skills scale the maximum offline hours. For example, 8 hours with a
                // value of 0.25 gives (int)2.0 = 2, shown as "2H".
                valueStr = $"<color=#14A598>{(int)(maxOffline * skillPara)}</color>H";
            }
            else
            {
                valueStr = $"<color=#14A598>{UITool.ToPercentString(skillPara, true)}</color>";
            }

            // desc is a format string, and its {0} receives the coloured value.
            skillTransform.GetComponent<Text>().text = string.Format(skillCfg.desc, valueStr);
            skillTransform.gameObject.SetActive(true);
        }

        void UpdateTrainingButton()
        {
            // Both labels are hidden first and exactly one is shown again: the countdown or
            // completed text while the operator sits in a training slot, otherwise the start
            // label.
            trainingTime.gameObject.SetActive(false);
            trainingStart.gameObject.SetActive(false);
            var school = PlayerData.Data.School;
            var slot = school.FindOfStudent(Operator.id);
            if (slot != null)
            {
                trainingTime.gameObject.SetActive(true);
                if (!slot.IsTrainingComplete(out var timeSpan))
                {
                    // Passes the previous handle and this method as the callback, and keeps the
                    // returned handle so OnDisable can destroy it.
                    _trainingCountdown = UITool.SubscribeCountdown(trainingTime, timeSpan.ToIntTotalSeconds(),
                        _trainingCountdown, UpdateTrainingButton);
                }
                else
                {
                    trainingTime.SetLocalizedString(nameof(UIOperator), "School/TrainingCompleted");
                }
            }
            else
            {
                trainingStart.gameObject.SetActive(true);
            }
        }

        void UpdateDeployButton()
        {
            var isDeployed = Operator.IsDeployed;
            var text = deployButton.GetComponentInChildren<Text>();
            if (!isDeployed)
            {
                // A false result from IsDeployCooldown means the cooldown is still running; the
                // remaining time is shown as a countdown. A true result shows the deploy text.
                if (!Operator.IsDeployCooldown(out var left))
                {
                    _deployCountdown = UITool.SubscribeCountdown(text, left.ToIntTotalSeconds(), _deployCountdown,
                        UpdateDeployButton);
                }
                else
                {
                    text.SetLocalizedString(deployText);
                }
            }
            else
            {
                text.SetLocalizedString(returnText);
            }
        }

        void ShowStatsChart(OperatorData od)
        {
            _statsRadarChart.Data = od;
            _statsRadarChart.UpdateStatsVisual();
        }

        void OnClickTraining()
        {
            // Deployed operators cannot train.
            if (Operator.IsDeployed)
            {
                UITool.ShowLocalizedToast(nameof(UIOperator), "TrainInvalidCauseDeployed");
                return;
            }
            var student = PlayerData.Data.School.FindOfStudent(Operator.id);
            if (student != null) // 有正在训练的槽
            {
                // A false result means training is unfinished and cost is the gem price to skip
                // it. With enough gems a payment confirmation appears, and on confirm the skip is
                // sent as a message.
                if (!student.HasTrainingFinishedCost(out var cost)) // 点训练未完成，点加速，训练成功
                {
                    if (UITool.EnoughGems(cost))
                    {
                        UIMessage.ShowAsDouble(message =>
                        {
                            message.AsPaymentMessage(Config.PlayerItemType.Gems, cost, nameof(UIOperator), "School/SkipTrainingTime");
                        },
                        () =>
                        {
                            MsgHelper.Send("SkipTrainingTime", (data) =>
                            {
                                // Gems are deducted only after FinishTraining succeeds inside the
                                // message callback.
                                if (PlayerData.Data.School.FinishTraining(student, true))
                                {
                                    PlayerData.Data.AddGems(-cost, true);
                                    OnTrainingSuccess();
                                }
                                else
                                {
                                    UITool.ShowLocalizedToast(nameof(UIOperator), "TrainingFailed");
                                    Dbg.ErrorT(this, "SkipTrainingTimeError");
                                }
                            });
                        });
                    }
                }
                else if (PlayerData.Data.School.FinishTraining(student, false))
                {
                    OnTrainingSuccess();
                }

                return;
            }

            // 该员工不在训练槽里
            if (PlayerData.Data.School.TryTraining(Operator, out var slot)) // 有空闲训练槽开始计时
            {
                selector.onSelect = type =>
                {
                    var button = TrainItemUsage.SelectedStats.Value;
                    // When a boost item is selected, one unit is used and its id stored on the
                    // slot; if using it fails, training still starts without the item.
                    if (button?.Item != null)
                    {
                        if (PlayerData.Data.UseItem(button.Item.id, 1))
                        {
                            slot.itemId = button.Item.id;
                        }
                        else
                        {
                            Dbg.ErrorT(this, "TrainItemFailed: " + button.Item.id);
                        }
                    }
                
                    PlayerData.Data.School.Training(Operator, type, slot);
                    UpdateTrainingButton();
                    UITool.ShowLocalizedToast(nameof(UIOperator), "School/TrainingStart");
                };
                selector.Show(Operator, true);
            }
            else // 没有空闲训练槽提示训练失败
            {
                UITool.ShowLocalizedToast(nameof(UIOperator), "TrainingFailed");
            }
        }

        void OnTrainingSuccess()
        {
            UpdateTrainingButton();
            operatorModel.PlayAction();
            UITool.ShowLocalizedToast(nameof(UIOperator), "TrainingSuccess");
        }

        void OnClickDeploy()
        {
            if (Operator.IsTraining)
            {
                UITool.ShowLocalizedToast(nameof(UIOperator), "DeployInvalidCauseTraining");
                return;
            }
            
            // A true result means the deploy cooldown has ended; during cooldown only a toast
            // appears.
            if (!Operator.IsDeployCooldown())
            {
                UITool.ShowLocalizedToast(nameof(UIOperator), "DeployInCd");
                return;
            }
            
            // A non-zero DeployingRoom means the page was opened from a room. Deploying goes
            // straight to that room and closes the owner on success, skipping the recall and hotel
            // paths below.
            if (Owner.DeployingRoom != 0) // 从房间打开当前页时允许部署到房间
            {
                if (Deployer.instance.DeployToRoom(Operator, Owner.DeployingRoom, true))
                {
                    Owner.Close();
                }
                return;
            }

            if (Operator.IsDeployed) // 员工处在部署状态则召回
            {
                UIMessage.ShowAsDouble(nameof(UIOperator), "RecallConfirm", () =>
                {
                    if (Deployer.instance.Recall(Operator, true))
                    {
                        UpdateDeployButton();
                    }
                });
            }
            else
            {
                if (Operator.CanDeploy()) // 能部署时打开避难所选择页
                {
                    // Opens the hotel management view in deployer mode for this operator.
                    UIHotelManage.OpenBuild(manage => manage.AsDeployer(Operator));
                }
                else // 不能部署时提示
                {
                    UITool.ShowLocalizedToast(nameof(UIOperator), "DeployFailed");
                }
            }
        }

        void OnClickClose()
        {
            Hide();
        }
    }

    /// <summary>
    /// A concrete pool type so Unity can serialize the statsGrid field.
    /// </summary>
    [Serializable]
    public class UIOperatorStatsList: UIListItemPool<UIOperatorStats>
    {
        
    }
}
