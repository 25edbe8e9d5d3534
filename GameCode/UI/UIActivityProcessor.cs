/*
 * Shows the player's accumulated earnings in the current activity as a filled bar with one star
 * per goal. OnStart lays the stars along the bar in proportion to their goal amounts, then follows
 * the totalEarn stream. Each change updates the label, the bar and the star sprites. After setup,
 * bar changes are tweened, and a bloom effect spawns on each star whose threshold the bar passes
 * during the tween.
 */
using System;
using Core;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIActivityProcessor : MonoBehaviour
    {
        public Text totalEarn;
        public SlicedFilledImage progress;
        public UIListItemRectTransformPool goalStars;
        public Sprite blackStar;
        public Sprite goldStar;
        /// <summary>
        /// False while OnStart subscribes, so a value delivered during subscription is applied
        /// without a tween.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Because this property is named Config, it hides the Config namespace inside the class,
        /// which is why static members are reached through global::Config.
        /// </summary>
        private Config.ConfigActivity.Data Config => Data.HotelData.Data.activityData.config;

        public void OnStart()
        {
            // Without activity config nothing is shown and the object stays as it was.
            if (this.Config == null)
                return;
            this._started = false;
            this.gameObject.SetActive(true);
            this.CreateGoalStars();
            Data.HotelData.Data.activityData.totalEarn
                .Subscribe(this.OnTotalEarnChange).AddTo(this);
            this._started = true;
        }

        private void OnTotalEarnChange(double earn)
        {
            this.totalEarn.text = UITool.ToCurrencyString(earn, "C");
            this.SetCurrEarnProgress((float) earn, this._started);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(
            SlicedFilledImage target, float endValue, float duration)
        {
            // Example: an end value of 1.3 is clamped to 1, and -0.2 to 0.
            if (endValue > 1.0)
                endValue = 1f;
            else if (endValue < 0.0)
                endValue = 0.0f;
            TweenerCore<float, float, FloatOptions> tweenerCore =
                DOTween.To(() => target.fillAmount, x => target.fillAmount = x, endValue, duration);
            // Setting the target ties the tween to the image, so DOTween can find or kill it by
            // that image.
            tweenerCore.SetTarget(target);
            return tweenerCore;
        }

        private void SetCurrEarnProgress(float earn, bool tween = false)
        {
            // Example: earn 350 with MaxGoal 1000 gives 0.35. The untweened path assigns this
            // ratio as is, while the tween path clamps it to 0..1.
            float targetFillAmount = (float) (earn / this.Config.MaxGoal);
            if (!tween)
            {
                this.progress.fillAmount = targetFillAmount;
            }
            else
            {
                double dmax = this.Config.MaxGoal;
                // Updated at the end of every tween frame, so a goal fires only in the frame where
                // the fill first moves past it.
                float prevFillAmount = this.progress.fillAmount;
                DOFillAmount(this.progress, targetFillAmount, 1f).onUpdate = () =>
                {
                    float fillAmount = this.progress.fillAmount;
                    for (int index = 1; index <= global::Config.ConfigActivity.MaxGoalCount; ++index)
                    {
                        Config.ConfigActivity.Data config = this.Config;
                        if (config != null)
                        {
                            float goalFillAmount = (float) (config.GetGoalOfIndex(index).Item1 / dmax);
                            // Example: goal 250 of 1000 sits at 0.25 and fires when the fill moves
                            // from 0.24 to 0.26.
                            if (prevFillAmount < goalFillAmount && fillAmount >= goalFillAmount)
                            {
                                // Goals are numbered from 1, while pool items are indexed from 0.
                                RectTransform activeOfIndex = this.goalStars.pool.GetActiveOfIndex(index - 1);
                                Transform transform = ClassSingleton<PoolManager>.instance
                                    .SpawnMany<Transform>("ui_bloom01", Vector2.zero).transform;
                                transform.SetParent(
                                    activeOfIndex.GetComponentInChildren<Image>().transform, false);
                                // The pooled effect is parented to the star image and centred on
                                // it.
                                transform.localPosition = Vector3.zero;
                            }
                        }
                    }

                    prevFillAmount = fillAmount;
                };
            }

            // Star sprites switch at once to match the final earn value, without waiting for the
            // tween; a star turns gold once earn reaches its goal amount.
            for (int index = 1; index <= global::Config.ConfigActivity.MaxGoalCount; ++index)
            {
                (double Item1, Config.PlayerItem Item2) goalOfIndex = this.Config.GetGoalOfIndex(index);
                RectTransform activeOfIndex = this.goalStars.pool.GetActiveOfIndex(index - 1);
                if (activeOfIndex != null)
                    activeOfIndex.GetComponentInChildren<Image>().sprite =
                        earn >= goalOfIndex.Item1 ? this.goldStar : this.blackStar;
            }
        }

        private void CreateGoalStars()
        {
            this.goalStars.Init(global::Config.ConfigActivity.MaxGoalCount);
            double maxGoal = this.Config.MaxGoal;
            // The layout is cast to a RectTransform; its width is the bar length used to place
            // stars.
            float width = ((RectTransform) this.goalStars.layout).rect.width;
            for (int index = 1; index <= global::Config.ConfigActivity.MaxGoalCount; ++index)
            {
                // Declared inside the loop, so each click handler captures its own goal.
                var goal = this.Config.GetGoalOfIndex(index);
                RectTransform rectTransform = this.goalStars.SpawnItem();
                rectTransform.GetComponentInChildren<TMPro.TextMeshProUGUI>().text =
                    UITool.ToCurrencyString(goal.Item1, "C");
                // Position is proportional to the goal: width 600 and goal 250 of 1000 give x 150.
                rectTransform.anchoredPosition = new Vector2(width * (float) (goal.Item1 / maxGoal), 0f);
                rectTransform.GetComponentInChildren<Button>().onClick
                    .AddListener(() => this.PreviewReward(goal.Item2));
            }
        }

        private void PreviewReward(Config.PlayerItem rewardData)
        {
            // Opens the reward window with a localized title and the goal's reward.
            UIController<UIReward>.OpenUI(ctrl =>
            {
                UITool.GetLocalizedText("UIString", "TargetReward", s => ctrl.SetTitle(s));
                ctrl.SetReward(rewardData);
            });
        }
    }
}
