/*
 * Holds one player's save state and acts as the hub for achievements, bag items, operators, school
 * training slots, toys, gems, tutorials, rating, charity grants and a timed earnings multiplier.
 * The static Data holds the active instance; AsMain sets it from the id constructor and from
 * OnLoad, and Dispose clears it. The collections are loaded by LoadAll and saved by SaveAll, each
 * through its own save records. The player record itself carries the id, the tutorial list, the
 * rating, the charity count and the double-time fields. Update must be fed elapsed time to count
 * double time down, and gems live in a separate PlayerGems record that OnSave writes alongside
 * this one.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;
using UniRx;
using UnityEngine;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Player)]
    [ES3Serializable]
    // ReSharper disable once InconsistentNaming
    public class PlayerData : SaveData<PlayerData>
    {
        /// <summary>
        /// Other classes read the active player through this, for example School.IsTraining and
        /// SchoolSlotData.Student, so it must be set before they run.
        /// </summary>
        public static PlayerData Data { get; set; }

        [ES3Serializable] public string id;

        #region AboutAchievement

        public ReactiveCollection<AchievementData> Achievements { get; } = new ReactiveCollection<AchievementData>();
        /// <summary>
        /// Raised after ForwardAchievement changes a status and after EndAchievement succeeds,
        /// carrying the changed entry.
        /// </summary>
        public Subject<AchievementData> OnUpdateAchievement { get; } = new Subject<AchievementData>();

        private void LoadAchievementData()
        {
            DataHelper.LoadCollectionData(Achievements);
        }

        private void SaveAchievements(bool forceDirty = false)
        {
            ClassSingleton<SaveSystem>.instance.SaveManyData(Achievements, forceDirty);
        }

        /// <summary>
        /// Linear search that returns the first entry with a matching id, or null when none
        /// matches.
        /// </summary>
        public AchievementData FindAchievement(int achId)
        {
            foreach (AchievementData achievementData in Achievements)
                if (achievementData.id == achId)
                    return achievementData;

            return null;
        }

        /// <summary>
        /// Matches on each entry's configured type and returns the first hit, so only one entry per
        /// type is ever reported.
        /// </summary>
        public AchievementData FindAchievement(AchievementType type)
        {
            foreach (AchievementData data in Achievements)
                if (data.Config.type == type)
                    return data;

            return null;
        }

        /// <summary>
        /// An achievement with no entry yet counts as not started.
        /// </summary>
        public bool IsAchievementNotStart(AchievementType type)
        {
            AchievementData data = FindAchievement(type);
            return data == null || data.Status == QuestStatus.Idle;
        }

        /// <summary>
        /// An achievement with no entry yet counts as not complete.
        /// </summary>
        public bool IsAchievementComplete(AchievementType type)
        {
            AchievementData data = FindAchievement(type);
            return data != null && data.Status == QuestStatus.Complete;
        }

        public QuestStatus GetAchievementStatus(AchievementType type)
        {
            // The lookup may pass null to GetStatus when no entry exists.
            return AchievementData.GetStatus(FindAchievement(type));
        }

        public QuestStatus GetAchievementStatus(int achId)
        {
            return AchievementData.GetStatus(FindAchievement(achId));
        }

        /// <summary>
        /// Only moves a status forward: if an entry already sits at or beyond the requested status,
        /// it returns null and raises no event. For example, asking for Idle on an entry that is
        /// already Complete does nothing. A missing entry is created and added first. Only this one
        /// entry is saved, then subscribers are notified.
        /// </summary>
        public AchievementData ForwardAchievement(ConfigAchievement.Data config, QuestStatus status)
        {
            AchievementData ac = FindAchievement(config.id);
            if (ac != null && ac.Status >= status)
                return null;

            if (ac == null)
            {
                ac = new AchievementData
                {
                    id = config.id,
                    Config = config,
                };
                Achievements.Add(ac);
            }

            ac.Status = status;
            ac.Save();
            OnUpdateAchievement.OnNext(ac);
            return ac;
        }

        /// <summary>
        /// The reward and the event both depend on EndThis returning true, so whatever EndThis
        /// accepts decides whether items are granted.
        /// </summary>
        public void EndAchievement(AchievementData data)
        {
            if (data.EndThis())
            {
                if (data.Config.HasReward)
                    DataHelper.AddPlayerItems(data.Config.Items);

                OnUpdateAchievement.OnNext(data);
            }
        }

        #endregion

        #region AboutItem

        public ReactiveCollection<BagItemData> Items { get; set; } = new ReactiveCollection<BagItemData>();

        private void LoadBagItems()
        {
            DataHelper.LoadCollectionData(Items);
        }

        /// <summary>
        /// Unlike SaveAchievements, this forces the save by default.
        /// </summary>
        private void SaveBagItems(bool force = true)
        {
            DataHelper.SaveCollectionData(Items, force);
        }

        /// <summary>
        /// Returns the first bag entry with this id, or null.
        /// </summary>
        public BagItemData FindItem(int itemId)
        {
            foreach (BagItemData bagItemData in Items)
                if (bagItemData.id == itemId)
                    return bagItemData;

            return null;
        }

        public BagItemData FindItem(PlayerItemType itemType)
        {
            foreach (BagItemData bagItemData in Items)
                if (bagItemData.Config.itemType == itemType)
                    return bagItemData;

            return null;
        }

        /// <summary>
        /// Lazy: Items is scanned only as the caller enumerates, so the result reflects the bag at
        /// that moment.
        /// </summary>
        public IEnumerable<BagItemData> FindItems(PlayerItemType itemType)
        {
            foreach (BagItemData bagItemData in Items)
                if (bagItemData.Config.itemType == itemType)
                    yield return bagItemData;
        }

        /// <summary>
        /// Counts matching entries, not their quantities.
        /// </summary>
        public int Count(PlayerItemType itemType)
        {
            int count = 0;
            foreach (BagItemData bagItemData in Items)
                if (bagItemData.Config.itemType == itemType)
                    ++count;
            return count;
        }

        public BagItemData FindItem(PlayerItemType itemType, int effect)
        {
            foreach (BagItemData bagItemData in Items)
                if (bagItemData.Config.itemType == itemType && bagItemData.Config.effectType == effect)
                    return bagItemData;

            return null;
        }

        /// <summary>
        /// Returns false both when the item is absent and when Use refuses the quantity.
        /// </summary>
        public bool UseItem(int itemId, int quantity = 1)
        {
            BagItemData bagItemData = FindItem(itemId);
            return bagItemData != null && bagItemData.Use(quantity);
        }

        public BagItemData UseItem(PlayerItemType itemType, int quantity = 1)
        {
            BagItemData bagItemData = FindItem(itemType);
            // Returns the used entry on success so the caller can read what was consumed,
            // otherwise null.
            return bagItemData != null && bagItemData.Use(quantity) ? bagItemData : null;
        }

        public BagItemData UseItem(PlayerItemType itemType, int effectType, int quantity)
        {
            BagItemData bagItemData = FindItem(itemType, effectType);
            return bagItemData != null && bagItemData.Use(quantity) ? bagItemData : null;
        }

        /// <summary>
        /// A missing item gets a new entry holding only its id. The entry is added to Items before
        /// the quantity is applied and saved.
        /// </summary>
        public void AddItem(int itemId, int amount)
        {
            BagItemData bagItemData = FindItem(itemId);
            if (bagItemData == null)
            {
                bagItemData = new BagItemData
                {
                    id = itemId,
                };
                Items.Add(bagItemData);
            }

            bagItemData.AddQuantity(amount, true);
        }

        #endregion

        #region AboutOperator

        [ES3NonSerializable] public ReactiveCollection<OperatorData> Operators { get; set; }

        [ES3NonSerializable]
        public School School { get; set; }

        private void LoadOperatorData()
        {
            DataHelper.LoadCollectionData(Operators);
        }

        /// <summary>
        /// Reassigning the same instance at its own index makes the ReactiveCollection raise a
        /// replace notification, so observers refresh. An operator not found in the list is
        /// ignored.
        /// </summary>
        public void UpdateOperator(OperatorData od)
        {
            int index = Operators.IndexOf(od);
            if (index != -1)
                Operators[index] = od;
        }

        public OperatorData FindOperator(int operatorId)
        {
            foreach (OperatorData o in Operators)
                if (o.id == operatorId)
                    return o;

            return null;
        }

        public bool HasTrainableOperator()
        {
            foreach (OperatorData o in Operators)
                if (o.IsTrainable)
                    return true;

            return false;
        }

        public bool HasDeployableOperator()
        {
            foreach (OperatorData o in Operators)
                if (o.CanDeploy())
                    return true;

            return false;
        }

        /// <summary>
        /// Refuses a duplicate id with false. Special operators are handed to the Deployer before
        /// being added. Any exception is logged and reported as false; one thrown before the Add
        /// leaves Operators unchanged.
        /// </summary>
        public bool AddNewOperator(int operatorId, bool save = true)
        {
            try
            {
                if (FindOperator(operatorId) != null)
                    return false;

                OperatorData operatorData = OperatorData.CreateNew(operatorId);

                //特殊情况判断
                if (operatorData.Config.type == OperatorType.Special)
                    ClassSingleton<Deployer>.instance.DeploySpecialOperator(operatorData);

                Operators.Add(operatorData);
                operatorData.SaveOrDirty(save);
                return true;
            }
            catch (Exception e)
            {
                Utility.Error(e, "AddNewOperator");
                return false;
            }
        }


        /// <summary>
        /// An unknown id is ignored silently, and the training result is dropped.
        /// </summary>
        public void TrainOperator(int operatorId, OpStatsType type)
        {
            OperatorData od = FindOperator(operatorId);
            if (od != null)
                TrainOperator(od, type);
        }

        /// <summary>
        /// False when the operator already occupies a slot or no empty slot exists; School must
        /// already be set.
        /// </summary>
        public bool TrainOperator(OperatorData od, OpStatsType type)
        {
            return School.Training(od, type);
        }

        #endregion

        #region AboutToy

        public ReactiveCollection<ToyData> Toys { get; private set; }

        private void CreateDefaultToys()
        {
            Toys = new ReactiveCollection<ToyData>(ToyData.CreateDefault());
        }

        /// <summary>
        /// When LoadList returns null, the toy set falls back to the default unlocked toys with
        /// their start quantities.
        /// </summary>
        private void LoadToyData()
        {
            List<ToyData> list = SaveData<ToyData>.LoadList();
            if (list != null)
            {
                Toys = new ReactiveCollection<ToyData>(list);
            }
            else
            {
                CreateDefaultToys();
            }
        }

        private void SaveToys(bool forceDirty = true)
        {
            DataHelper.SaveCollectionData(Toys, forceDirty);
        }

        public ToyData FindToy(int toyId)
        {
            foreach (ToyData data in Toys)
            {
                if (data.id == toyId)
                    return data;
            }

            return null;
        }

        /// <summary>
        /// An unknown toy counts as zero.
        /// </summary>
        public int ToyCount(int toyId)
        {
            ToyData toyData = FindToy(toyId);
            return toyData == null ? 0 : toyData.quantity.Value;
        }

        /// <summary>
        /// Sums the quantities of every toy entry, so HasToy is true as soon as any toy is held.
        /// </summary>
        public int TotalToyCount()
        {
            int total = 0;
            foreach (ToyData toyData in Toys)
            {
                total += toyData.quantity.Value;
            }

            return total;
        }

        public bool HasToy()
        {
            return TotalToyCount() > 0;
        }

        /// <summary>
        /// Full means the held count, plus the copies placed in the hotel when includeMap is set,
        /// has reached MaxQuantity. With a max of 3, 2 held and 1 placed, the result is false
        /// without the map and true with it.
        /// </summary>
        public bool IsToyFull(int toyId, bool includeMap = false)
        {
            ConfigToy.Data config = ConfigToy.FindOfId(toyId);
            int count = ToyCount(toyId);
            if (includeMap)
                count += HotelData.Data.CountPlacedToy(toyId);

            return config.MaxQuantity <= count;
        }

        /// <summary>
        /// Creates the entry when missing. ToyData.SetQuantity clamps the new total to MaxQuantity,
        /// so with a max of 5 and 4 held, adding 3 leaves 5.
        /// </summary>
        public void AddToy(ConfigToy.Data toy, int quantity, bool save = true)
        {
            ToyData data = FindToy(toy.id);
            if (data == null)
            {
                data = new ToyData
                {
                    id = toy.id,
                };
                Toys.Add(data);
            }

            data.AddQuantity(quantity, save);
        }

        /// <summary>
        /// Does nothing for a toy never held. The count is clamped at zero, so consuming 5 of 2
        /// leaves 0.
        /// </summary>
        public void ConsumeToy(ConfigToy.Data toy, int quantity, bool save = true)
        {
            ToyData data = FindToy(toy.id);
            if (data == null)
                return;

            data.AddQuantity(-quantity, save);
        }

        #endregion

        #region 玩家数据

        public PlayerGems Gems { get; set; }

        /// <summary>
        /// Countdown that mirrors leftDoubleTime. It is reset from that field on load and in
        /// AddDoubleTime, and Update copies its time back.
        /// </summary>
        private ReactiveSecond _doubleSeconds = new ReactiveSecond(0);
        [ES3NonSerializable]
        public ReactiveProperty<PlayerData> DoubleTime { get; private set; }

        /// <summary>
        /// Mirrors rate, both on load and in RateSuccess.
        /// </summary>
        [ES3NonSerializable]
        public ReactiveProperty<int> UserRating { get; private set; }
        [ES3Serializable]
        public List<string> guide;
        /// <summary>
        /// Remaining double time, counted down by Update.
        /// </summary>
        [ES3Serializable] public float leftDoubleTime;
        /// <summary>
        /// Current cap on remaining time; it grows with each AddDoubleTime up to
        /// DoubleData.maxTime.
        /// </summary>
        [ES3Serializable] public float maxDoubleTime;
        /// <summary>
        /// Any nonzero value means the player has rated.
        /// </summary>
        [ES3Serializable] public int rate;

        /// <summary>
        /// How many charity grants have been paid, checked against the configured limit.
        /// </summary>
        [ES3Serializable] public int brokenTimes;

        [ES3NonSerializable]
        public int GetDoubles => leftDoubleTime > 0 || ClassSingleton<Deployer>.instance.HasSkill(SkillType.DoubleEarn) ? DoubleData.times : 1;

        [ES3NonSerializable]
        public float GetDoubleTimeValue => leftDoubleTime / DoubleData.maxTime;

        /// <summary>
        /// Built once in the constructor from config; it is not saved.
        /// </summary>
        public DoubleTimeData DoubleData { get; private set; }

        public uint GetGems { get => Gems.gems; private set => Gems.SetGems(value); }

        public uint TotalGems => Gems.totalGems;

        /// <summary>
        /// SavePath is told only when the id actually changes; OnBeforeSave later asserts that the
        /// two agree.
        /// </summary>
        public void SetPlayerId(string playerId)
        {
            if (!string.Equals(playerId, id))
            {
                id = playerId;
                SavePath.SetPlayerId(playerId);
            }
        }

        /// <summary>
        /// Charity can be granted only ConfigVariable.GetCharityTimes() times. Each grant pays
        /// ConfigVariable.GetCharityCoin() coins and marks the player dirty without saving at once.
        /// </summary>
        public bool BrokenCharity()
        {
            if (brokenTimes < ConfigVariable.GetCharityTimes())
            {
                ++brokenTimes;
                IsDirty = true;
                DataHelper.AddPlayerItem(PlayerItemType.Coin, ConfigVariable.GetCharityCoin());
                return true;
            }

            return false;
        }

        public bool Rated()
        {
            return rate != 0;
        }

        /// <summary>
        /// A null list means nothing is completed yet, so every tutorial may start.
        /// </summary>
        public bool CanTutorialStart(string guideName)
        {
            if (guide == null)
                return true;

            return !IsTutorialCompleted(guideName);
        }

        public bool IsTutorialCompleted(string guideName)
        {
            return guide.Contains(guideName);
        }

        /// <summary>
        /// Creates the list if loading left it null, merges the name in, and writes the player
        /// record at once.
        /// </summary>
        public void SaveTutorial(string guideName)
        {
            if (guide == null)
                guide = new List<string>(8);

            Utility.Union(guide, guideName);
            this.Save(true);
        }

        /// <summary>
        /// The uint balance and int cost are both widened to long, so a negative cost compares
        /// without wrapping.
        /// </summary>
        public bool EnoughGems(int cost)
        {
            return GetGems >= cost;
        }

        public void SetGems(uint value, bool save = true)
        {
            Gems.SetGems(value, save);
        }

        /// <summary>
        /// Zero returns without saving. A gain also raises the lifetime total in Gems; a loss
        /// passes its magnitude to CostGems, which floors at zero, so -50 with 30 gems leaves 0.
        /// </summary>
        public void AddGems(int value, bool save = true)
        {
            if (value == 0)
                return;

            if (value > 0)
            {
                Gems.AddGems((uint)value, save);
            }
            else
            {
                Gems.CostGems((uint)-value, save);
            }
        }

        /// <summary>
        /// Reads three values from the ExtendTimeLimit row and multiplies the two time values by
        /// 60; a configured 30 becomes an addTime of 1800.
        /// </summary>
        private void InitDoubleData()
        {
            ConfigVariable.Data cv = ConfigVariable.FindOfId((int)VariableIndex.ExtendTimeLimit);
            DoubleData = new DoubleTimeData
            {
                times = cv.AsInt(1),
                addTime = cv.AsFloat(2) * 60,
                maxTime = cv.AsFloat(3) * 60,
            };
        }

        #endregion

        /// <summary>
        /// Sets up the non-serialized reactive members, an empty operator list, fresh gems and the
        /// double-time config. School and Toys are left unset.
        /// </summary>
        public PlayerData()
        {
            DoubleTime = new ReactiveProperty<PlayerData>(this);
            guide = new List<string>(8);
            UserRating = new ReactiveProperty<int>();
            Operators = new ReactiveCollection<OperatorData>();
            Gems = new PlayerGems();
            InitDoubleData();
        }

        /// <summary>
        /// Path for a brand-new player: default school slots and toys, and this instance becomes
        /// the active player.
        /// </summary>
        public PlayerData(string id) : this()
        {
            this.id = id;

            CreateDefaultSchool();
            CreateDefaultToys();
            AsMain(this);
        }

        /// <summary>
        /// Replaces the active player without disposing the previous one.
        /// </summary>
        public static void AsMain(PlayerData playerData)
        {
            PlayerData _ = Data;
            Data = playerData;
        }

        /// <summary>
        /// Collections are saved before the player file, so OnSave, which also saves gems, runs
        /// last; gems that changed while the player file did not are saved after it.
        /// </summary>
        public void SaveAll(bool forceDirty = true)
        {
            SaveOperators(forceDirty);
            SaveSchool(forceDirty);
            SaveToys(forceDirty);
            SaveAchievements(forceDirty);
            SaveBagItems(forceDirty);

            this.Save(forceDirty);
            Gems.Save(false);
        }

        public override void OnBeforeSave()
        {
            // Stops a save if this record's id differs from SavePath's current player id.
            SavePath.AssertPlayerIdMatch(id);
        }

        public override void OnSave()
        {
            base.OnSave();
            // Writes gems on every player save, so the two records stay in step.
            Gems.Save(true);
        }

        private void LoadGems()
        {
            Gems.LoadInto();
        }

        /// <summary>
        /// Gems are not loaded here; OnLoad loads them.
        /// </summary>
        public void LoadAll()
        {
            LoadAchievementData();
            LoadToyData();
            LoadOperatorData();
            LoadBagItems();
            LoadSchool();
        }

        /// <summary>
        /// Deletes every save type stored under the Player path: whole folders for array types,
        /// single files otherwise. The in-memory state is left unchanged.
        /// </summary>
        public void DeleteAll()
        {
            foreach (SaveTypeMetaData std in SaveTypes.Types)
            {
                if (std.attribute.path == SaveDataPath.Player)
                {
                    if (std.attribute.array)
                        ClassSingleton<SaveSystem>.instance.DeleteFolder(SavePath.GetPath(std.type));
                    else
                        ClassSingleton<SaveSystem>.instance.DeleteFile(SavePath.GetPath(std.type));
                }
            }
        }

        /// <summary>
        /// Makes the loaded record the active player and rebuilds the non-serialized state from
        /// saved fields: the rating, the countdown and the gem record.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();

            AsMain(this);

            UserRating.Value = rate;
            _doubleSeconds.SetTime(leftDoubleTime);
            
            LoadGems();
        }

        #region 学校

        private void CreateDefaultSchool()
        {
            School = School.CreateDefault();
        }

        /// <summary>
        /// Missing slot records fall back to the default unlocked slots.
        /// </summary>
        private void LoadSchool()
        {
            List<SchoolSlotData> slots = SaveData<SchoolSlotData>.LoadList();
            if (slots != null)
            {
                School = new School(slots);
            }
            else
            {
                CreateDefaultSchool();
            }
        }

        #endregion

        public void OnStart()
        {
        }

        /// <summary>
        /// Does nothing once time is used up. Otherwise it copies the countdown back each call.
        /// When the countdown reports it has finished, it notifies and marks the record dirty so
        /// the final value gets saved.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (leftDoubleTime <= 0)
                return;

            bool isTimesUp = _doubleSeconds.Update(deltaTime);
            leftDoubleTime = _doubleSeconds.time;
            if (isTimesUp)
            {
                DoubleTime.SetValueAndForceNotify(this);
                IsDirty = true;
            }
        }

        /// <summary>
        /// First the cap grows by addTime up to the config maximum, then the remaining time grows
        /// by addTime up to the cap. With addTime 1800 and maxTime 5400, a first grant from zero
        /// gives cap 1800 and 1800 left. Once the cap reaches 5400, a grant with 4000 left gives
        /// 5400.
        /// </summary>
        public void AddDoubleTime(bool save = true)
        {
            float addTime = DoubleData.addTime;
            maxDoubleTime = Mathf.Min(maxDoubleTime + addTime, DoubleData.maxTime);
            leftDoubleTime = Mathf.Min(leftDoubleTime + addTime, maxDoubleTime);
            _doubleSeconds.SetTime(leftDoubleTime);
            DoubleTime.SetValueAndForceNotify(this);

            this.SaveOrDirty(save);
        }

        public void RateSuccess()
        {
            rate = 1;
            UserRating.Value = rate;
            this.Save(true);
        }

        public void SaveOperators(bool forceDirty = true)
        {
            ClassSingleton<SaveSystem>.instance.SaveManyData(Operators, forceDirty);
        }

        public void SaveSchool(bool forceDirty = true)
        {
            // Tolerates School being unset.
            School?.Save(forceDirty);
        }


        public override void Dispose()
        {
            base.Dispose();

            // Clears the static reference even if this instance is not the active one.
            Data = null;
            UserRating = null;
            DoubleTime = null;
        }

        public static void Destroy()
        {
            Data?.Dispose();
        }


        [ES3NonSerializable]
        public override int Id => id.GetHashCode();
    }
}
