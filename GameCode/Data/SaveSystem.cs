using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Config;
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// The save files under Application.persistentDataPath/Save, at the paths SavePath gives: one
    /// JSON file per single entry, and for an Array type a folder with one file per entry.
    /// Loads the game, saves it whole or only what is dirty, and keeps the managed data (the
    /// SingleSaveData objects and ListSaveData collections) that a game save also saves.
    /// </summary>
    public class SaveSystem : ClassSingleton<SaveSystem>
    {
        private const string Folder = "Save";
        private const string Extension = ".json";

        private readonly List<IManagedData> _managed = new List<IManagedData>();
        private float _lastGameSaveTime = float.NegativeInfinity;

        /// <summary>
        /// Turned off while a guide runs. Then no file is written: every save only marks the
        /// entries it would write dirty, and the first save of dirty data after it is on again
        /// writes what changed meanwhile.
        /// </summary>
        public bool SaveEnable { get; set; } = true;

        private static string Root => Path.Combine(Application.persistentDataPath, Folder);

        private static string FilePath(string file) => Path.Combine(Root, file + Extension);

        private static string FolderPath(string folder) => Path.Combine(Root, folder);

        #region Game

        /// <summary>
        /// Loads the player, then the hotel. A saved player or hotel is read back; a missing one,
        /// or an activity hotel of an earlier week (its files dropped, marked a new week), is
        /// created new and written at once. The player outlives a hotel switch (only quit destroys
        /// it), so it is read only when none is loaded.
        /// </summary>
        public void LoadGameData(int hotelId)
        {
            var created = false;
            if (PlayerData.Data == null)
            {
                created |= LoadPlayerData();
            }

            created |= LoadHotelData(hotelId);

            if (created)
            {
                SaveDirtyGameData();
            }
        }

        private bool LoadPlayerData()
        {
            var player = LoadDataFile<PlayerData>(SaveData<PlayerData>.TypePath);
            if (player != null)
            {
                player.LoadAll();
                return false;
            }

            player = new PlayerData(SavePath.PlayerId);
            player.SaveAll();
            return true;
        }

        private bool LoadHotelData(int hotelId)
        {
            SavePath.SetHotelId(hotelId.ToString());
            var hotel = LoadDataFile<HotelData>(SaveData<HotelData>.TypePath);
            if (hotel != null && !hotel.IsActivityOutOfDate())
            {
                hotel.LoadAll();
                hotel.OnLoadComplete();
                return false;
            }

            if (hotel != null) DeleteFolder(Path.GetDirectoryName(SaveData<HotelData>.TypePath));
            hotel = new HotelData(hotelId) { activityData = { NewWeek = hotel != null } };
            hotel.BrandNewStart(hotelId);
            return true;
        }

        /// <summary>
        /// Writes the player, the current hotel and the managed data whole.
        /// </summary>
        public void SaveGame()
        {
            SaveGameData(true);
            if (SaveEnable)
            {
                _lastGameSaveTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Writes only the entries marked dirty.
        /// </summary>
        public void SaveDirtyGameData()
        {
            SaveGameData(false);
        }

        /// <summary>
        /// The save on pause, focus loss and quit, which come in quick succession: a whole save,
        /// or only the dirty entries when a whole save ran less than interval seconds ago. Errors
        /// are logged, not thrown.
        /// </summary>
        public void SaveSilently(int interval)
        {
            try
            {
                if (Time.realtimeSinceStartup - _lastGameSaveTime < interval)
                {
                    SaveDirtyGameData();
                }
                else
                {
                    SaveGame();
                }
            }
            catch (Exception e)
            {
                e.Error(nameof(SaveSilently));
            }
        }

        private void SaveGameData(bool forceDirty)
        {
            PlayerData.Data?.SaveAll(forceDirty);
            HotelData.Data?.SaveAll(forceDirty);
            foreach (var data in _managed.ToArray())
            {
                data.SaveManagedData(forceDirty);
            }
        }

        #endregion

        #region Managed

        /// <summary>
        /// Adds data that every game save saves too. There is one per type, so a new object of a
        /// type replaces the one registered before.
        /// </summary>
        public void RegisterManaged(IManagedData data)
        {
            _managed.RemoveAll(m => m.GetType() == data.GetType());
            _managed.Add(data);
        }

        /// <summary>
        /// Drops the managed data of the hotel that is going away, so that the next read loads the
        /// next hotel's. Player data stays.
        /// </summary>
        public void Clear()
        {
            foreach (var data in _managed.FindAll(m => m.Path == SaveDataPath.Hotel))
            {
                _managed.Remove(data);
                if (data is IEnumerable entries)
                {
                    // Each ListSaveData entry leaves its collection on Dispose, and the last one
                    // drops the collection.
                    foreach (var entry in entries.Cast<IDisposable>().ToArray())
                    {
                        entry.Dispose();
                    }

                    DropCollection(data);
                }

                data.Dispose();
            }
        }

        /// <summary>
        /// A collection that held no entry has no last entry to drop it, so it is dropped here.
        /// </summary>
        private static void DropCollection(IManagedData collection)
        {
            var entryType = collection.GetType().GetGenericArguments().FirstOrDefault();
            if (entryType == null)
                return;

            var field = typeof(ListSaveData<>).MakeGenericType(entryType)
                .GetField("_collection", BindingFlags.NonPublic | BindingFlags.Static);
            if (field != null && field.GetValue(null) == collection)
            {
                field.SetValue(null, null);
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves each entry that is dirty, or every entry when forceDirty is set.
        /// </summary>
        public void SaveManyData<T>(IEnumerable<T> data, bool forceDirty = true) where T : ISavePlayerData
        {
            if (data == null)
                return;

            foreach (var entry in data)
            {
                entry.Save(forceDirty);
            }
        }

        /// <summary>
        /// Writes a checked-in group and its guests.
        /// </summary>
        public void SaveGuestGroup(GuestGroupData group)
        {
            group.Save(true);
            SaveManyData(group.Guests, true);
        }

        internal void WriteFile(string file, object data)
        {
            var path = FilePath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, SaveSerializer.ToJson(data));
        }

        /// <summary>
        /// Moves a folder to a path that has none yet; nothing happens otherwise.
        /// </summary>
        internal void MoveFolder(string folder, string target)
        {
            var from = FolderPath(folder);
            var to = FolderPath(target);
            if (!Directory.Exists(from) || Directory.Exists(to))
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(to));
            Directory.Move(from, to);
        }

        #endregion

        #region Load

        public bool ExistFile(string file)
        {
            return File.Exists(FilePath(file));
        }

        /// <summary>
        /// Reads a file as it was saved, without OnLoad; null when there is none.
        /// </summary>
        public T LoadFile<T>(string file) where T : class
        {
            var path = FilePath(file);
            if (!File.Exists(path))
                return null;

            return (T)SaveSerializer.FromJson(File.ReadAllText(path), typeof(T));
        }

        /// <summary>
        /// Reads an entry and calls its OnLoad; null when there is no file.
        /// </summary>
        public T LoadDataFile<T>(string file) where T : class, ISavePlayerData
        {
            var data = LoadFile<T>(file);
            data?.OnLoad();
            return data;
        }

        /// <summary>
        /// Reads every entry in the folder of an Array type and calls their OnLoad; null when the
        /// folder does not exist. An unreadable file is logged and skipped.
        /// </summary>
        public List<T> LoadDataFolder<T>(string folder) where T : class, ISavePlayerData
        {
            return LoadFolder(folder, json => (T)SaveSerializer.FromJson(json, typeof(T)));
        }

        /// <summary>
        /// Reads the rooms. Each room's class follows the type of its room config (GuestRoomData,
        /// PowerRoomData, …), RoomData when the id has no config.
        /// </summary>
        public List<RoomData> LoadRoomDataFolder(string folder)
        {
            return LoadFolder(folder, json =>
            {
                var token = SaveSerializer.Parse(json);
                var config = ConfigSource<ConfigRoom, ConfigRoom.Data>.FindOfId((int)token["id"]);
                var type = config != null ? config.roomType.GetRoomDataType() : typeof(RoomData);
                return (RoomData)SaveSerializer.FromJson(token, type);
            });
        }

        private List<T> LoadFolder<T>(string folder, Func<string, T> read) where T : class, ISavePlayerData
        {
            var path = FolderPath(folder);
            if (!Directory.Exists(path))
                return null;

            var files = Directory.GetFiles(path, "*" + Extension);
            Array.Sort(files, StringComparer.Ordinal);
            var list = new List<T>(files.Length);
            foreach (var file in files)
            {
                T data;
                try
                {
                    data = read(File.ReadAllText(file));
                }
                catch (Exception e)
                {
                    e.Error("LoadFolder:" + file);
                    continue;
                }

                data.OnLoad();
                list.Add(data);
            }

            return list;
        }

        /// <summary>
        /// Fills target from the file; false when there is none.
        /// </summary>
        internal bool ReadInto(string file, object target)
        {
            var path = FilePath(file);
            if (!File.Exists(path))
                return false;

            SaveSerializer.Populate(File.ReadAllText(path), target);
            return true;
        }

        #endregion

        #region Delete

        public void DeleteFile(string file)
        {
            var path = FilePath(file);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteFolder(string folder)
        {
            var path = FolderPath(folder);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Deletes the file of each entry.
        /// </summary>
        public void DeleteData<T>(IEnumerable<T> data) where T : ISavePlayerData
        {
            if (data == null)
                return;

            foreach (var entry in data)
            {
                SaveExtension.DeleteFile(entry);
            }
        }

        /// <summary>
        /// Deletes a group's file and its guests' files.
        /// </summary>
        public void DeleteGuestGroup(GuestGroupData group)
        {
            SaveExtension.DeleteFile(group);
            DeleteData(group.Guests);
        }

        #endregion
    }
}
