/*
 * Saved progress of one quest: its status and visibility. Its config is looked up by id on first
 * use and then cached.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    [ES3Serializable]
    public class QuestData : SaveData<QuestData>
    {
        [ES3Serializable]
        public int id;

        [ES3Serializable]
        public QuestStatus status;

        [ES3Serializable]
        public bool visible;

        private ConfigQuest.Data _config;
        public ConfigQuest.Data Config
        {
            get { return _config ??= ConfigQuest.FindOfId(id); }
            set => _config = value;
        }

        public override int Id => id;

        public int OrderValue
        {
            get
            {
                // Orders by status first, then by priority. For example, a status with value 2 and
                // priority 5 gives 25; status stays first as long as priority is below 10.
                return (int)status * 10 + Config.priority;
            }
        }

        public override string ToString()
        {
            return $"{GetType()} id:{id} status:{status}";
        }

        public void EndThis()
        {
            status = QuestStatus.End;
            this.Save();
        }
    }

}
