/*
 * Runs the sponsor visitor: a countdown spawns a car and a sponsor character, two behavior tree
 * graphs drive their arrival and departure, and an ad or a skill pays out the reward. _manStatus
 * carries the cycle NotShown, Spawning, Spawned, Dance, Leave and back to NotShown. The countdown
 * only advances in NotShown, so only one sponsor is present at a time. ShowSponsorVideo handles
 * the money, night and clean rewards, either passing the reward method to an ad as its callback or
 * granting it directly.
 */
using System;
using BehaviorDesigner.Runtime;
using Core;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Action = System.Action;
using Object = UnityEngine.Object;

namespace GameCode
{
    public class SponsorManager : GameSystem<SponsorManager>
    {
        public enum SponsorManStatus
        {
	        NotShown,
	        Spawning,
	        Spawned,
	        Dance,
	        Leave
        }
        
        public enum SponsorType
        {
	        Money,
	        Night,
	        Clean
        }
        
        DeltaTimeCd _spawnTime;
        float _prize; // 赞助金

        BehaviorTree _behavior;
        AI.SponsorController _sponsorMan;
        Transform _sponsorCar;

        SponsorManStatus _manStatus;

        /// <summary>
        /// The tree is not started on enable because it has no graph until SpawnSponsorMan assigns
        /// one and calls EnableBehavior.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            _behavior = gameObject.GetOrAddComponent<BehaviorTree>();
            _behavior.StartWhenEnabled = false;
        }

        public void Init()
        {
            // OnUpdate advances this countdown, so Init must run first.
            _spawnTime = new DeltaTimeCd(Config.ConfigGame.Config.sponsorTime);
        }

        public void OnUpdate()
        {
            if (_manStatus != SponsorManStatus.NotShown)
                return;
            // TimeSystem.deltaTime is the game-scaled delta, and it keeps its last positive value
            // while the time scale is zero.
            float delta = TimeSystem.deltaTime;
            if (_spawnTime.Update(delta)) SpawnSponsorMan();
        }

        bool CanWatchSponsorAd()
        {
	        // Returns true during the sponsor tutorial or with the skip skill even when no ad is
	        // loaded. Otherwise it returns true only when the expert_bonus ad is ready.
	        if (GuideSystem.CurrentIs("Guide_Sponsor"))
		        return true;
	        if (Data.Deployer.instance.HasSkill(Config.SkillType.SkipSponsorAd))
		        return true;
	        return UI.UITool.IsAdReady("expert_bonus");
        }

        public void OnClickSponsorMan()
        {
	        if (!CanWatchSponsorAd())
		        return;
            UI.UIController<UI.UISponsor>.OpenUI(sponsor => sponsor.AsSpeedMoneyPage(_prize));
        }

        void SpawnSponsorMan()
        {
            // Set before spawning so OnUpdate stops counting while the asynchronous spawns are in
            // flight.
            _manStatus = SponsorManStatus.Spawning;
            
            // The prize is fixed here when the sponsor appears and is later paid out unchanged.
            _prize = Data.HotelData.Data.CalcSponsorPrize();

            _behavior.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("SponsorCome");

            var spawnCar = _behavior.FindTask<AI.Tasks.SpawnAsync>("SpawnCar");
            spawnCar.pos.Value = MapHelper.instance.sponsorInfo.carSpawnPoint.position;
            spawnCar.onSpawn = o => _sponsorCar = o.transform;

            var spawnMan = _behavior.FindTask<AI.Tasks.SpawnAsync>("SpawnMan");
            spawnMan.path = Utility.Random(new []{"Prefab/Sponsor/101", "Prefab/Sponsor/102"});
            spawnMan.onSpawn = o =>
            {
                _sponsorMan = o.GetComponent<AI.SponsorController>();
                _manStatus = SponsorManStatus.Spawned;
            };

            // Relies on the graph running SpawnCar before OnCarStop, since this reads the car
            // stored by that task's callback to place the man at its door1 child.
            _behavior.FindTask<AI.Tasks.Invoke>("OnCarStop").action = () =>
            {
                spawnMan.pos.Value = _sponsorCar.Find("door1").position; // 开门位置
            };

            _behavior.FindTask<AI.Tasks.SimpleMoveTo>().position.Value = MapHelper.instance.sponsorInfo.carStopPoint.position;
            _behavior.FindTask<AI.Tasks.MoveTowards>("ManMove").endPos.Value = MapHelper.instance.sponsorInfo.manStandPoint.position;
            // When the man reaches his stand point, the tree calls OnSponsorManStand.
            _behavior.FindTask<AI.Tasks.Invoke>("ManDance").action = OnSponsorManStand;

            _behavior.EnableBehavior();
        }

