/*
 * Keeps one auth string in a player save record. SetAuth marks the record dirty only when the
 * value changes under ordinal comparison, and HasAuth treats null and empty alike.
 */
using System;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Player)]
    [ES3Serializable]
    public class PlayerSdkData : SingleSaveData<PlayerSdkData>
    {
        [ES3Serializable] public string auth;

        public bool HasAuth()
        {
            return !string.IsNullOrEmpty(auth);
        }
        
        public void SetAuth(string authId)
        {
            if (!string.Equals(authId, auth, StringComparison.Ordinal))
            {
                auth = authId;
                IsDirty = true;
            }
        }
    }
}
