/*
 * Forwards the game's analytics calls (guide steps, user level, level start, finish and fail,
 * purchase events, custom events and cloud config lookups) to the ZaldetroAnalyticsForAndroid
 * singleton. That singleton is created on the first call and talks to the Java bridge. This class
 * holds no state, and each method is a one-line pass-through.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zaldetro.Analytics
{
    public class ZaldetroAnalytics
    {
        /// <summary>
        /// The body is empty; the bridge singleton is created on the first forwarding call instead.
        /// </summary>
        public static void Start() { }

        public static void SetLogEnabled(bool value)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().SetLogEnabled(value);
        }

        /// <summary>
        /// Returns whatever Java getCloudConfig returns for key; defaultValue is handed to Java
        /// unchanged for the Java side to fall back on.
        /// </summary>
        public static string ConfigValueForKey(string key, string defaultValue)
        {
            return Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().GetCloudConfig(key, defaultValue);
        }

        public static void OnEnterGame()
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().onEnterGame();
        }

        public static void OnEnterLaunchLoading()
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().onEnterLaunchLoading();
        }

        public static void SetUserGuideByStep(string step)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().onUserGuideStep(step);
        }

        public static void SetUserLevel(int level)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().SetUserLevel(level);
        }

        public static void StartLevel(string level)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().StartLevel(level);
        }

        public static void FinishLevel(string level)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().FinishLevel(level);
        }

        public static void FailLevel(string level)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().FailLevel(level);
        }

        public static void ShowIapProduct(string goodsId)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().ShowIapProduct(goodsId);
        }

        public static void SendIapReward(string step)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().SendIapReward(step);
        }

        /// <summary>
        /// On the Android side, ids equal to the enter-game or launch-loading names are rerouted to
        /// their dedicated calls instead of the generic event.
        /// </summary>
        public static void Event(string eventId)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().Event(eventId);
        }

        /// <summary>
        /// attributes is serialized to a JSON string before it crosses into Java.
        /// </summary>
        public static void Event(string eventId, Dictionary<string, string> attributes)
        {
            Zaldetro.Platform.ZaldetroAnalyticsForAndroid.getInstance().Event(eventId, attributes);
        }
    }

}