        void OnSponsorManStand()
        {
	        _manStatus = SponsorManStatus.Dance;
	        _sponsorMan.StartDance();
	        UI.UIController<UI.UIMain>.Instance.ShowSponsorMoney(true);
	        GuideSystem.TryStartTutorial("Guide_Sponsor");
        }

        void GoAwaySponsorMan()
        {
	        // Only a dancing sponsor can leave, so a repeated call, or a call before he arrives,
	        // does nothing.
	        if (_manStatus != SponsorManStatus.Dance)
		        return;
	        _manStatus = SponsorManStatus.Leave;
	        
	        _sponsorMan.GoAway();

	        _behavior.ExternalBehavior = AssetManager.instance.GetFromTypeGroup<ExternalBehaviorTree>("SponsorLeave");
	        _behavior.SetVariableValue("man", _sponsorMan.gameObject);
	        _behavior.SetVariableValue("car", _sponsorCar.gameObject);
	        _behavior.FindTask<AI.Tasks.MoveTowards>("ManMove").endPos = (Vector2) _sponsorCar.Find("door1").position; // 开门位置
	        _behavior.FindTask<AI.Tasks.SimpleMoveTo>("CarMove").position.Value = MapHelper.instance.sponsorInfo.carSpawnPoint.position;
	        // Returning to NotShown when the leave graph ends lets OnUpdate resume the spawn
	        // countdown.
	        _behavior.OnEndOnce(b => _manStatus = SponsorManStatus.NotShown);
	        _behavior.EnableBehavior();
	        
	        UI.UIController<UI.UIMain>.Instance.ShowSponsorMoney(false);
        }

        void OnMoneyVideoSuccess()
        {
	        Data.HotelData.Data.AddMoney(_prize);
	        UI.UIMain.PlayCoinBlowFx(); // 增加金币特效
	        // Zeroing the prize makes a repeated success call add nothing.
	        _prize = 0;
        }

        void OnNightVideoSuccess()
        {
	        HotelManager.instance.SkipNight();
        }

        void OnCleanVideoSuccess()
        {
	        RoomManager.instance.CleanAllGuestRooms();
        }

        bool SkipSponsorVideo()
        {
	        // 万能员工看视频自动到账
	        return Data.Deployer.instance.HasSkill(Config.SkillType.SkipSponsorAd) || GuideSystem.CurrentIs("Guide_Sponsor");
        }

        public void ShowSponsorVideo(SponsorType st, bool show)
        {
	        switch (st)
	        {
		        case SponsorType.Money:
			        // Choosing money sends the sponsor away and hides the money button whichever
			        // way show is set. With show false, no reward is given.
			        GoAwaySponsorMan();
			        UI.UIController<UI.UIMain>.Instance.ShowSponsorMoney(false);
			        if (show)
			        {
				        // The money reward also skips the ad during the sponsor tutorial, while
				        // night and clean skip it only with the skill.
				        if (SkipSponsorVideo())
				        {
					        OnMoneyVideoSuccess();
				        }
				        else
				        {
					        // OnMoneyVideoSuccess is handed to the ad as its callback instead of
					        // being called here.
					        UI.UITool.ShowAd("expert_bonus", OnMoneyVideoSuccess);
				        }
			        }
			        break;
		        case SponsorType.Night:
			        UI.UIController<UI.UIMain>.Instance.ShowSponsorNight(false);
			        if (show)
			        {
				        if (Data.Deployer.instance.HasSkill(Config.SkillType.SkipSponsorAd))
				        {
					        OnNightVideoSuccess();
				        }
				        else
				        {
					        UI.UITool.ShowAd("Video_Night", OnNightVideoSuccess);
				        }
			        }
			        break;
		        case SponsorType.Clean:
			        UI.UIController<UI.UIMain>.Instance.ShowSponsorClean(false);
			        if (show)
			        {
				        if (Data.Deployer.instance.HasSkill(Config.SkillType.SkipSponsorAd))
				        {
					        OnCleanVideoSuccess();
				        }
				        else
				        {
					        UI.UITool.ShowAd("Video_Clean", OnCleanVideoSuccess);
				        }
			        }
			        break;
	        }
        }
    }
}
