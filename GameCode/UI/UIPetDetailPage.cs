/*
 * Shows one pet's details: name, icon, linked operator, skill text, three stat bars, food bowl and
 * three action buttons, each of which switches between a start label and a countdown. Awake wires
 * the buttons and prepares the stat bars. Show creates a fresh subscription container, and SetPet
 * then subscribes to the pet's change stream through it, so Show must run before SetPet. Change
 * events refresh only the part they touch. Click handlers start, skip (for gems) or finish
 * identify, teach and training timers, release the pet, or deploy and recall it, then refresh the
 * affected views. Hide ends the subscriptions and reports back to the owning UIOperator.
 */
using System;
using Config;
using Core;
using DG.Tweening;
using GameCode.Data;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIPetDetailPage : MonoBehaviour
    {
        public Text petName;
        /// <summary>
        /// Initialised with this transform in Awake; its popup runs on every OnEnable, so each
        /// reactivation of the page replays it.
        /// </summary>
        [SerializeField] public UIController.Animation anim;
        public Image petIcon;

        public Text operatorName;
        public Text skillDesc;
        public Image operatorIcon;

        /// <summary>
        /// One stat row. fill and num are not serialized and are looked up at runtime, so Init must
        /// run before SetNum.
        /// </summary>
        [Serializable]
        public class PetStats
        {
            public GameObject gameObject;
            [NonSerialized] public SlicedFilledImage fill;
            [NonSerialized] public TextMeshProUGUI num;

            public void Init()
            {
                // The object must have a SlicedFilledImage below it, a "Bar/Num" text child and an
                // "Intro" button child; Init reads all three.
                fill = gameObject.GetComponentInChildren<SlicedFilledImage>();
                num  = gameObject.transform.Find("Bar/Num").GetComponent<TextMeshProUGUI>();
                gameObject.transform.Find("Intro").GetComponent<Button>().onClick.AddListener(OnClickIntro);
            }

            private void OnClickIntro()
            {
                // The message key is built from the object's own name, so an object named
                // "Cohesion" opens "Pet/CohesionDesc".
                UIMessage.ShowAsSingle("UIOperator", "Pet/" + gameObject.name + "Desc");
            }

            /// <summary>
            /// Shows one decimal for both values and fills the bar by their ratio; for example 37.4
            /// of 100 gives "37.4/100.0" and a fill of 0.374.
            /// </summary>
            public void SetNum(float now, float max)
            {
                num.text    = now.ToString("f1") + "/" + max.ToString("f1");
                fill.fillAmount = now / max;
            }
        }

        /// <summary>
        /// Wraps a button that has a "Start" label child and a "Time" countdown child. Time and
        /// Start look up the child again on every access.
        /// </summary>
        [Serializable]
        public class ButtonInfo
        {
            public Button button;

            public Text Time => button.transform.Find("Time").GetComponent<Text>();

            public Text Start => button.transform.Find("Start").GetComponent<Text>();

            /// <summary>
            /// true shows the start label and hides the countdown; false does the reverse, so
            /// exactly one of the two is visible.
            /// </summary>
            public void To(bool start)
            {
                Start.gameObject.SetActive(start);
                Time.gameObject.SetActive(!start);
            }

            public void SetActive(bool active)
            {
                button.gameObject.SetActive(active);
            }
        }

        public ButtonInfo identifyButton;
        public ButtonInfo trainingButton;
        public ButtonInfo deployButton;

        public Button feedButton;

        public PetStats cohesion;

        public PetStats pure;

        public PetStats iq;

        public Button left;
        public Button right;

        /// <summary>
        /// Holds the subscriptions of the current showing. It is replaced in Show and disposed in
        /// Hide, which ends the pet change subscription made in SetPet.
        /// </summary>
        private CompositeDisposable _closeDisposable;

        /// <summary>
        /// The countdown handles are passed back into UITool.SubscribeCountdown on each refresh,
        /// and its result is stored here again. Hide destroys the deploy and training handles.
        /// </summary>
        private ReactiveSecond _deployTime;
        private ReactiveSecond _trainingTime;
        private ReactiveSecond _identifyTime;

        private PetData PetData { get; set; }

        /// <summary>
        /// Owner is taken from UIOperator.Instance, and every later call to Owner relies on it. The
        /// arrow buttons pass -1 or +1, with the shown pet, to Owner.SelectPet.
        /// </summary>
        public void Awake()
        {
            Owner = UIOperator.Instance;
            anim.Init(transform);
            TrainItemUsage = GetComponentInChildren<UIOperatorTrainItemUsage>();

            trainingButton.button.onClick.AddListener(OnClickTraining);
            deployButton.button.onClick.AddListener(OnClickDeploy);
            identifyButton.button.onClick.AddListener(OnClickIdentify);
            feedButton.onClick.AddListener(OnClickFeedFood);
            left.onClick.AddListener(() => OnClickNavigator(-1));
            right.onClick.AddListener(() => OnClickNavigator(1));

            cohesion.Init();
            iq.Init();
            pure.Init();
        }

        private void OnClickNavigator(int dir)
        {
            Owner.SelectPet(PetData, dir);
        }

        /// <summary>
        /// Feeding does nothing while the bowl still holds food. Otherwise it takes one PetFood
        /// item from the player; a null result means the player has none left and only shows a
        /// toast.
        /// </summary>
        private void OnClickFeedFood()
        {
            if (PetData.HasFood)
            {
                return;
            }

            var food = PlayerData.Data.UseItem(PlayerItemType.PetFood);
            if (food == null)
            {
                UITool.ShowLocalizedToast("UIOperator", "Pet/NoMoreFood");
                return;
            }

            // One of the first matching item in the player's bag goes into the bowl. The bowl
            // picture updates through the Food change event, not here.
            PetData.AddFood(food.id);
        }

        private UIOperator Owner { get; set; }

        private UIOperatorTrainItemUsage TrainItemUsage { get; set; }

        public bool IsShown { get; private set; }

        /// <summary>
        /// Disposes any earlier container before creating a new one, so calling Show twice without
        /// Hide leaves no old subscriptions running. It does not bind a pet; SetPet must follow.
        /// </summary>
        public void Show()
        {
            IsShown       = true;
            // ReSharper disable once ConstantConditionalAccessQualifier
            _closeDisposable?.Dispose();
            _closeDisposable = new CompositeDisposable();
            gameObject.SetActive(true);
        }
        private void UpdateButtons()
        {
            UpdateIdentifyButton();
            UpdateTrainingButton();
            UpdateDeployButton();
        }

        /// <summary>
        /// A foodId of 0 means an empty bowl, and the image is hidden. The lookup includes inactive
        /// children because the image itself may have been deactivated by an earlier empty-bowl
        /// call. Otherwise the sprite comes from the bag item config entry for that id.
        /// </summary>
        private void UpdateFoodBowl(int foodId)
        {
            var bowl = feedButton.transform.Find("Food").GetComponentInChildren<Image>(true);
            if (foodId == 0)
            {
                bowl.sprite = null;
                bowl.gameObject.SetActive(false);
                return;
            }

            var res = ConfigBagItem.FindOfId(foodId).res;
            UITool.SetImageSprite(bowl, AssetHelper.PetFood(res));
            bowl.gameObject.SetActive(true);
        }

        /// <summary>
        /// Add events are acted on only when they carry the pet shown here.
        /// </summary>
        private void OnPetDataAdd(PetData data)
        {
            if (data == PetData)
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// Deactivating first triggers OnDisable, which kills the icon tween. Disposing the
        /// container stops further change events before the owner is told the page has closed.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            _deployTime?.Destroy();
            _trainingTime?.Destroy();
            _closeDisposable.Dispose();
            Owner.OnPetDetailClose(PetData);
            Owner.OnBackTo();
            IsShown = false;
        }

        private void OnEnable()
        {
            anim.Popup();
        }

        private void OnDisable()
        {
            // Stops any travel tween, so its completion callback cannot run while the page is
            // hidden.
            petIcon.rectTransform.DOKill();
        }

        /// <summary>
        /// A linkOperator of 0 means no linked operator. The label is also hidden when the id is
        /// not found among the player's operators. When shown, the text is the operator's name
        /// followed by the localized "Pet/Own" string.
        /// </summary>
        private void UpdateLinkOperator()
        {
            if (PetData.linkOperator == 0)
            {
                operatorName.SetParentActive(false);
                return;
            }
            var op = PlayerData.Data.FindOperator(PetData.linkOperator);
            if (op != null)
            {
                UITool.SetLocalizedString(operatorName, "UIOperator", "Pet/Own", s => op.Config.name + s);
                UITool.SetImageSprite(operatorIcon, AssetHelper.OperatorIcon(op.Config.path));
                operatorName.SetParentActive(true);
            }
            else
            {
                operatorName.SetParentActive(false);
            }
        }

        /// <summary>
        /// Subscribes into _closeDisposable, which Show must already have created. Travel is drawn
        /// without a tween here, so the icon is only shown or hidden. Then every section is filled
        /// from the new pet.
        /// </summary>
        public void SetPet(PetData petData)
        {
            PetData = petData;
            PetData.OnChange.Subscribe(OnPetDataChange).AddTo(_closeDisposable);

            UpdatePetInfo();
            UpdateFoodBowl(petData.foodId);
            UpdateTravel(petData, false);
            UpdatePetSkill();
            UpdateLinkOperator();
            UpdatePetStats();
            UpdateButtons();
        }

        /// <summary>
        /// Remove and Evolve events change nothing here, and unknown event names return without any
        /// update.
        /// </summary>
        private void OnPetDataChange(PetDataEvent e)
        {
            switch (e.name)
            {
                case PetDataEventType.Add:
                    OnPetDataAdd(e.data);
                    break;
                case PetDataEventType.Remove:
                    break;
                case PetDataEventType.Deploy:
                    UpdateDeployButton();
                    break;
                case PetDataEventType.Food:
                    UpdateFoodBowl(e.data.foodId);
                    break;
                case PetDataEventType.Travel:
                    UpdateTravel(e.data, true);
                    break;
                case PetDataEventType.Evolve:
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Without a tween, the icon is visible only while the pet is not travelling. With a tween,
        /// a departing pet slides from x 0 to x 500 over one second and is hidden at the end. A
        /// returning pet is shown at x -500 and slides to 0.
        /// </summary>
        private void UpdateTravel(PetData petData, bool tween)
        {
            if (!tween)
            {
                petIcon.gameObject.SetActive(!petData.InJourney);
                return;
            }
            if (petData.InJourney)
            {
                var temp = petIcon.rectTransform.anchoredPosition;
                temp.x                      = 0f;
                petIcon.rectTransform.anchoredPosition = temp;
                petIcon.rectTransform.DOAnchorPosX(500f, 1f).SetEase(Ease.Flash).onComplete = () =>
                {
                    petIcon.gameObject.SetActive(false);
                };
            }
            else
            {
                petIcon.gameObject.SetActive(true);
                var temp = petIcon.rectTransform.anchoredPosition;
                temp.x                      = -500f;
                petIcon.rectTransform.anchoredPosition = temp;
                petIcon.rectTransform.DOAnchorPosX(0f, 1f).SetEase(Ease.Flash);
            }
        }

        private void UpdatePetInfo()
        {
            petName.text = PetData.Config.name;
            UITool.SetImageSprite(petIcon, AssetHelper.Pet(PetData.Config.path));
        }

        /// <summary>
        /// All three bars are scaled to 100. Only cohesion is clamped, so a cohesion of 130 shows
        /// "100.0/100.0" and a full bar, while iq and pure are shown as they are.
        /// </summary>
        private void UpdatePetStats()
        {
            iq.SetNum(PetData.iq, 100f);
            cohesion.SetNum(Mathf.Min(PetData.cohesion, 100f), 100);
            pure.SetNum(PetData.pure, 100f);
        }

        /// <summary>
        /// With no skill, the text is cleared. Otherwise skill.desc is formatted with "base+extra",
        /// the extra part coloured. The skill maximum follows in brackets, then a new line, the
        /// localized prefix and a range from 0 to the skill time length. For example, base 20,
        /// extra 5, maximum 8 and length 3 with hour suffix H give "…20+5…(8)", then "prefix
        /// 0H-3H".
        /// </summary>
        private void UpdatePetSkill()
        {
            var skill = PetData.Skill;
            if (skill == null)
            {
                skillDesc.text = string.Empty;
                return;
            }
            UITool.SetLocalizedString(skillDesc, "UIOperator", "Pet/SkillTime", s =>
            {
                int trainingTime = (int)PetData.GetSkillTimeLength();
                float timeMax = ConfigVariable.GetPetSkillMax(PetData.phase);
                float baseVal = PetData.GetSkillValue1;
                float extra = PetData.skillValue1;
                var subfix = LocalizationManager.Hour;
                var desc = baseVal.ToString("f0") + "+<color=#14a598>" + extra.ToString("f0") + "</color>";
                return string.Format(skill.desc, desc) + "(" + timeMax.ToString("f0") + ")\n" + s + " 0" + subfix + "-" + trainingTime.ToString() + subfix;
            });
        }

        /// <summary>
        /// Three states. An identified pet offers Release. An identifying pet shows a countdown
        /// whose callback is this same method, so when the timer ends the method runs again and
        /// shows the completed text. A pet not yet identified offers Identify.
        /// </summary>
        private void UpdateIdentifyButton()
        {
            if (PetData.Identified)
            {
                identifyButton.To(true);
                UITool.SetLocalizedString(identifyButton.Start, "UIOperator", "Pet/Release");
                return;
            }
            if (PetData.IsIdentifying())
            {
                identifyButton.To(false);
                if(!PetData.IsIdentifyComplete(out TimeSpan time))
                {
                    _identifyTime = UITool.SubscribeCountdown(identifyButton.Time, time.ToIntTotalSeconds(), _identifyTime, UpdateIdentifyButton);
                }
                else
                {
                    UITool.SetLocalizedString(identifyButton.Time, "UIOperator", "Pet/IdentifyComplete");
                }
            }
            else
            {
                identifyButton.To(true);
                UITool.SetLocalizedString(identifyButton.Start, "UIOperator", "Pet/Identify");
            }
        }

        /// <summary>
        /// Before the mind is opened, the button serves mind opening (Teach). After that it serves
        /// training. Both phases use the same pattern: a start label, a countdown that calls this
        /// method again, or a completed text.
        /// </summary>
        private void UpdateTrainingButton()
        {
            if (!PetData.MindOpened)
            {
                if (PetData.IsMindOpening())
                {
                    trainingButton.To(false);
                    if(!PetData.IsOpenMindComplete(out TimeSpan time))
                    {
                        _trainingTime = UITool.SubscribeCountdown(trainingButton.Time, time.ToIntTotalSeconds(), _trainingTime, UpdateTrainingButton);
                    }
                    else
                    {
                        UITool.SetLocalizedString(trainingButton.Time, "UIOperator", "Pet/TeachComplete");
                    }
                }
                else
                {
                    trainingButton.To(true);
                    UITool.SetLocalizedString(trainingButton.Start, "UIOperator", "Pet/Teach");
                }
                return;
            }
            if (PetData.IsTraining())
            {
                trainingButton.To(false);
                if (!PetData.IsTrainingComplete(out TimeSpan time))
                {
                    _trainingTime = UITool.SubscribeCountdown(trainingButton.Time, time.ToIntTotalSeconds(), _trainingTime, UpdateTrainingButton);
                }
                else
                {
                    UITool.SetLocalizedString(trainingButton.Time, "UIOperator", "School/TrainingCompleted");
                }
            }
            else
            {
                trainingButton.To(true);
                UITool.SetLocalizedString(trainingButton.Start, "UIOperator", "Training");
            }
        }

        /// <summary>
        /// A deployed pet offers Return. Otherwise, when IsDeployCooldown returns false, the
        /// remaining time it gives out is shown as a countdown; when it returns true, Deploy is
        /// offered.
        /// </summary>
        private void UpdateDeployButton()
        {
            if (PetData.IsDeployed)
            {
                deployButton.To(true);
                UITool.SetLocalizedString(deployButton.Start, "UIOperator", "Return");
                return;
            }
            if (!PetData.IsDeployCooldown(out var time))
            {
                deployButton.To(false);
                _deployTime = UITool.SubscribeCountdown(deployButton.Time, time.ToIntTotalSeconds(), _deployTime, UpdateDeployButton);
            }
            else
            {
                deployButton.To(true);
                UITool.SetLocalizedString(deployButton.Start, "UIOperator", "Deploy");
            }
        }

        /// <summary>
        /// Without a trainable operator, only a toast is shown. Otherwise the page hides itself and
        /// hands the callback to the owner's operator selector. Returning false from the callback
        /// rejects the chosen operator.
        /// </summary>
        private void SelectPetTrainer(Func<OperatorData, bool> action)
        {
            if (!PlayerData.Data.HasTrainableOperator())
            {
                UITool.ShowLocalizedToast("UIOperator", "NoOpValid");
                return;
            }

            gameObject.SetActive(false);
            Owner.AsOperatorSelector(action);
        }

        /// <summary>
        /// Mind not opened: if teaching has not started, an operator is picked; if it is running,
        /// the player is offered a gem skip; if it is finished, it is completed. Mind opened: if
        /// training is not allowed, a toast is shown; otherwise training is started, skipped or
        /// completed in the same way.
        /// </summary>
        private void OnClickTraining()
        {
            if (!PetData.MindOpened)
            {
                if (!PetData.IsMindOpening())
                {
                    SelectPetTrainer(data =>
                    {
                        // An accepted operator reopens the pet page and reactivates this page,
                        // which SelectPetTrainer hid, before teaching starts.
                        if(!data.IsTrainable) {return false;}
                        Owner.OpenPetPage(true);
                        gameObject.SetActive(true);
                        if (PetData.StartOpenMind(data.id))
                        {
                            UpdateTrainingButton();
                            UITool.ShowLocalizedToast("UIOperator", "Pet/TeachStart");
                        }
                        else
                        {
                            Dbg.ErrorT(this, "StartOpenMind Failed: " + data.id);
                        }
                        return true;
                    });
                }
                else if (!PetData.IsOpenMindComplete(out int cost))
                {
                    if (UITool.EnoughGems(cost))
                    {
                        UIMessage.ShowAsDouble(message =>
                        {
                            message.AsPaymentMessage(PlayerItemType.Gems, cost, "UIOperator", "Pet/SkipTeachTime");
                        }, () =>
                        {
                            // Local completion and the gem deduction happen only in the callback
                            // of the sent message, so a cancelled prompt changes nothing.
                            MsgHelper.Send("SkipPetMindOpenTime", _ =>
                            {
                                PetData.MindOpenComplete();
                                OnMindOpenSuccess();
                                PlayerData.Data.AddGems(-cost, true);
                            });
                        });
                    }
                }
                else
                {
                    PetData.MindOpenComplete();
                    OnMindOpenSuccess();
                }
                return;
            }
            if (!PetData.CanTrain())
            {
                UITool.ShowLocalizedToast("UIOperator", "TrainInvalidCauseDeployed");
            }
            else if (!PetData.IsTraining())
            {
                SelectPetTrainer(data =>
                {
                    if(!data.IsTrainable) {return false;}
                    Owner.OpenPetPage(true);
                    gameObject.SetActive(true);
                    if (PetData.StartTraining(data.id))
                    {
                        UpdateTrainingButton();
                        UITool.ShowLocalizedToast("UIOperator", "School/TrainingStart");
                    }
                    else
                    {
                        Dbg.ErrorT(this, "StartTraining Failed: " + data.id);
                    }
                    return true;
                });
            }
            else if (!PetData.IsTrainingComplete(out int cost))
            {
                if (UITool.EnoughGems(cost))
                {
                    UIMessage.ShowAsDouble(message =>
                    {
                        message.AsPaymentMessage(PlayerItemType.Gems, cost, "UIOperator", "School/SkipTrainingTime");
                    }, () =>
                    {
                        // This skip does not complete the training itself here, because
                        // OnTrainingSuccess calls CompleteTraining.
                        MsgHelper.Send("SkipPetTrainingTime", _ =>
                        {
                            OnTrainingSuccess();
                            PlayerData.Data.AddGems(-cost, true);
                        });
                    });
                }
            }
            else
            {
                OnTrainingSuccess();
            }
        }

        private void OnMindOpenSuccess()
        {
            UpdatePetStats();
            UpdatePetSkill();
            UpdateTrainingButton();
            UpdateLinkOperator();
            UITool.ShowLocalizedToast("UIOperator", "Pet/TeachComplete");
        }

        /// <summary>
        /// CompleteTraining returns whether the pet evolved, and that flag picks the toast. Name
        /// and icon are reread together with stats, skill and button.
        /// </summary>
        private void OnTrainingSuccess()
        {
            var evolve = PetData.CompleteTraining();
            UpdatePetStats();
            UpdateTrainingButton();
            UpdatePetInfo();
            UpdatePetSkill();
            UITool.ShowLocalizedToast("UIOperator", evolve ? "Pet/Evolved" : "TrainingSuccess");
        }

        private void OnIdentifySuccess()
        {
            UpdatePetStats();
            UpdatePetSkill();
            UpdateIdentifyButton();
            UITool.ShowLocalizedToast("UIOperator", "Pet/IdentifyComplete");
        }

        /// <summary>
        /// Checks run in order: training blocks deploying, then a running cooldown blocks it. When
        /// the owner is in deploying mode, the pet goes straight into the owner's DeployingRoom,
        /// and the owner closes on success. Otherwise a deployed pet asks to be recalled, a
        /// deployable pet opens the hotel build view as a deployer, and any other case shows a
        /// failure toast.
        /// </summary>
        private void OnClickDeploy()
        {
            if (PetData.IsTraining())
            {
                UITool.ShowLocalizedToast("UIOperator", "DeployInvalidCauseTraining");
                return;
            }

            if (!PetData.IsDeployCooldown(out var time))
            {
                UITool.ShowLocalizedToast("UIOperator", "DeployInCd");
                return;
            }

            if (!Owner.IsDeploying)
            {
                if (PetData.IsDeployed)
                {
                    UIMessage.ShowAsDouble("UIOperator", "RecallConfirm", () =>
                    {
                        if (Deployer.instance.Recall(PetData))
                        {
                            UpdateDeployButton();
                        }
                    });
                }
                else if (PetData.CanDeploy())
                {
                    UIHotelManage.OpenBuild(manage =>
                    {
                        manage.AsDeployer(PetData);
                    });
                }
                else
                {
                    UITool.ShowLocalizedToast("UIOperator", "DeployFailed");
                }
            }
            else
            {
                if (Deployer.instance.DeployToRoom(PetData, Owner.DeployingRoom))
                {
                    Owner.Close();
                    UpdateDeployButton();
                }
            }
        }

        /// <summary>
        /// An identified pet asks to confirm release, showing the release amount for its phase with
        /// no decimals, and hides the page once released. Otherwise identifying is started, skipped
        /// for gems or completed, following the same pattern as training.
        /// </summary>
        private void OnClickIdentify()
        {
            if (PetData.Identified)
            {
                UIMessage.ShowAsDouble(message =>
                {
                    UITool.GetLocalizedText("UIOperator", "Pet/ConfirmRelease", s =>
                    {
                        message.SetMessage(string.Format(s, ConfigVariable.GetPetRelease(PetData.phase).ToString("f0")));
                    });
                }, () =>
                {
                    // ReSharper disable once HeapView.DelegateAllocation
                    PetData.Release(PetData);
                    Hide();
                });
            }
            else
            {
                if (!PetData.IsIdentifying())
                {
                    PetData.StartIdentify();
                    UpdateIdentifyButton();
                    UITool.ShowLocalizedToast("UIOperator", "Pet/IdentifyStart");
                }
                else if (!PetData.IsIdentifyComplete(out int cost))
                {
                    if (UITool.EnoughGems(cost))
                    {
                        UIMessage.ShowAsDouble(message =>
                        {
                            message.AsPaymentMessage(PlayerItemType.Gems, cost, "UIOperator", "Pet/SkipIdentifyTime");
                        }, () =>
                        {
                            MsgHelper.Send("SkipPetIdentifyTime", _ =>
                            {
                                PetData.IdentifyComplete();
                                OnIdentifySuccess();
                                PlayerData.Data.AddGems(-cost, true);
                            });
                        });
                    }
                }
                else
                {
                    PetData.IdentifyComplete();
                    OnIdentifySuccess();
                }
            }
        }
    }
}
