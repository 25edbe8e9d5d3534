/*
 * Loads the mini game prefab by address and switches physics and camera handling into mini game
 * mode while it runs. When the core calls OnCallDestroy, it restores them and drops this
 * singleton, so the next start creates a fresh one. Positive scores are paid out as hotel money.
 */
using Core;
using GameCode.Data;
using GameCode.UI;
using MiniGame;
using UnityEngine;

namespace GameCode.MiniGame
{
    public class HotelMiniGame : ClassSingleton<HotelMiniGame>, IMiniGameExtension
    {
        private readonly AsyncAddressGameObject _miniGame = new AsyncAddressGameObject("MiniGame");
        private const string AssetName = "MiniGame";
        private MiniGameCore _core;
        public void Start()
        {
            // An existing instance means the game is already running.
            if (_miniGame)
            {
                return;
            }
            UILoading.Show(this);
            // When InstantiateIfNot returns false, the loading screen is hidden here instead of in
            // the callback.
            if (!_miniGame.InstantiateIfNot(o =>
            {
                UILoading.Hide(this);
                GameFeatures.HandleCamera = false;
                Physics2D.autoSimulation = true;
                // Caps the physics step at 0.02 s; OnCallDestroy later sets it to 0.1 s.
                if (Time.fixedDeltaTime > 0.02f)
                {
                    Time.fixedDeltaTime = 0.02f;
                }
                
                o.GetComponent<MiniGameSound>().soundOn = GameSetting.FxOn;
                    
                _core = o.GetComponent<MiniGameCore>();
                _core.Extension = this;
                _core.SetConfig(HotelData.HotelId);
                _core.StartGame();
            }))
            {
                UILoading.Hide(this);
            }
        }

        public void OnCallDestroy()
        {
            Time.fixedDeltaTime = 0.1f;
            Physics2D.autoSimulation = false;
            GameFeatures.HandleCamera = true;
            _core = null;
            if (_miniGame)
            {
                _miniGame.Destroy();
            }
            ClassSingleton<HotelMiniGame>.Destroy();
        }
        
        public void OnOutput(float score)
        {
            if (score > 0)
            {
                FxTool.PlayCoinBlowFx(MiniGameUI.instance.transform);
                HotelData.Data.AddMoney(score, true);
            }
        }

        public void OnClickClose()
        {
            // Relies on Start having set _core, and the confirm action closes the game.
            UIMessage.ShowAsDouble(AssetName, "Exit", _core.CloseGame);
        }

        public float GetExternalEarn()
        {
            return HotelData.Data.CalcSponsorPrize();
        }

        public void OnClickIntro()
        {
            UIMessage.ShowAsSingle(AssetName, "Intro");
        }
    }
}
