/*
 * Saved employee with a position and a room, plus a runtime status that is not saved and is reset
 * to 0 on destroy.
 */
using System;
using Config;

namespace GameCode.Data
{
    [Serializable]
    [ES3Serializable]
    public class EmployeeData
    {
        [ES3Serializable]
        public int id;
        
        [NonSerialized]
        [ES3NonSerializable]
        public int status;
        
        [ES3Serializable]
        public int locateId;
        
        [ES3Serializable]
        public int roomId;

        private ConfigEmployee.Data _config;
        public ConfigEmployee.Data Config
        {
            // When no config has been assigned, each read performs a fresh lookup by id.
            get => _config ?? ConfigEmployee.FindOfId(id);
            set => _config  = value;
        }

        public bool IsWorking => status == 2001;
        /// <summary>
        /// Any status of 2000 or above counts as arrived, and that includes the working status
        /// 2001.
        /// </summary>
        public bool AlreadyCame => status >= 2000;

        public void OnDestroy()
        {
            status = 0;
        }
    }
}
