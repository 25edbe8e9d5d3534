/*
 * Watches game state for every achievement that has not reached QuestStatus.End and marks each one
 * complete once its condition holds. StartSystem picks a handler by reflection from the
 * achievement's type. Each handler checks its condition at once and, if it does not hold yet,
 * subscribes to the matching reactive value or message. When the condition is met,
 * CompleteAchievement moves the achievement to Complete, broadcasts the result and drops the
 * watcher. NotifyCompleteAchievements later opens the reward window for a completed achievement
 * that is not hidden.
 */
using System;
using System.Reflection;
using Config;
using Core;
using GameCode.Data;
using GameCode.UI;
using UniRx;

namespace GameCode
{
    public class AchievementSystem : ClassGameSystem<AchievementSystem>
    {
        /// <summary>
        /// Created in StartSystem, so StartSystem must run before any handler adds to it; disposing
        /// it in OnDestroy ends every subscription added with AddTo at once.
        /// </summary>
        private CompositeDisposable _achievementDisposable;

        public void StartSystem()
        {
            _achievementDisposable = new CompositeDisposable();
            foreach (var config in ConfigAchievement.FindAll(true))
            {
                // Only End is skipped, so an achievement in any other status, Complete included,
                // gets a watcher again on each start.
                if (PlayerData.Data.GetAchievementStatus(config.id) != QuestStatus.End)
                {
                    RegisterAchievements(config);
                }
            }
        }

        protected override void OnDestroy()
        {
            _achievementDisposable.Dispose();
        }

        private void RegisterAchievements(ConfigAchievement.Data config)
        {
            // The handler name is the type's text plus "Achievement": for example, type HotelStar
            // resolves to the private method HotelStarAchievement, which takes the config as its
            // only argument.
            var methodName = config.type.ToString() + "Achievement";
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            // If no private instance method has that name, the null-conditional call does nothing
            // and the achievement is never watched.
            method?.Invoke(this, new object[]{config});
        }
        
        private void HotelStarAchievement(ConfigAchievement.Data config)
        {
            var target = config.GetTarget<ConfigAchievement.HotelStarTarget>();
            if (target == null) return;
            // Hotel-scoped achievements are only watched while their own hotel is the current one.
            if (target.hotelId != HotelData.HotelId)
                return;
            // Still null during the first call to Done below, so an immediate success skips the
            // disposal through ?. and never subscribes.
            IDisposable starDispose = null;
            bool Done()
            {
                if (HotelData.Data.Stars >= target.starRequire)
                {
                    CompleteAchievement(config);
                    starDispose?.Dispose();
                    return true;
                }
                return false;
            }

            // Example: starRequire 3 with 2 stars returns false and subscribes; when stars reaches
            // 3 the callback completes the achievement and disposes its own subscription.
            if (Done()) return;
            starDispose = HotelData.Data.stars.SubscribeSilent(i => Done()).AddTo(_achievementDisposable);
        }
        
        private void HotelEarnAchievement(ConfigAchievement.Data config)
        {
            var target = config.GetTarget<ConfigAchievement.HotelEarnTarget>();
            if (target == null) return;
            if (target.hotelId != HotelData.HotelId) 
                return;
            IDisposable earnDispose = null;
            bool Done()
            {
                if (HotelData.Data.Coin.totalEarn >= target.totalEarn)
                {
                    CompleteAchievement(config);
                    earnDispose?.Dispose();
                    return true;
                }
                return false;
            }

            if (Done()) return;
            // Every coin change re-checks Coin.totalEarn, the running total earned, not the
            // current balance.
            earnDispose = HotelData.Data.Coin.RCoin.SubscribeSilent(i => Done()).AddTo(_achievementDisposable);
        }
        
        private void HotelBrokeAchievement(ConfigAchievement.Data config)
        {
            IDisposable brokeDispose = null;
            // Completes when the coin value the subscription reports is zero or below; there is no
            // upfront check, so only a value the subscription delivers counts.
            brokeDispose = HotelData.Data.Coin.RCoin.SubscribeSilent( c =>
            {
                if (c <= 0)
                {
                    CompleteAchievement(config);
                    brokeDispose?.Dispose();
                }
            }).AddTo(_achievementDisposable);
        }
        
