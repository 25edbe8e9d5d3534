/*
 * A lazily created singleton that holds a handle to the Java bridge object and forwards analytics
 * calls to it by method name. Unlike ZaldetroForAndroid, these methods have no platform check and
 * call Java directly. Event(string) intercepts two reserved ids and routes them to dedicated
 * calls. Map events are serialized to JSON first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zaldetro.Platform
{
	public class ZaldetroAnalyticsForAndroid
	{
		/// <summary>
		/// These ids are intercepted by Event(string) and sent as their dedicated calls instead of
		/// "event".
		/// </summary>
		static string enterGameName = "yl_enter_game";
		static string enterLaunchLoading = "yl_enter_launch_loading";

		private static ZaldetroAnalyticsForAndroid Instance;
		private AndroidJavaObject javaObject;

		/// <summary>
		/// Creates the instance on the first call; the constructor fetches the Java bridge through
		/// its static getInstance.
		/// </summary>
		public static ZaldetroAnalyticsForAndroid getInstance()
		{
			if (Instance == null)
			{
				Instance = new ZaldetroAnalyticsForAndroid();
			}
			return Instance;
		}

		private ZaldetroAnalyticsForAndroid()
		{
				javaObject = new AndroidJavaClass("com.zaldetro.common.BrabevoGamingSDKBridge").CallStatic<AndroidJavaObject>("getInstance");
		}

		public void onEnterGame()
		{

			javaObject.Call("onEnterGame");
		}

		public void onEnterLaunchLoading()
		{

			javaObject.Call("onEnterLaunchLoading");
		}

		public void onUserGuideStep(string step)
		{
			javaObject.Call("onUserGuideStep", step);
		}

		public void SetUserLevel(int level)
		{

			javaObject.Call("setUserLevel", level);
		}

		public void StartLevel(string level)
		{

			javaObject.Call("startLevel", level);
		}

		public void FinishLevel(string level)
		{

			javaObject.Call("finishLevel", level);
		}

		public void FailLevel(string level)
		{

			javaObject.Call("failLevel", level);
		}

		public void ShowIapProduct(string googdId)
		{

			javaObject.Call("showIapProduct", googdId);
		}

		public void SendIapReward(string step)
		{

			javaObject.Call("sendIapReward", step);
		}

		/// <summary>
		/// For example, "yl_enter_game" produces Java onEnterGame rather than event, while any
		/// other id goes to event. A null eventId throws at Equals.
		/// </summary>
		public void Event(string eventId)
		{
			if (eventId.Equals(enterGameName))
			{
				onEnterGame();
				return;
			}
			else if (eventId.Equals(enterLaunchLoading))
			{
				onEnterLaunchLoading();
				return;
			}

			javaObject.Call("event", eventId);
		}

		/// <summary>
		/// The dictionary is serialized with JSONObject and sent, together with the id, to
		/// eventMap.
		/// </summary>
		public void Event(string eventId, Dictionary<string, string> dict)
		{
			string jsonStr = Zaldetro.Api.JSONObject.Serialize(dict);
			javaObject.Call("eventMap", eventId, jsonStr);
		}

		public void SetLogEnabled(bool value)
		{
			// Calls the static Java method directly rather than going through javaObject.
			new AndroidJavaClass("com.zaldetro.common.BrabevoGamingSDKBridge").CallStatic("setLogEnabled", value);
		}

		public string GetCloudConfig(string key, string def)
		{
			return javaObject.Call<string>("getCloudConfig", key, def);
		}
	}
}
