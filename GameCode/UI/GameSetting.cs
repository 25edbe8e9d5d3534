/*
 * Stores the sound-effect and music on/off switches in PlayerPrefs and exposes them as static
 * properties. Every write saves the prefs at once and broadcasts a Msg.Setting message carrying
 * the key and the new value.
 */
using Core;
using UnityEngine;

namespace GameCode.UI
{
    public class GameSetting : ClassSingleton<GameSetting>
    {
        public const string SFX = "Setting_FX";
        public const string BGM = "Setting_BGM";

        public void InitSetting()
        {
        }

        public static bool FxOn
        {
            get => IsOn(SFX);
            set => SetOn(SFX, value);
        }

        public static bool BgmOn
        {
            get => IsOn(BGM);
            set => SetOn(BGM, value);
        }

        private static bool IsOn(string option)
        {
            // A missing key reads as 1, so both switches start on; any stored value other than 1
            // reads as off.
            return PlayerPrefs.GetInt(option, 1) == 1;
        }

        private static void SetOn(string option, bool on)
        {
            PlayerPrefs.SetInt(option, on ? 1 : 0);
            PlayerPrefs.Save();
            Telecaster.instance.SendT(Msg.Setting,
                new GameSettingChangeData {name = option, isOn = on});
        }
    }
}