        private void ActiveAdAchievement(ConfigAchievement.Data config)
        {
            var target = config.GetTarget<ConfigAchievement.ActiveAdTarget>();
            if (target == null) return;
            bool CheckAd()
            {
                if (HotelData.Data.adData.AdType == target.adType)
                {
                    CompleteAchievement(config);
                    return true;
                }
                return false;
            }

            if (CheckAd()) return;
            // The config is passed as the registration target, so UnRegisterAllByTarget in
            // CompleteAchievement removes this listener.
            ClassSingleton<Telecaster>.instance.Register<AdsData>(Msg.StartAd, o => CheckAd(), config);
        }
        
        private void ManagerGetsAchievement(ConfigAchievement.Data config)
        {
            var target = config.GetTarget<ConfigAchievement.ManagerGetsTarget>();
            if (target == null) return;

            IDisposable managerDispose = null;
            bool TryToAdd()
            {
                if (PlayerData.Data.Operators.Count >= target.count)
                {
                    CompleteAchievement(config);
                    managerDispose?.Dispose();
                    return true;
                }
                return false;
            }

            if (TryToAdd()) return;
            // Only additions to Operators trigger a re-check; a removal never completes the
            // achievement.
            managerDispose = PlayerData.Data.Operators.ObserveAdd().Subscribe(add =>
            {
                TryToAdd();
            }).AddTo(_achievementDisposable);
        }
        
        private void TotalGemsAchievement(ConfigAchievement.Data config)
        {
            var target = config.GetTarget<ConfigAchievement.TotalGemsTarget>();
            if (target == null) return;
            IDisposable gemsDispose = null;
            bool TryToAdd()
            {
                if (PlayerData.Data.TotalGems >= target.gems)
                {
                    CompleteAchievement(config);
                    gemsDispose?.Dispose();
                    return true;
                }
                return false;
            }

            if (TryToAdd()) return;
            // Any change in gems re-checks PlayerData.TotalGems against the target.
            gemsDispose = PlayerData.Data.Gems.RGems.SubscribeSilent(u => TryToAdd()).AddTo(_achievementDisposable);
        }

        private void AnyPayAchievement(ConfigAchievement.Data config)
        {
            // The UniRxDisposer box lets the callback reach a subscription that is assigned only
            // after Subscribe returns; it is not added to _achievementDisposable and is disposed
            // on the first successful purchase.
            var dsp = new UniRxDisposer();
            dsp.disposable = ClassSingleton<PurchasingManager>.instance.OnPurchaseComplete.Subscribe(success =>
            {
                if (success)
                {
                    CompleteAchievement(config);
                    dsp.disposable?.Dispose();
                }
            }); 
        }
        
        private void FirstChargeAchievement(ConfigAchievement.Data config)
        {
            // Uses the same condition as AnyPay: the first successful purchase completes it.
            AnyPayAchievement(config);
        }

        private void CompleteAchievement(ConfigAchievement.Data config)
        {
            // The listener cleanup below runs whether or not ForwardAchievement returns a result
            // to broadcast.
            var forward = PlayerData.Data.ForwardAchievement(config, QuestStatus.Complete);
            if (forward != null)
            {
                ClassSingleton<Telecaster>.instance.SendT(forward);
            }
            ClassSingleton<Telecaster>.instance.UnRegisterAllByTarget(config);
        }

        public void NotifyCompleteAchievements(bool rightNow = false)
        {
            if (rightNow)
            {
                DoNotifyCompleteAchievements();
            }
            else
            {
                // Without rightNow, the work goes to UITool.UIMainOnlyAction with this system as
                // owner instead of running here.
                UITool.UIMainOnlyAction(DoNotifyCompleteAchievements, this);                
            }
        }
        
        private void DoNotifyCompleteAchievements()
        {
            foreach (var data in PlayerData.Data.Achievements)
            {
                if (data.Status == QuestStatus.Complete && !data.Config.Hide)
                {
                    UIController<UIQuestReward>.OpenUI(reward => {
                        reward.AsAchievement(data);
                    });
                    // Only the first completed, non-hidden achievement opens a reward window per
                    // call.
                    break;
                }
            }
        }
    }
}
