/*
 * Stores one saved status record per achievement, keyed by the config id, with the config row
 * fetched lazily and cached. Status changes go through the setter, which republishes the record on
 * Update, and EndThis only turns Complete into End before forcing a save.
 */
using System;
using Config;
using UnityEngine;
using UniRx;

namespace GameCode.Data {
    // 每个成就存储一个
    [SaveData(path = SaveDataPath.Player, array = true)]
    [ES3Serializable]
    [Serializable]
    public class AchievementData : SaveData<AchievementData> {
        [ES3Serializable]
        public int id;

        [ES3Serializable, SerializeField]
        private QuestStatus status;
        
        private ConfigAchievement.Data _config;

        public ConfigAchievement.Data Config {
            get => _config ?? (_config = ConfigSource<ConfigAchievement,ConfigAchievement.Data>.FindOfId(id));
            set => _config = value;
        }

        public override int Id => id;

        public QuestStatus Status {
            get => status;
            set {
                status = value;
                // Force-notify fires even when the same instance is set again, so subscribers hear
                // every status change.
                Update.SetValueAndForceNotify(this);
            }
        }

        public override string ToString() {
            return GetType().Name + ",id:" + id + ",status:" + status;
        }

        public bool EndThis() {
            if (Status == QuestStatus.Complete) {
                Status = QuestStatus.End;
                this.Save(true);
                return true;
            }

            return false;
        }

        public ReactiveProperty<AchievementData> Update { get; } = new ReactiveProperty<AchievementData>();

        public static QuestStatus GetStatus(AchievementData data) {
            // A null record reads as Idle.
            return data == null ? QuestStatus.Idle : data.Status;
        }
    }
}
