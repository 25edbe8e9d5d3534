/*
 * Keeps one saved pet and runs its whole life cycle. The pet goes through identification, then
 * mind opening, then training and phase upgrades, and it can be deployed or sent on timed
 * journeys. Identification, mind opening and training each store a server start time in time1 or
 * time2, and a matching Complete method turns that time into a result. Once a pet is both
 * identified and mind-opened, Rx timers drain stamina while it travels and restore it at home. A
 * journey starts after a random delay stored in time1. Any change that others need to see is
 * published through OnChange and marks the record dirty for saving.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Config;

using Core;

using UniRx;

using UnityEngine;

namespace GameCode.Data
{
    /// <summary>
    /// Event payload sent through PetData.OnChange. It pairs the kind of change with the pet that
    /// changed.
    /// </summary>
    public struct PetDataEvent
    {
        public PetData data;
        public PetDataEventType name;

        public PetDataEvent(PetDataEventType name, PetData data)
        {
            this.name = name;
            this.data = data;
        }
    }

    [Serializable, ES3Serializable]
    [SaveData(path = SaveDataPath.Player, array = true)]
    public class PetData : ListSaveData<PetData>, IDeploy, ISkillCaster
    {
        [ES3Serializable]
        public int id;

        [ES3Serializable]
        public int guid;

        /// <summary>
        /// Starts at 1 and is raised by OnUpgradePhase up to MaxPhase (3). It also selects the
        /// skill cap and the gem refund on release.
        /// </summary>
        [ES3Serializable]
        public int phase = 1;

        [ES3Serializable]
        public float pure; // 未鉴定是0, pure > 0 为纯度
        [ES3Serializable]
        public float iq;   // 未开脑是0， iq > 0 为智力

        [ES3Serializable]
        public float stamina; // [0,100]

        [ES3Serializable]
        public long time1; // 开始鉴定的时间

        [ES3Serializable]
        public long time2; // 开始开脑的时间

        /// <summary>
        /// Server time of the last return from deployment; IsDeployCooldown measures the deploy
        /// cooldown from this value.
        /// </summary>
        [ES3Serializable]
        public long time3;

        [ES3Serializable]
        public int linkOperator; // 绑定干员guid

        /// <summary>
        /// Guid of the operator running the current training, or 0 when no training is running;
        /// IsTraining needs this to be non-zero.
        /// </summary>
        [ES3Serializable]
        public int trainOperator;

        [ES3Serializable]
        public float cohesion; // 凝聚力, 影响进化

        [ES3Serializable]
        public int skillId1; // 宠物流派

        [ES3Serializable]
        public float skillValue1; // 初始为0, 通过训练增加

        /// <summary>
        /// Seconds the pet has spent working with its linked operator. ReturnDeploy and
        /// CompleteTraining add to it, and cohesion grows from it.
        /// </summary>
        [ES3Serializable]
        public float bindTime;

        [ES3Serializable]
        public long travelTime; // 离家时间

        /// <summary>
        /// Id of the food item waiting to be eaten when the pet comes home, or 0 when there is
        /// none.
        /// </summary>
        [ES3Serializable]
        public int foodId;

        public const float MaxCohesion = 100;
        public const float MaxIq = 100;
        public const float MaxPure = 100;
        public const float MaxStamina = 100;
        private const int MaxPhase = 3;

        [ES3Ignore]
        public bool HasFood => foodId > 0;

        public float GetSkillTimeLength()
        {
            // Length of the daily skill window in hours. For example, if pure × odds = 50, then
            // Clamp01(0.5) × 24 gives 12. Any product of 100 or more gives the full 24 hours.
            return Mathf.Clamp01(pure * ConfigVariable.GetPetPureOdds() / 100) * 24;
        }

        [ES3Ignore]
        public float GetSkillValue1 => (iq * ConfigVariable.GetPetIqOdds());

        [ES3Ignore]
        public float GetSkillValue => GetSkillValue1 + skillValue1;

        /// <summary>
        /// Evolution needs four things at once: a phase below 3, skillValue1 at the cap for this
        /// phase, full cohesion, and a next phase in the config.
        /// </summary>
        [ES3Ignore]
        public bool CanUpgradePhase
            => phase < MaxPhase
               && skillValue1 >= ConfigVariable.GetPetSkillMax(phase)
               && cohesion >= MaxCohesion
               && Config.HasNextPhase;

        [ES3Ignore]
        public Subject<PetDataEvent> OnChange { get; } = new Subject<PetDataEvent>();

        [ES3Ignore]
        public bool Identified => pure > 0;

        [ES3Ignore]
        public bool MindOpened => iq > 0;

        [ES3Ignore]
        public PetStatus Status
        {
            get
            {
                // The checks run in priority order, so a pet that is training and deployed at once
                // reports Training.
                if (IsIdentifying()) return PetStatus.Identifying;
                if (IsMindOpening()) return PetStatus.Teaching;
                if (IsTraining()) return PetStatus.Training;
                if (IsDeployed) return PetStatus.Working;
                if (InJourney) return PetStatus.Traveling;
                return PetStatus.Idle;
            }
        }

        private ConfigPet.Data _config;
        [ES3Ignore]
        public ConfigPet.Data Config
        {
            // The config is looked up lazily and cached. A null lookup result is not cached, so
            // the next read tries again.
            get => _config ??= ConfigPet.FindOfId(id);
            set => _config = value;
        }

        private ConfigPetSkill.Data _skill;
        [ES3Ignore]
        public ConfigPetSkill.Data Skill
        {
            get
            {
                // A skillId1 of 0 means the pet has no skill yet, so it returns null without a
                // config lookup.
                if (skillId1 == 0) return null;
                return _skill ??= ConfigPetSkill.FindOfId(skillId1);
            }
            set => _skill = value;
        }

        [ES3Ignore]
#pragma warning disable 612
        public bool IsDeployed => deploy != null && deploy.deploy != 0;
#pragma warning restore 612

        // 没有部署返回 0
        [ES3Ignore]
#pragma warning disable 612
        public int DeployedLocation => deploy.deploy;
#pragma warning restore 612

        [ES3Serializable]
        public DeployData deploy = new DeployData();

        public void ReturnDeploy()
        {
            // If the linked operator is still deployed at the same location and hotel, the time
            // deployed together since deploy.time counts as bind time.
            var operatorData = PlayerData.Data.FindOperator(linkOperator);
            var data = operatorData.FindDeployData();
            if (data != null && data.deploy == deploy.deploy && data.hotelId == deploy.hotelId)
            {
                //绑定时间
                bindTime += Tools.ToIntTotalSeconds(Game.GetServerDateTime() - new DateTime(deploy.time));
            }

            deploy.OnReturn();
            // Stamps the return time so that IsDeployCooldown starts counting the cooldown from
            // now.
            time3 = Game.GetServerTime();
            SendOnChange(PetDataEventType.Deploy);
        }

        public bool CanDeploy()
        {
            // The pet must be identified and mind-opened, not deployed, and
            // OperatorData.IsDeployCooldown must report true for time3.
            return Identified && MindOpened && !IsDeployed && IsDeployCooldown(out var _);
        }

        // 是否有可派遣的宠物
        public static bool HasDeployableOperator()
        {
            // Returns true as soon as any pet in the collection can be deployed.
            foreach (var pet in Collection)
            {
                if (pet.CanDeploy()) return true;
            }

            return false;
        }

        public void Deploy(int scene)
        {
            deploy.OnDeploy(scene);
            SendOnChange(PetDataEventType.Deploy);
        }

        public bool IsDeployCooldown(out TimeSpan time)
        {
            return OperatorData.IsDeployCooldown(time3, out time);
        }

        private void SendOnChange(PetDataEventType type)
        {
            OnChange.OnNext(new PetDataEvent(type, this));
        }

        private bool IsSkillTimeout()
        {
            var maxTime = GetSkillTimeLength();
            return TimeSystem.Hour > maxTime;
        }

        /// <summary>
        /// The result is a bonus percentage scaled by GetSkillValue. For example, iq 50 with IqOdds
        /// 0.2 gives 10, plus skillValue1 5 gives 15, and a coin booster of 20 gives 15 × 20 / 100
        /// = 3. The result is 0 when the skill type or scene does not match, or when the current
        /// hour is past the skill window.
        /// </summary>
        public float GetSkillValues(int scene, SkillType type)
        {
            if (Skill == null) return 0;
            if (type != Skill.type) return 0;
            if (scene != Skill.scene) return 0;
            if (IsSkillTimeout()) return 0;
            switch (type)
            {
                case SkillType.CoinBonus:
                    return GetSkillValue * ConfigVariable.GetPetCoinBooster() / 100;
                case SkillType.SalaryReduce:
                    return GetSkillValue * ConfigVariable.GetPetSalaryReduce() / 100;
                case SkillType.ServiceTimeReduce:
                    return GetSkillValue * ConfigVariable.GetPetServiceTimeReduce() / 100;
                default:
                    return 0;
            }
        }

        public override void OnLoad()
        {
            // Offline stamina catch-up runs before InitJourney, so the timers start from the
            // updated stamina and journey state.
            base.OnLoad();
            OnLoadJourney();
            InitJourney();
        }

        private void InitJourney()
        {
            // Only pets that are both identified and mind-opened take part in journeys and stamina
            // beats.
            if (!Identified || !MindOpened)
            {
                return;
            }

            if (InJourney)
            {
                StartJourneyBeats();
            }
            else
            {
                if (stamina < MaxStamina) StartHomeBeats();
                DoPlanningJourney();
            }
        }

        private void DoPlanningJourney()
        {
            // A pet with no stamina plans no trip. An existing planning timer is left running so
            // the trip is not scheduled twice.
            if (stamina <= 0) return;
            if (_goingJourneyDisposer != null) return;
            if (time1 == 0)
            {
                // The delay is drawn in minutes from the weight table and stored as ticks in
                // time1, so it is saved and survives a reload.
                var randomFloat = ConfigPet.File.petGoOutWeight.RandomWeight().Random();
                time1 = TimeSpan.FromMinutes(randomFloat).Ticks;
            }

            PlanningJourney();
        }

        private void PlanningJourney()
        {
            var time = new TimeSpan(time1);
            _goingJourneyDisposer?.Dispose();
            // Fires once after the delay; AddTo(lifeTime) disposes the timer together with the
            // pet's lifetime.
            _goingJourneyDisposer = Observable.Timer(time)
                .Subscribe(_ =>
                {
                    StartJourney();
                })
                .AddTo(lifeTime);
        }

        private IDisposable _goingJourneyDisposer;
        private IDisposable _recoverStaminaDisposer;
        private IDisposable _travelingDisposer;
        
        private const int JourneyBeatInterval = 5;
        private const int HomeBeatInterval = 5;

        private void StartJourneyBeats()
        {
            _travelingDisposer?.Dispose();
            // Every 5 real seconds, one unit of minutes of journey drain is applied.
            _travelingDisposer = Observable.Interval(TimeSpan.FromSeconds(JourneyBeatInterval))
                .Subscribe(_ =>
                {
                    UpdateStaminaInJourney(1);
                })
                .AddTo(lifeTime);
        }

        private void StartHomeBeats()
        {
            _recoverStaminaDisposer?.Dispose();
            _recoverStaminaDisposer = Observable.Interval(TimeSpan.FromSeconds(HomeBeatInterval))
                .Subscribe(_ =>
                {
                    UpdateStaminaAtHome();
                })
                .AddTo(lifeTime);
        }

        /// <summary>
        /// OnBackHome clears travelTime first, so the stamina gained in EatFood counts as being at
        /// home and can plan the next trip through OnStaminaChange.
        /// </summary>
        private void BackHomeFromJourney()
        {
            OnBackHome();
            CollectMapPieces();
            EatFood();
        }

        private void OnBackHome()
        {
            travelTime = 0;
            _travelingDisposer?.Dispose();
            // At full stamina, InitJourney plans the next trip right away. Otherwise recovery
            // starts, and planning follows from the stamina changes.
            if (stamina >= MaxStamina)
            {
                InitJourney();
            }
            else
            {
                StartHomeBeats();
            }

            SendOnChange(PetDataEventType.Travel);
        }

        private void StartJourney()
        {
            // Clearing time1 and nulling the planning timer lets DoPlanningJourney draw a fresh
            // delay after the pet returns.
            time1 = 0;
            _goingJourneyDisposer?.Dispose();
            _goingJourneyDisposer = null;
            _recoverStaminaDisposer?.Dispose();

            travelTime = Game.GetServerTime();
            StartJourneyBeats();
            SendOnChange(PetDataEventType.Travel);
        }

        public override string ToString() => $"Id: {id}, Guid: {guid}";

        /// <summary>
        /// The guid, not the config id, is the key that Collection.Find uses.
        /// </summary>
        public override int Id => guid;

        public void StartIdentify()
        {
            // While pure is still 0, a non-zero time1 marks identification as running.
            time1 = Game.GetServerTime();
            IsDirty = true;
        }

        public bool IsIdentifying() => !Identified && time1 > 0;
        public bool IsIdentifyComplete(out TimeSpan time)
            => Tools.IsComplete(time1, ConfigVariable.GetPetIdentSeconds(), out time);

        /// <summary>
        /// The out cost is whatever SchoolSlotData reports for finishing the remaining
        /// identification time.
        /// </summary>
        public bool IsIdentifyComplete(out int cost)
            => SchoolSlotData.HasTrainingFinishedCost(time1,
                ConfigVariable.GetPetIdentSeconds(), out cost);

        /// <summary>
        /// Fails if the mind is already open or the operator is not owned. On success it records
        /// the start time and links the operator; that operator later decides the skill pool and
        /// earns cohesion.
        /// </summary>
        public bool StartOpenMind(int operatorId)
        {
            if (MindOpened)
            {
                Dbg.ErrorT(this, $"MindOpened: {this}");
                return false;
            }

            if (PlayerData.Data.FindOperator(operatorId) == null)
            {
                Dbg.ErrorT(this, "OperatorMissing: " + operatorId);
                return false;
            }

            time2 = Game.GetServerTime();
            linkOperator = operatorId;

            IsDirty = true;
            return true;
        }

        /// <summary>
        /// time2 is shared with training, but IsTraining requires MindOpened, so the two states
        /// never overlap.
        /// </summary>
        public bool IsMindOpening() => !MindOpened && time2 > 0;

        public bool IsOpenMindComplete(out TimeSpan left)
            => Tools.IsComplete(time2, ConfigVariable.GetPetIqSeconds(), out left);

        public bool IsOpenMindComplete(out int cost)
            => SchoolSlotData.HasTrainingFinishedCost(time2, ConfigVariable.GetPetIqSeconds(), out cost);

        public void IdentifyComplete()
        {
            // time1 still holds the identification timestamp, so it is reset first. Otherwise the
            // planning in InitJourney would read that timestamp as a journey delay in ticks.
            time1 = 0;
            pure = ConfigPet.File.petIdentifyWeight.RandomWeight().Random();
            IsDirty = true;
            InitJourney();
        }

        private ConfigPetSkill.Data GenerateSkill()
        {
            var operatorData = ConfigOperator.FindOfId(linkOperator);
            var all = new System.Collections.Generic.List<ConfigPetSkill.Data>();
            var skills = ConfigPetSkill.FindAll();
            // Collects every pet skill whose scene matches one of the operator's skills. A scene
            // shared by several operator skills adds its pet skills more than once, which raises
            // their weight.
            foreach (var skillData in operatorData.Skills)
            {
                foreach (var cp in skills)
                {
                    if (cp.scene != skillData.scene) continue;
                    all.Add(cp);
                }
            }

            var randomIndex = 0f;
            // This is a cumulative weight pick. For example, with weights 2, 3 and 5 the sum is
            // 10; a roll of 4.2 passes the running total 2, then stops at 5 and picks the second
            // skill. An empty pool has total 0 and ends in the error below.
            var maxWeight = all.Sum(ps => ps.weight);
            var random = UnityEngine.Random.Range(0f, maxWeight);
            foreach (var skillData in all)
            {
                randomIndex += skillData.weight;
                if (random <= randomIndex)
                {
                    return skillData;
                }
            }

            Dbg.ErrorT(this, $"GeneratePetSkill Failed");
            return null;
        }

        public void MindOpenComplete()
        {
            time2 = 0;
            iq = ConfigPet.File.petOpenMindWeight.RandomWeight().Random();
            var psd = GenerateSkill();
            // When no skill could be generated, skillId1 keeps its previous value.
            if (psd != null)
            {
                skillId1 = psd.id;
            }

            IsDirty = true;
            InitJourney();
        }

        public bool CanTrain() => Identified && MindOpened && !IsDeployed;

        public bool IsTraining() => Identified && MindOpened && trainOperator != 0 && time2 > 0;

        /// <summary>
        /// Passes through the cost overload and discards the cost.
        /// </summary>
        public bool IsTrainingComplete() => IsTrainingComplete(out int _);

        public bool IsTrainingComplete(out TimeSpan left)
            => Tools.IsComplete(time2, ConfigVariable.GetPetTrainSeconds(), out left);

        public bool IsTrainingComplete(out int cost)
            => SchoolSlotData.HasTrainingFinishedCost(time2, ConfigVariable.GetPetTrainSeconds(),
                out cost, ConfigVariable.GetPetSkipTrainTimeCost());

        public bool StartTraining(int operatorId)
        {
            if (!CanTrain())
            {
                Dbg.ErrorT(this, $"Training Failed: {this}");
                return false;
            }

            if (IsTraining())
            {
                Dbg.ErrorT(this, $"InTraining: {this}");
                return false;
            }

            // time2 is reused as the training start time; CompleteTraining clears it again.
            time2 = Game.GetServerTime();
            trainOperator = operatorId;
            IsDirty = true;
            return true;
        }

        public bool CompleteTraining()
        {
            time2 = 0;
            IsDirty = true;
            // Only training by the linked operator builds the bond. Cohesion then grows from the
            // running bindTime in minutes. For example, with 30 training minutes, bindTime goes
            // from 0 to 1800 and cohesion rises by odds × 30; the next session adds odds × 60.
            if (linkOperator == trainOperator)
            {
                bindTime += ConfigVariable.GetPetTrainMinutes() * 60;
                cohesion += ConfigVariable.GetPetCohesionOdds() * bindTime / 60;
            }

            trainOperator = 0;

            var max = ConfigVariable.GetPetSkillMax(phase);
            skillValue1 = Mathf.Min(skillValue1 + ConfigVariable.GetPetSkillUpValue(), max);
            // Because && short-circuits, OnUpgradePhase only runs when every upgrade condition
            // holds. The method returns true only when the pet evolved.
            return CanUpgradePhase && OnUpgradePhase();
        }

        private bool OnUpgradePhase()
        {
            // An evolving pet is brought home first, which stops its journey beats.
            if (InJourney)
            {
                OnBackHome();
            }

            cohesion = 0;
            phase = Mathf.Min(phase + 1, MaxPhase);
            // The pet becomes the next config's species; _config is replaced directly so the
            // cached Config matches the new id.
            var config = ConfigPet.FindOfId(Config.nextId);
            if (config != null)
            {
                id = config.id;
                _config = config;
                IsDirty = true;
                SendOnChange(PetDataEventType.Evolve);
                return true;
            }

            return false;
        }

        [ES3Ignore]
        public bool InJourney => travelTime > 0;

        public void AddFood(int fId)
        {
            // A new food replaces any food still waiting.
            foodId = fId;
            IsDirty = true;
            SendOnChange(PetDataEventType.Food);
        }

        private void CollectMapPieces()
        {
            JigsawData.CollectInMap(HotelData.HotelId);
        }

        public void EatFood()
        {
            if (!HasFood) return;
            var bag = ConfigBagItem.FindOfId(foodId);
            // If the item's config is not found, the food stays in place.
            if (bag != null)
            {
                var effect = bag.effectValue;
                SetStamina(stamina + effect);
                IsDirty = true;
                foodId = 0;
                SendOnChange(PetDataEventType.Food);
            }
        }

        public void UpdateStaminaInJourney(int minutes = 1)
        {
            IsDirty = true;
            // Stamina drops by odds × minutes. Reaching 0 ends the journey.
            SetStamina(stamina - ConfigVariable.GetPetStaminaOdds() * minutes);
            if (stamina <= 0)
            {
                BackHomeFromJourney();
            }
        }

        private void OnLoadJourney()
        {
            if (InJourney)
            {
                // On load, drain is applied for the whole time since the journey started.
                var time = Tools.TimeGone(travelTime);
                UpdateStaminaInJourney((int) time.TotalMinutes);
            }
            else
            {
                // At home, stamina is restored for the offline minutes. If the planned delay ran
                // out while offline, for example a 30-minute delay after 45 minutes away, the
                // journey starts now.
                var time = HotelTime.Data.CalcOfflineTime();
                UpdateStaminaAtHome((int) time.TotalMinutes);
                if (time1 > 0 && time >= new TimeSpan(time1))
                    StartJourney();
            }
        }

        private void UpdateStaminaAtHome(int minutes = 1)
        {
            IsDirty = true;
            // Home recovery runs at half the drain rate. For example, odds 2 over 10 minutes gives
            // +10. At full stamina the recovery timer stops.
            SetStamina(stamina + ConfigVariable.GetPetStaminaOdds() * minutes / 2);
            if (stamina >= MaxStamina)
            {
                _recoverStaminaDisposer?.Dispose();
            }
        }

        private void SetStamina(float value)
        {
            var old = stamina;
            // Stamina is clamped to [0, 100], and OnStaminaChange fires only when the clamped
            // value actually changes.
            stamina = Mathf.Clamp(value, 0, MaxStamina);
            if (old != stamina) OnStaminaChange(old, stamina);
        }

        private void OnStaminaChange(float oldValue, float newValue)
        {
            // Any stamina above zero at home can start planning a trip, including partial recovery.
            if (newValue > 0 && !InJourney)
            {
                DoPlanningJourney();
            }
        }

        public static PetData Add(int modelId)
        {
            // A new pet starts at full stamina and takes its guid from the hash of a fresh Guid.
            var data = new PetData()
            {
                id = modelId,
                guid = Guid.NewGuid().GetHashCode(),
                stamina = MaxStamina
            };

            data.OnCreate();
            Collection.Add(data);

            data.SendOnChange(PetDataEventType.Add);

            return data;
        }

        public static void Release(int id)
        {
            Release(Collection.Find(id));
        }

        public static void Release(PetData data)
        {
            if (data != null)
            {
                // Releasing refunds gems by phase and recalls any deployment before the record is
                // removed and the Remove event is sent.
                var count = ConfigVariable.GetPetRelease(data.phase);
                DataHelper.AddPlayerItem(PlayerItemType.Gems, count);
                Deployer.instance.Recall(data);
                data.Remove();
                data.SendOnChange(PetDataEventType.Remove);
            }
        }
    }
}
