/*
 * Implements ISdkAdapter with no service behind it. Every lifecycle, event and tracking hook is
 * empty, IsUserLinked reports false, config reads give the type's default, and a rating request
 * reports success at once, so game code can call the adapter the same way whether or not a real
 * SDK is present.
 */
using System;
using System.Collections.Generic;
using Core;

namespace GameCode.SDK
{
    public class DummySdk : ISdkAdapter
    {
        public void OnLoading(List<Action<GameLoading>> actions)
        {
            
        }

        public void OnStart()
        {
            
        }

        public void OnSignInUser(string userId, bool newUser)
        {
            
        }

        public void LogEvent(string eventName)
        {
            
        }

        public bool IsUserLinked()
        {
            return false;
        }

        public T GetConfigValue<T>(string key)
        {
            // No config is stored, so callers get null for reference types and zero or false for
            // value types.
            return default;
        }

        public void OnGuideCompleted(string guideId)
        {
            
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            
        }

        public void StartRating(Action<bool> onComplete)
        {
            onComplete?.Invoke(true);
        }

        public void OnGuideBegin(string currentGuideId)
        {
            
        }

        public void SyncDataBeforeLoadingMapData(GameLoading loading)
        {
            
        }

        public void OnMapInit()
        {
        }

        public void ReplaceRemoteConfig()
        {
        }

        public void OpenStoreUrl()
        {
        }

        public void TrackRevenue(string name, double amount, string currency, string transactionId)
        {
        }
    }
}
