/*
 * Fixed SDK event name strings kept as constants so every use shares one spelling. Blank lines
 * split them into purchase and room events, level-up and progress events, and tutorial, unlock and
 * video events, with SignIn set apart at the end.
 */
namespace SDK
{
	public class SdkEvent
	{
		public const string FirstChargePurchase = "FirstChargePurchase";
		public const string DiningRoomMaximum1001 = "DiningRoomMaximum_1001";
		public const string InAppPurchase = "in_app_purchase";
		
		public const string LevelUpBattery1001 = "LevelUpBattery_1001";
		public const string LevelUpBed11001 = "LevelUpBed1_1001";
		public const string LevelUpBed21001 = "LevelUpBed2_1001";
		public const string LevelUpEngine1001 = "LevelUpEngine_1001";
		public const string LevelUpFountain1001 = "LevelUpFountain_1001";
		public const string MiniGameFirstOpen = "MiniGame_FirstOpen";
		public const string QuestAllCompleted1001 = "QuestAllCompleted_1001";
		public const string SpringRoomMaximum1001 = "SpringRoomMaximum_1001";
		public const string StartNewHotel = "StartNewHotel";
		
		public const string TutorialBegin = "tutorial_begin";
		public const string TutorialComplete = "tutorial_complete";
		public const string UnlockGuestRoom1001 = "UnlockGuestRoom_1001";
		public const string WatchVideo = "WatchVideo";

		/// <summary>
		/// This value is in a different script from the others; keep it exactly as written, since a
		/// retyped lookalike would not match.
		/// </summary>
		public const string SignIn = "登录";
	}
}
