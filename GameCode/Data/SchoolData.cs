/*
 * Runs operator training. A School owns a list of slots, and each slot is a saved SchoolSlotData
 * holding one student operator, the trained stat, a start time and an optional item. Training
 * fills an empty slot; FinishTraining adds the slot's improvement to the operator once the time
 * has passed or when forced; StopTraining either finishes the slot or clears it. Training length
 * shrinks with the student's Iq, and the cost to finish early scales with the time still left.
 * SchoolData only holds a raw slot list and is marked obsolete.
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
    [Obsolete]
    [ES3Serializable]
    public class SchoolData
    {
        public List<SchoolSlotData> slots;
    }

    public class School
    {
        /// <summary>
        /// Changes to a slot are announced through UpdateSlot, which reassigns the slot in place so
        /// observers see a replace.
        /// </summary>
        public ReactiveCollection<SchoolSlotData> Slots { get; }

        public School()
        {
            Slots = new ReactiveCollection<SchoolSlotData>();
        }

        public School(List<SchoolSlotData> slots)
        {
            Slots = new ReactiveCollection<SchoolSlotData>(slots);
        }

        public void Save(bool forceDirty = true)
        {
            DataHelper.SaveCollectionData(Slots, forceDirty);
        }

        [Obsolete]
        public void SaveRaw()
        {
            foreach (SchoolSlotData schoolSlotData in Slots)
            {
                schoolSlotData.SaveRaw();
            }
        }

        public SchoolSlotData FindOfStudent(int studentId)
        {
            foreach (SchoolSlotData data in Slots)
                if (data.studentId == studentId)
                    return data;

            return null;
        }

        public SchoolSlotData FindOfId(int slotId)
        {
            foreach (SchoolSlotData data in Slots)
                if (data.id == slotId)
                    return data;

            return null;
        }

        public SchoolSlotData FindEmpty()
        {
            foreach (SchoolSlotData data in Slots)
                if (data.IsEmpty)
                    return data;

            return null;
        }

        /// <summary>
        /// Reads the active player's school, not this instance, and is true while a slot holds the
        /// operator and its time has not yet passed.
        /// </summary>
        public bool IsTraining(OperatorData od)
        {
            SchoolSlotData slot = PlayerData.Data.School.FindOfStudent(od.id);
            return slot != null && !slot.IsTrainingComplete(out _);
        }

        /// <summary>
        /// Rejects an operator already sitting in any slot, even a finished one, and rejects when
        /// no slot is empty; both cases are logged. On success the out value is the first empty
        /// slot.
        /// </summary>
        public bool TryTraining(OperatorData od, out SchoolSlotData slot)
        {
            slot = default;
            SchoolSlotData has = FindOfStudent(od.id);
            if (has != null)
            {
                Dbg.Error("重复训练:" + od.id + ",Slot:" + has.id);
                return false;
            }

            slot = FindEmpty();
            if (slot == null)
            {
                Dbg.Error("没有位置:" + od.id);
                return false;
            }

            return true;
        }

        public bool Training(OperatorData od, OpStatsType type)
        {
            if (TryTraining(od, out SchoolSlotData slot))
            {
                Training(od, type, slot);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Occupies the given slot without checking that it is empty, starts the timer from server
        /// time, then saves and notifies.
        /// </summary>
        public void Training(OperatorData od, OpStatsType type, SchoolSlotData slot)
        {
            slot.studentId = od.id;
            slot.startTime = Game.GetServerTime();
            slot.stats = type;
            slot.Save();
            UpdateSlot(slot);
        }

        public void FinishTraining(bool force = false)
        {
            // Iterates over a copy because FinishTraining reassigns items through UpdateSlot, and
            // changing the list during its own enumeration would throw.
            foreach (SchoolSlotData slot in new List<SchoolSlotData>(Slots))
            {
                FinishTraining(slot, force);
            }
        }

        /// <summary>
        /// Needs an occupied slot whose student still exists, plus either force or elapsed time.
        /// The stat gain from GetImprove is applied and saved before the slot is cleared. A slot
        /// whose operator is gone returns false and stays occupied.
        /// </summary>
        public bool FinishTraining(SchoolSlotData slot, bool force = false)
        {
            if (slot.IsEmpty)
            {
                return false;
            }

            if (slot.Student != null && (force || slot.IsTrainingComplete(out _)))
            {
                OperatorData od = slot.Student;
                if (od != null)
                {
                    od.AddStats(slot.stats, slot.GetImprove());
                    od.Save();
                    od.Update();

                    slot.Clear();
                    slot.Save();
                    UpdateSlot(slot);

                    return true;
                }
            }

            return false;
        }

        public bool FinishTraining(int slotId, bool force = false)
        {
            SchoolSlotData slot = FindOfId(slotId);
            return slot != null && FinishTraining(slot, force);
        }

        public bool StopTraining(int slotId)
        {
            SchoolSlotData slot = FindOfId(slotId);
            return slot != null && StopTraining(slot);
        }

        /// <summary>
        /// Finishes the slot when it is due. Otherwise it clears the slot with no stat gain, but
        /// only if the operator still exists; a slot naming a missing operator is left as is.
        /// </summary>
        public bool StopTraining(SchoolSlotData slot)
        {
            if (slot.IsEmpty)
            {
                return false;
            }
            
            if (FinishTraining(slot))
            {
                return true;
            }

            if (PlayerData.Data.FindOperator(slot.studentId) != null)
            {
                slot.Clear();
                slot.Save();
                UpdateSlot(slot);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds and saves the slot without checking for an existing slot with the same id; its
        /// Config is looked up lazily from that id.
        /// </summary>
        public SchoolSlotData UnlockSlot(int slotId)
        {
            var slot = new SchoolSlotData { id = slotId };
            Slots.Add(slot);
            slot.Save();
            return slot;
        }

        public void UpdateSlot(SchoolSlotData slot)
        {
            int index = Slots.IndexOf(slot);
            if (index != -1)
                Slots[index] = slot;
        }

        public static School CreateDefault()
        {
            var school = new School();

            // Only config rows with the Default unlock type start unlocked; their Config is preset
            // so no lookup is needed later.
            foreach (ConfigSchool.Data cs in ConfigSchool.FindAll())
            {
                if (cs.unlockType == SchoolUnlockType.Default)
                {
                    school.Slots.Add(new SchoolSlotData { id = cs.id, Config = cs });
                }
            }

            return school;
        }

        public void Delete()
        {
            DataHelper.DeleteCollectionData(Slots);
        }
    }

    [Serializable]
    [ES3Serializable]
    [SaveData(path = SaveDataPath.Player, array = true)]
    public class SchoolSlotData : SaveData<SchoolSlotData>
    {
        public int id;

        /// <summary>
        /// -1 marks an empty slot, the same value as EmptyId.
        /// </summary>
        public int studentId = -1;

        public long startTime;

        /// <summary>
        /// 0 means no item, as GetImprove checks.
        /// </summary>
        public int itemId;

        public OpStatsType stats;

        private const int Training = 1;
        private const int Complete = 2;
        private const int End = 3;

        private ConfigSchool.Data _config;
        
        private const int EmptyId = -1;

        public bool IsEmpty => studentId == EmptyId;

        /// <summary>
        /// Looked up from the active player on every access; null when the operator is missing.
        /// </summary>
        public OperatorData Student => PlayerData.Data.FindOperator(studentId);

        /// <summary>
        /// Minutes to seconds, reduced by Iq and truncated: a trainingTime of 10 with Iq 0.25 gives
        /// 450. A student must exist for this to run.
        /// </summary>
        private int TrainingSeconds => (int)(Config.trainingTime * 60f * (1f - Student.Iq));

        /// <summary>
        /// Keeps stats and itemId; only the occupant and the start time are reset.
        /// </summary>
        public void Clear()
        {
            studentId = -1;
            startTime = 0;
        }

        public ConfigSchool.Data Config
        {
            // Looks the config up once by id and caches it.
            get => _config ?? (_config = ConfigSchool.FindOfId(id));
            set => _config = value;
        }

        /// <summary>
        /// Base gain from config, plus the bag item bonus only when it is a TrainImprover item whose
        /// effect type matches the trained stat.
        /// </summary>
        public int GetImprove()
        {
            int value = Config.trainingImprove;
            if (itemId != 0)
            {
                var cbg = ConfigBagItem.FindOfId(itemId);
                if (cbg != null && (int)cbg.itemType == (int)PlayerItemType.TrainImprover && (int)stats == cbg.effectType)
                {
                    value += (int)cbg.effectValue;
                }
            }

            return value;
        }

        public bool IsTrainingComplete(out TimeSpan left) => Tools.IsComplete(startTime, TrainingSeconds, out left);

        public bool HasTrainingFinishedCost(out int cost)
        {
            return HasTrainingFinishedCost(startTime, TrainingSeconds, out cost);
        }
        
        public static bool HasTrainingFinishedCost(long startTime, int seconds, out int cost)
        {
            // The full early-finish cost comes from the SchoolTime config row.
            int total = ConfigVariable.FindOfId((int)VariableIndex.SchoolTime).AsInt(1);
            return HasTrainingFinishedCost(startTime, seconds, out cost, total);
        }
        
        /// <summary>
        /// True with cost 0 once training is done. Otherwise the cost is the full price times the
        /// fraction of time left, rounded up: 100 with 90 of 450 seconds left gives 20.
        /// </summary>
        public static bool HasTrainingFinishedCost(long startTime, int seconds, out int cost, int total)
        {
            if (!Tools.IsComplete(startTime, seconds, out TimeSpan left))
            {
                cost = total;
                cost = Mathf.CeilToInt(cost * ((float)left.TotalSeconds / seconds));
                return false;
            }

            cost = 0;
            return true;
        }

        public override int Id => id;
    }
}
