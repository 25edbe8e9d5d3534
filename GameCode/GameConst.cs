/*
 * Holds two fixed game-wide language settings: the game Language and the language used for the
 * time server.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace GameCode
{
    public static class GameConst
    {
        public static readonly SystemLanguage Language = SystemLanguage.Afrikaans;

        public static readonly SystemLanguage TimeServerLanguage = SystemLanguage.English;
    }
}
