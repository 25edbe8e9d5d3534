/*
 * Holds one operator's saved state: raw stat points, quality, per-slot skill values, deploy
 * records and the time of its last recall. Scaled stats and skill bonuses are computed on read
 * from the operator's config row, fetched by id and cached. AddStats drives quality progression:
 * raising a stat can promote the operator through quality rows from ConfigVariable, which cap
 * stats and reset skill values. Deploying and returning edit the deploys list, then save the
 * record and pass it to PlayerData through Update; OnLoad prunes records outside the hotel scope.
 */
using System;
using System.Collections.Generic;
using Config;
using SDK;
using UniRx;
using UnityEngine;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    [SaveData(path = SaveDataPath.Player, array = true)]
    public class OperatorData : SaveData<OperatorData>, IDeploy, ISkillCaster
    {
        public int id;
        public int quality;

        [Header("金融")]
        public int finance;

        [Header("智商")]
        public int iq;

        [Header("效率")]
        public int efficiency;

        [Header("战略")]
        public int strategy;

        [Header("管理")]
        public int manage;

        public float skillValue1;
        public float skillValue2;
        public float skillValue3;
        public long lastUsedTime;

        /// <summary>
        /// Only the first record with a nonzero deploy counts as active; see FindDeployData.
        /// </summary>
        [SerializeField]
        [ES3Serializable]
        public List<DeployData> deploys = new List<DeployData>();

        /// <summary>
        /// Observable copy of quality, set on creation, load and promotion so listeners see
        /// changes.
        /// </summary>
        public IntReactiveProperty Quality { get; private set; } = new IntReactiveProperty();

        /// <summary>
        /// Static, so the scope applies to every operator: when true, new records use hotel id 0
        /// and load keeps only hotel-0 records; when false, new records take the current hotel and
        /// hotel-0 records are dropped on load.
        /// </summary>
        private static bool _globalDeploy;

        /// <summary>
        /// Raw points scaled by a per-stat config factor in thousandths, e.g. finance 500 with
        /// financeFactor 3 gives 1.5.
        /// </summary>
        public float Finance => finance * Config.financeFactor / 1000f;
        public float Iq => iq * Config.iqFactor / 1000f;
        public float Efficiency => efficiency * Config.efficiencyFactor / 1000f;
        public float Strategy => strategy * Config.strategyFactor / 1000f;
        public float Manage => manage * Config.manageFactor / 1000f;

        private ConfigOperator.Data _config;

        public ConfigOperator.Data Config
        {
            // Looked up by id on first read and cached; CreateNew sets it directly.
            get { return _config ?? (_config = ConfigOperator.FindOfId(id)); }
            set { _config = value; }
        }

        public IEnumerable<(ConfigSkill.Data skill, float skillValue)> Skills
        {
            get
            {
                // Yields only the slots the config fills, in slot order, each paired with this
                // operator's current value rather than the config base.
                var config = Config;
                if (config.HasSkill1)
                {
                    yield return (config.Skill1, skillValue1);
                }

                if (config.HasSkill2)
                {
                    yield return (config.Skill2, skillValue2);
                }

                if (config.HasSkill3)
                {
                    yield return (config.Skill3, skillValue3);
                }
            }
        }

        public bool IsSkill1(SkillType type)
        {
            // Skill id 0 marks an empty slot; that check comes first so Skill1 is not read for an
            // empty slot.
            return Config.skillId1 != 0 && Config.Skill1.type == type;
        }

        public bool IsSkill2(SkillType type)
        {
            return Config.skillId2 != 0 && Config.Skill2.type == type;
        }

        public bool IsSkill3(SkillType type)
        {
            return Config.skillId3 != 0 && Config.Skill3.type == type;
        }

        public DeployData FindDeployData(out int index)
        {
            for (var i = 0; i < deploys.Count; i++)
            {
                var deployData = deploys[i];
                // Records with deploy 0 are inactive and skipped; when none is active the index is
                // -1 and the result null.
                if (deployData.deploy != 0)
                {
                    index = i;
                    return deployData;
                }
            }

            index = -1;
            return null;
        }

        public DeployData FindDeployData()
        {
            return FindDeployData(out _);
        }

        /// <summary>
        /// True means the cooldown has elapsed and the operator may deploy again; time is then
        /// zero.
        /// </summary>
        public bool IsDeployCooldown(out TimeSpan time)
        {
            return IsDeployCooldown(lastUsedTime, out time);
        }

        public bool IsDeployCooldown()
        {
            return IsDeployCooldown(out _);
        }

        public bool CanDeploy()
        {
            return !IsDeployed && IsDeployCooldown();
        }

        public void Deploy(int location)
        {
            DeployToRoom(location);
        }

        /// <summary>
        /// lastTime is read as DateTime ticks and compared with server time; 0 or less means never
        /// recalled, so ready at once. Example: a 30-minute setting gives 1800 s; 1500 s elapsed
        /// returns false with time 300 s, while 1800 s or more returns true.
        /// </summary>
        public static bool IsDeployCooldown(long lastTime, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            if (lastTime <= 0)
            {
                return true;
            }

            var totalSeconds = Tools.ToIntTotalSeconds(Game.GetServerDateTime() - new DateTime(lastTime));
            var cooldown = ConfigVariable.GetDeployCooldownMin() * 60;
            if (totalSeconds >= cooldown)
            {
                return true;
            }

            time = new TimeSpan(0, 0, cooldown - totalSeconds);
            return false;
        }

        public float GetSkillValue(int index)
        {
            // Slots are numbered from 1; any other index gives 0.
            return index switch
            {
                1 => skillValue1,
                2 => skillValue2,
                3 => skillValue3,
                _ => 0f
            };
        }

        public float GetSkillValue(SkillType type)
        {
            // When several slots share the type, the first matching slot wins.
            if (IsSkill1(type))
            {
                return skillValue1;
            }

            if (IsSkill2(type))
            {
                return skillValue2;
            }

            if (IsSkill3(type))
            {
                return skillValue3;
            }

            return 0f;
        }

        public static OperatorData CreateNew(int operatorId)
        {
            var data = new OperatorData();
            var config = ConfigOperator.FindOfId(operatorId);
            // Base stats and skill values are copied from the config row, and quality starts at 1
            // in both the field and the observable.
            data.Config = config;
            data.quality = 1;
            data.id = operatorId;
            data.finance = config.finance;
            data.efficiency = config.efficiency;
            data.iq = config.iq;
            data.manage = config.manage;
            data.strategy = config.strategy;
            data.skillValue1 = config.skillValue1;
            data.skillValue2 = config.skillValue2;
            data.skillValue3 = config.skillValue3;

            data.Quality.Value = 1;

            return data;
        }

        public void SetStats(OpStatsType type, int value)
        {
            // An unlisted type is ignored here, and GetStats returns 0 for it.
            switch (type)
            {
                case OpStatsType.Finance:
                    finance = value;
                    break;
                case OpStatsType.Iq:
                    iq = value;
                    break;
                case OpStatsType.Efficiency:
                    efficiency = value;
                    break;
                case OpStatsType.Strategy:
                    strategy = value;
                    break;
                case OpStatsType.Manage:
                    manage = value;
                    break;
            }
        }

        public void AddStats(OpStatsType type, int addValue)
        {
            var value = GetStats(type);
            value += addValue;
            SetStats(type, value);

            // Promotes while all five stats have reached the current quality's cap; QualityUp
            // fails at max quality or when no next row exists, which ends the loop.
            while (IsQualityMax())
            {
                if (!QualityUp())
                {
                    break;
                }
            }

            // Only the changed stat is clamped, to the cap of the quality reached after promotion.
            // Example: cap 100, finance 95 plus 10 gives 105; if the other four are already at 100
            // and the next quality caps at 200, finance stays 105, otherwise it becomes 100.
            value = Mathf.Min(ConfigVariable.GetOpQuality(quality).AsInt(2), value);
            SetStats(type, value);
        }

        private void OnQualityUp(ConfigVariable.Data data)
        {
            // Column 3 of the new quality row is a flat bonus added to each filled slot's config
            // base, so skill values carry only the current quality's bonus, not a sum over
            // promotions.
            var addValue = data.AsFloat(3);
            if (Config.HasSkill1)
            {
                skillValue1 = Config.skillValue1 + addValue;
            }

            if (Config.HasSkill2)
            {
                skillValue2 = Config.skillValue2 + addValue;
            }

            if (Config.HasSkill3)
            {
                skillValue3 = Config.skillValue3 + addValue;
            }
        }

        private bool QualityUp()
        {
            // Config.maxQuality stops promotion even if ConfigVariable has further rows.
            if (quality >= Config.maxQuality)
            {
                return false;
            }

            var nextQuality = ConfigVariable.NextQuality(quality);
            if (nextQuality != null)
            {
                // Column 1 of the row is the new quality value; the observable is set last so
                // listeners read the new skill values.
                quality = nextQuality.AsInt(1);
                OnQualityUp(nextQuality);
                Quality.Value = quality;
                return true;
            }

            return false;
        }

        private bool IsQualityMax()
        {
            // Column 2 of the current quality row is the per-stat cap, shared by all five stats.
            var maxValue = ConfigVariable.GetOpQuality(quality).AsInt(2);
            return finance >= maxValue
                   && iq >= maxValue
                   && efficiency >= maxValue
                   && strategy >= maxValue
                   && manage >= maxValue;
        }

        public float GetSkillValueOfType(SkillType type)
        {
            // Maps a skill type to the scaled stat that feeds it; other types have no stat part
            // and give 0.
            return type switch
            {
                SkillType.SalaryReduce => Manage,
                SkillType.ServiceTimeReduce => Efficiency,
                SkillType.CoinBonus => Finance,
                SkillType.ItemLevelCostReduce => Strategy,
                _ => 0f
            };
        }

        public float GetSkillValues(int scene, SkillType type)
        {
            // Starts from the stat part and adds the value of each of this operator's skills
            // matching both type and scene. Example: Manage 1.5 plus one SalaryReduce skill valued
            // 0.2 in scene 2 gives 1.7 for scene 2 and 1.5 elsewhere.
            var skillValues = GetSkillValueOfType(type);
            foreach (var (skill, skillValue) in Skills)
            {
                if (skill.type == type && skill.scene == scene)
                {
                    skillValues += skillValue;
                }
            }

            return skillValues;
        }

        public void DeployToRoom(int roomGenre)
        {
            // An active record is reused and only its room changes; otherwise a new record is
            // tagged with the hotel scope chosen by _globalDeploy.
            var deployData = FindDeployData();
            if (deployData == null)
            {
                deployData = new DeployData
                {
                    hotelId = _globalDeploy ? 0 : HotelData.HotelId,
                };
                deploys.Add(deployData);
            }

            deployData.deploy = roomGenre;

            this.Save();
            Update();
        }

        /// <summary>
        /// 0 means not deployed; Deployer also uses it as the room key when restoring.
        /// </summary>
        public int DeployedLocation => FindDeployData()?.deploy ?? 0;

        public void ReturnDeploy()
        {
            var deployData = FindDeployData(out var index);
            if (deployData != null)
            {
                deploys.RemoveAt(index);
            }

            // The recall time is stamped even when no active record existed, so the deploy
            // cooldown restarts on every call.
            lastUsedTime = Game.GetServerTime();

            this.Save();
            Update();
        }

        public bool IsDeployed => FindDeployData() != null;
        public bool IsTraining => PlayerData.Data.School.IsTraining(this);

        /// <summary>
        /// Only standard operators that are neither deployed nor in training can train.
        /// </summary>
        public bool IsTrainable => !IsDeployed && !IsTraining && Config.type == OperatorType.Standard;

        public SchoolSlotData FindTrainSlot()
        {
            return PlayerData.Data.School.FindOfStudent(id);
        }

        public override int Id => id;

        public override void OnLoad()
        {
            base.OnLoad();

            // Resyncs the observable with the loaded quality.
            Quality.Value = quality;

            RemoveObsoleteDeployData();
        }

        private void RemoveObsoleteDeployData()
        {
            if (_globalDeploy)
            {
                // IsDirty is set only when something was removed, so an unchanged record is not
                // flagged.
                if (deploys.RemoveAll(d => d.hotelId != 0) > 0)
                {
                    IsDirty = true;
                }
            }
            else
            {
                // Per-hotel mode drops only hotel-0 records; records tagged with any hotel id are
                // kept.
                if (deploys.RemoveAll(d => d.hotelId == 0) > 0)
                {
                    IsDirty = true;
                }
            }
        }

        public int GetStats(OpStatsType type)
        {
            return type switch
            {
                OpStatsType.Finance => finance,
                OpStatsType.Iq => iq,
                OpStatsType.Efficiency => efficiency,
                OpStatsType.Strategy => strategy,
                OpStatsType.Manage => manage,
                _ => 0,
            };
        }

        public bool IsStatsMax(OpStatsType type)
        {
            // Maxed only at the config's top quality with the stat at or above that quality's cap.
            return quality >= Config.maxQuality && GetStatsAmountNormalized(type) >= 1;
        }

        public float GetStatsAmountNormalized(OpStatsType type)
        {
            // Float division clamped to 0..1; e.g. 50 points with a cap of 200 gives 0.25.
            return Mathf.Clamp01(GetStats(type) / ConfigVariable.GetOpQuality(quality).AsFloat(2));
        }

        public void Update()
        {
            PlayerData.Data.UpdateOperator(this);
        }
    }

    [Serializable]
    [ES3Serializable]
    public class DeployData
    {
        /// <summary>
        /// Room value; 0 marks the record as inactive for FindDeployData.
        /// </summary>
        public int deploy;
        public int hotelId;
        public long time;

        /// <summary>
        /// Stamps the current hotel and server time along with the room.
        /// </summary>
        public void OnDeploy(int scene)
        {
            deploy = scene;
            hotelId = HotelData.HotelId;
            time = Game.GetServerTime();
        }

        public void OnReturn()
        {
            // Zeroing deploy makes FindDeployData skip this record.
            deploy = 0;
            hotelId = 0;
            time = 0;
        }
    }
}
