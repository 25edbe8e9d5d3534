using System;
using System.Reflection;
using Core;
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// Save paths, relative to the save folder: a root per player and, under it, a root per
    /// hotel, so each hotel's data stays apart.
    /// Player data: "{playerId}/{Type}"; hotel data: "{playerId}/Hotel_{hotelId}/{Type}".
    /// An Array type's path is a folder holding one file per entry.
    /// </summary>
    public static class SavePath
    {
        private const string PlayerIdKey = "SavePlayerId";
        private const string DefaultPlayerId = "Local";
        private const string HotelFolder = "Hotel_";

        private static string _hotelId;

        /// <summary>
        /// The player whose root is used. Kept in PlayerPrefs so the next start finds the same
        /// root; until SetPlayerId is called it is the local default.
        /// </summary>
        public static string PlayerId => PlayerPrefs.GetString(PlayerIdKey, DefaultPlayerId);

        private static string PlayerRoot => PlayerId;

        private static string HotelRoot(string hotelId) => PlayerRoot + "/" + HotelFolder + hotelId;

        public static string GetPath<T>() => GetPath(typeof(T));

        /// <summary>
        /// The type's file, or folder for an Array type, under the root its SaveDataAttribute
        /// names. Hotel data needs the hotel id set first.
        /// </summary>
        public static string GetPath(Type type)
        {
            var attribute = type.GetCustomAttribute<SaveDataAttribute>(false);
            if (attribute == null)
                throw new Exception("SaveDataAttributeNotFound:" + type.Name);

            switch (attribute.path)
            {
                case SaveDataPath.Hotel:
                    if (string.IsNullOrEmpty(_hotelId))
                        throw new Exception("HotelIdNotSet:" + type.Name);
                    return HotelRoot(_hotelId) + "/" + type.Name;
                default:
                    return PlayerRoot + "/" + type.Name;
            }
        }

        /// <summary>
        /// T's path under the root of any hotel of the current player, used to read hotels other
        /// than the current one.
        /// </summary>
        public static string ComposeHotelDataPath<T>(string hotelId)
        {
            return HotelRoot(hotelId) + "/" + typeof(T).Name;
        }

        /// <summary>
        /// Whether hotelId is the hotel whose root hotel data is saved under now.
        /// </summary>
        public static bool IsHotel(int hotelId)
        {
            return _hotelId == hotelId.ToString();
        }

        public static void SetHotelId(string hotelId)
        {
            _hotelId = hotelId;
        }

        /// <summary>
        /// Redirects the player root to playerId. The current root's folder moves with it unless
        /// playerId already has a folder, so the other hotels' saves go along.
        /// </summary>
        public static void SetPlayerId(string playerId)
        {
            var oldRoot = PlayerRoot;
            if (string.Equals(oldRoot, playerId))
                return;

            PlayerPrefs.SetString(PlayerIdKey, playerId);
            PlayerPrefs.Save();
            ClassSingleton<SaveSystem>.instance.MoveFolder(oldRoot, PlayerRoot);
        }

        /// <summary>
        /// Throws when hotel data of hotelId would be saved under another hotel's root.
        /// </summary>
        public static void AssertHotelIdMatch(int hotelId)
        {
            if (!IsHotel(hotelId))
                throw new Exception($"HotelIdMismatch:{hotelId},SavePath:{_hotelId}");
        }

        /// <summary>
        /// Throws when player data of playerId would be saved under another player's root.
        /// </summary>
        public static void AssertPlayerIdMatch(string playerId)
        {
            if (!string.Equals(playerId, PlayerId))
                throw new Exception($"PlayerIdMismatch:{playerId},SavePath:{PlayerId}");
        }
    }
}
