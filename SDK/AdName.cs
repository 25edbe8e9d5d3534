/*
 * Fixed ad placement names kept as constants, so every caller passing adName uses one spelling per
 * placement.
 */
using UnityEngine;

namespace SDK
{
	public static class AdName
	{
		public const string CutCost = "offlinex2";
		public const string NightAd = "Video_Night";
		public const string CleanAd = "Video_Clean";
		public const string MoneyAd = "expert_bonus";
		public const string DoubleAd = "boostx2";
		public const string DailyAd = "daily_rewardx2";
		public const string QuestDouble = "task_rewardx2";
		public const string ItemRent = "Video_ItemRent";
		public const string PowerRent = "Video_PowerRent";
		public const string LuckyDraw = "Lucky_Draw";
	}
}
