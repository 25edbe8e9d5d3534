/*
 * One training slot on the school screen. UpdateSlot picks the Locked state for a null slot, Empty
 * for an empty one, and Took otherwise, which shows the student's avatar and a countdown. The
 * countdown comes from UITool.SubscribeCountdown, which reuses _trainingTimeLeft and reruns
 * UpdateTrainingText when it ends, swapping in the completed text. OnDisable destroys it. The
 * button handlers unlock a locked slot with gems, finish or stop training after a confirmation, or
 * open the operator bag to pick a trainee.
 */
using Config;
using Core;
using GameCode.Data;
using SDK;
using UniRx;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace GameCode.UI
{
    public class UISchoolTrainSlot : MonoBehaviour
    {
        public Image avatar;
        public Text timeLeft;

        public SchoolSlotData Slot { get; set; }
        private ConfigSchool.Data Config { get; set; }

        private UIStateHelper _helper;
        private ReactiveSecond _trainingTimeLeft;

        private void Awake()
        {
            _helper = GetComponent<UIStateHelper>();
        }

        /// <summary>
        /// Re-renders with the slot and config stored by the last UpdateSlot call.
        /// </summary>
        public void UpdateSlot()
        {
            UpdateSlot(Slot, Config);
        }

        public void UpdateSlot(SchoolSlotData slot, ConfigSchool.Data config)
        {
            Slot = slot;
            Config = config;
            if (slot == null)
            {
                _helper.SetState("Locked");
            }
            else if (slot.IsEmpty)
            {
                _helper.SetState("Empty");
            }
            else
            {
                _helper.SetState("Took");
                UITool.SetImageSprite(avatar, AssetHelper.OperatorIcon(slot.Student.Config.path));
                UpdateTrainingText(slot);
            }
        }

        private void UpdateTrainingText(SchoolSlotData slot)
        {
            if (!slot.IsTrainingComplete(out var trainingTimeLeft))
            {
                // The previous ReactiveSecond is passed in and the returned one is stored. When
                // time runs out the callback reruns this method, which now finds training
                // complete.
                _trainingTimeLeft = UITool.SubscribeCountdown(timeLeft, (int)trainingTimeLeft.ToIntTotalSeconds(),
                    _trainingTimeLeft, () => { UpdateTrainingText(slot); });
            }
            else
            {
                UITool.SetLocalizedString(timeLeft, "UIOperator", "School/TrainingCompleted");
            }
        }

        private void OnDisable()
        {
            _trainingTimeLeft?.Destroy();
        }

        public void OnClickUnlock()
        {
            // Only a locked slot (Slot null) whose unlock type is Gems continues. Config must
            // already be set by UpdateSlot.
            if (Slot != null || Config.unlockType != SchoolUnlockType.Gems)
                return;
            // The cast truncates, so an unlockValue of 49.9 costs 49 gems.
            int cost = (int)Config.unlockValue;
            // Gems are checked before the dialog but deducted only when the player confirms.
            if (!UITool.EnoughGems(cost))
                return;
            UIMessage.ShowAsDouble(message =>
            {
                message.AsPaymentMessage(PlayerItemType.Gems, (float)cost, "UIOperator", "School/UnlockSlot");
            }, () =>
            {
                PlayerData.Data.AddGems(-cost, true);
                // UnlockSlot's returned slot is rendered at once, moving the view out of the
                // Locked state.
                UpdateSlot(PlayerData.Data.School.UnlockSlot(Config.id), Config);
            });
        }
        
        public void OnClickFinishOrStopTraining()
        {
            // One button finishes completed training and stops unfinished training, and each
            // action asks for confirmation first.
            if (Slot.IsTrainingComplete(out _))
            {
                UIMessage.ShowAsDouble("UIOperator", "School/FinishTraining", () => { PlayerData.Data.School.FinishTraining(Slot); });
            }
            else
            {
                UIMessage.ShowAsDouble("UIOperator", "School/StopTraining", () => { PlayerData.Data.School.StopTraining(Slot); });
            }
        }

        public void OnClickStartTraining()
        {
            // A slot that is already taken ignores this click.
            if (Slot.IsEmpty)
            {
                if (PlayerData.Data.HasTrainableOperator())
                {
                    UIOperator.OpenBag(op =>
                    {
                        // For a trainable operator the selector callback opens its detail as a
                        // student selector and returns true. Otherwise it shows the TrainError
                        // toast and returns false.
                        op.AsOperatorSelector(data =>
                        {
                            if (data.IsTrainable)
                            {
                                op.OpenOperatorDetail(data).AsTrainStudentSelector();

                                return true;
                            }
                            UITool.ShowLocalizedToast("UIOperator", "School/TrainError");

                            return false;
                        });
                    });

                }
                else
                {
                    UITool.ShowLocalizedToast("UIOperator", "NoOpValid");
                }
            }
        }
    }
}
