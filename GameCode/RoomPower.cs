/*
 * Shows a pulsing video bubble in a power room that lets the player rent power by watching an ad,
 * and hides it while a rent is active. The bubble loads in Awake, and OnInitRoom places it at the
 * room centre and wires its click. Each build sets its visibility from the rent state. While power
 * is rented, a subscription on the rent data's changes watches for expiry, then restores the
 * bubble with a toast.
 */
using System;
using Config;
using DG.Tweening;
using GameCode.Data;
using GameCode.UI;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GameCode
{
    public class RoomPower : Room
    {
        AsyncAddressGameObject _rentBubble;
        private PowerRoomData _data;
        private IDisposable _rentSubscriber;
        /// <summary>
        /// Reads the loaded bubble instance, so it is meaningful only after the instantiation in
        /// OnInitRoom has completed.
        /// </summary>
        public Vector2 BubblePos => _rentBubble.instance.transform.position;

        protected override void Awake()
        {
            base.Awake();
            _rentBubble = new AsyncAddressGameObject("Video/RentBubble");
        }

        protected override void OnRoomDestroy()
        {
            // Stops the rent-expiry subscription so changes to the rent data no longer call into
            // this room after it is gone.
            _rentSubscriber?.Dispose();
        }

        protected override void OnInitRoom()
        {
            _data = (PowerRoomData) roomData;
            _rentBubble.Instantiate(transform).OnSuccess(o =>
            {
                o.transform.position = AreaCenter;
                o.GetComponentInChildren<PointerClick>().AddListener(OnClickVideoPower);
            });
        }

        protected override void OnBuildRoom()
        {
            base.OnBuildRoom();
            UpdatePowerRent();
        }

        /// <summary>
        /// Active rent: hide the bubble and watch for expiry; no rent: show the bubble again.
        /// </summary>
        void UpdatePowerRent()
        {
            if (_data.PowerInRent())
            {
                StartRentTime();
                ShowVideoRentButton(false);
            }
            else
            {
                ShowVideoRentButton(true);
            }
        }

        void ShowVideoRentButton(bool show)
        {
            _rentBubble.SafeInvoke(o =>
            {
                o.SetActive(show);
                if (show)
                {
                    // Loops forever (-1) with Yoyo, so the punch repeats until DOKill in the hide
                    // branch stops it.
                    o.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 1, 1, 0).SetLoops(-1,LoopType.Yoyo);
                }
                else
                {
                    o.transform.DOKill();
                }
            });
        }

        void OnClickVideoPower()
        {
            UIMessage.ShowAsDouble(message =>
            {
                message.message.SetLocalizedString("UIString", "Rent/PowerVideo",
                    s => string.Format(s, ConfigVariable.GetVideoRentPower().ToString()));
                message.AsVideo(() =>
                {
                    // During the novice guide the reward is granted straight away without playing
                    // an ad.
                    if (GuideSystem.CurrentIs("Guide_Novice"))
                    {
                        OnRentPowerSuccess();
                    }
                    else
                    {
                        "Video_PowerRent".ShowAd(OnRentPowerSuccess);
                    }
                });
            });
        }

        private void OnRentPowerSuccess()
        {
            _data.RentPower();
            UpdatePowerRent();
            "Rent/Success".ShowUIStringToast();
        }

        void StartRentTime()
        {
            // Drops any previous subscription so repeated rents do not stack handlers.
            _rentSubscriber?.Dispose();
            _rentSubscriber = _data.powerRent.OnChange.Subscribe(data =>
            {
                if (!_data.PowerInRent())
                {
                    ReturnRentPower();
                }
            });
        }

        private void ReturnRentPower()
        {
            UpdatePowerRent();
            "Rent/PowerReturn".ShowUIStringToast();
        }
    }
}
