/*
 * Runs a prize wheel. A click while idle shows an ad, and the ad callback picks the reward. The
 * wheel then accelerates, holds top speed for a fixed time and slows down toward the chosen slot.
 * The reward tier depends on the player's accumulated cash compared with two configured steps.
 * Within the tier, a config entry is drawn by weight and mapped to a random slot showing that
 * item. Board rotation happens in OnUpdate whenever the state is not Idle, and the Draw handlers
 * adjust the speed and the state lengths.
 */
namespace GameCode.UI
{
    using System.Linq;
    using Config;
    using Core;
    using GameCode.Data;
    using UniRx;
    using UnityEngine;

    public class UILuckyDraw : UIController<UILuckyDraw>
    {
        public Transform board;
        public ItemSlot[] slots;
        public TMPro.TextMeshProUGUI withdrawCash;
        public float acceleration = 20;
        public float maxSpeed = 360;
        public float time2 = 3f;
        private SimpleState _state = new SimpleState(3);
        private ItemSlot _rewardItem;
        private float _currSpeed, _slowDown, _currAngle, _targetAngle;

        ConfigLuckyDraw.Data GetItemByTier(int tier)
        {
            // Makes a weighted pick among all lucky-draw config entries of the given tier.
            return ConfigSource<ConfigLuckyDraw.Data>.RandomWeight(ConfigLuckyDraw.FindAll().Where(item => item.tier == tier).ToArray());
        }

        ItemSlot GetItem(int tier)
        {
            var data = GetItemByTier(tier);
            // Several slots may show the same item, so one of them is chosen at random and given
            // the picked config entry, which supplies the reward quantity.
            var slot = slots.Where(slot => slot.item == data.item).ToArray().Random();
            slot.Data = data;
            return slot;
        }

        enum State
        {
            Idle,
            Draw1,
            Draw2,
            Draw3
        }

        protected override void OnAwake()
        {
            _state = this.CreateStateEnums<State>();
            InitItems();
        }

        protected override void OnOpen()
        {
            base.OnOpen();
            _state.FireState((int) State.Idle);
            // Every open starts the wheel at angle zero in the Idle state.
            board.localEulerAngles = Vector3.zero;
            // Refreshes the cash label whenever total cash changes; the subscription is added to
            // closeDisposable.
            LuckyDrawData.Data.totalCash.SubscribeCTM(f => UpdateWithdrawCash()).AddTo(closeDisposable);
        }

        private void InitItems()
        {
            // Splits the circle evenly in slot order; for example, 8 slots give 45-degree sectors
            // of 0 to 45, 45 to 90, and so on.
            var sectionAngle = 360f / slots.Length;
            var currZ = 0f;
            for (var i = 0; i < slots.Length; i++)
            {
                var slot = slots[i];
                slot.StartZ = currZ;
                slot.EndZ = currZ + sectionAngle;
                currZ += sectionAngle;
            }
        }

        private void UpdateWithdrawCash()
        {
            withdrawCash.text = LuckyDrawData.Data.totalCash.Value.ToCurrencyString();
        }

        ItemSlot GetRewardItem()
        {
            // Cash below step 1 gives tier 1, cash below step 2 gives tier 2, and anything else
            // gives tier 3. For example, with steps 10 and 50, cash of 30 gives tier 2.
            var cash = LuckyDrawData.Data.totalCash.Value;
            var one = ConfigVariable.GetLuckyDrawStep(1);
            if (cash < one) return GetItem(1);
            var two = ConfigVariable.GetLuckyDrawStep(2);
            if (cash < two) return GetItem(2);
            return GetItem(3);
        }

        void StartDraw()
        {
            _rewardItem = GetRewardItem();
            _state.FireState((int)State.Draw1);
        }

        public void OnClickDraw()
        {
            if (_state.IsState((int) State.Idle))
            {
                // The draw begins only from the ad callback, and clicks during a spin are ignored.
                UITool.ShowAd("Lucky_Draw", StartDraw);
            }
        }

        public void OnClickWithdraw()
        {
            UIMessage.ShowAsSingle("UIString", "WithdrawError");
        }

        public override void OnUpdate(float deltaTime)
        {
            _state.Update(deltaTime);
            // Rotation is applied here for every non-idle state, so the Draw handlers only change
            // _currSpeed.
            if (!_state.IsState((int) State.Idle))
            {
                board.Rotate(0, 0, _currSpeed * deltaTime);
            }
        }

        private void OnDraw1Enter()
        {
            _currSpeed = 0;
        }

        private void OnDraw1Update(float deltaTime)
        {
            _currSpeed += acceleration * deltaTime;
            // With the default values, reaching 360 at an acceleration of 20 per second takes 18
            // seconds.
            if (_currSpeed >= maxSpeed)
            {
                _state.FireState((int) State.Draw2);
            }
        }

        private void OnDraw2Enter()
        {
            // Holds top speed for time2 seconds, and completing this state moves on to Draw3.
            _state.current.length = time2;
        }

        private void OnDraw2Complete()
        {
            _state.FireState((int) State.Draw3);
        }

        private void OnDraw3Enter()
        {
            var targetZ = _rewardItem.GetZ();
            // Adds two extra full turns so the wheel keeps spinning before it reaches the target
            // angle.
            _targetAngle = targetZ + 720;
            _currAngle = board.localEulerAngles.z;
            var distance = _targetAngle - _currAngle;
            // Uniform deceleration from speed v to 0 over distance d takes 2d/v seconds. For
            // example, 900 degrees at 360 degrees per second takes 5 seconds with a slowdown of 72
            // degrees per second squared.
            var time = 2 * distance / _currSpeed;
            _slowDown = -_currSpeed / time;
            _state.current.length = time;
        }

        private void OnDraw3Update(float deltaTime)
        {
            _currSpeed += _slowDown * deltaTime;
            _currAngle += _currSpeed;
        }

        void OnDraw3Complete()
        {
            _currSpeed = 0;
            _state.FireState((int) State.Idle);
            // A ThankYou result grants nothing, and only a message is shown.
            if (_rewardItem.item == ConfigLuckyDraw.LuckyItem.ThankYou)
            {
                UIMessage.ShowAsSingle("UIString", "ThankYou");
            }
            else
            {
                var config = _rewardItem.Data;
                AddReward(config);
                UIController<UIReward>.OpenUI(ctrl =>
                {
                    UITool.GetLocalizedText("UIString", "TargetReward", ctrl.SetTitle);
                    ctrl.SetReward0(ConfigLuckyDraw.Convert(config.item), config.quantity);
                });
            }
        }

        void AddReward(ConfigLuckyDraw.Data data)
        {
            switch (data.item)
            {
                // Items other than cash, coins and gems add nothing, and the gem quantity is
                // truncated to an int.
                default: return;
                case ConfigLuckyDraw.LuckyItem.Cash:
                    LuckyDrawData.Data.AddCash(data.quantity);
                    break;
                case ConfigLuckyDraw.LuckyItem.Coin:
                    HotelData.Data.AddMoney(data.quantity);
                    break;
                case ConfigLuckyDraw.LuckyItem.Gems:
                    PlayerData.Data.AddGems((int)data.quantity);
                    break;
            }
        }
    }
}
