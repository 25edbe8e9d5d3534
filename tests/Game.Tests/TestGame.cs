using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using GameCode;
using GameCode.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>
    /// The program started as host/ starts it (the first scene's Game object, the
    /// [RuntimeInitializeOnLoadMethod] methods, the loading chain), run up to its save data: the
    /// last stage before the hotel scene, which is not written. Disposing tears a hotel that ran down
    /// as a hotel switch does and lets go of the player, as quitting does.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        private static readonly Assembly GameAssembly = typeof(GameCode.Game).Assembly;

        public string SaveFolder { get; }

        public GameCode.Game Game => GameCode.Game.instance;

        private TestGame(string folder) => SaveFolder = folder;

        /// <summary>
        /// A new process on the given save folder (a fresh one by default), run up to its save
        /// data; with <paramref name="run"/>, on through MapStart as if the hotel scene held
        /// nothing (its two stages, LoadMapScene and BuildMap, are left out), until the game runs;
        /// <paramref name="built"/> then runs where BuildMap would, for what the scene's rooms set up.
        /// </summary>
        public static TestGame Start(string saveFolder = null, int hotelId = -1, bool run = false, Action built = null)
        {
            var game = new TestGame(World.Start(folder: saveFolder));
            typeof(GameCode.Game).GetProperty(nameof(GameCode.Game.IsQuitting)).SetValue(null, false);
            if (hotelId > 0) PlayerPrefs.SetInt("LastHotelId", hotelId);

            Player.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.BeforeSceneLoad, GameAssembly);
            var sceneObject = new GameObject("Game");
            sceneObject.SetActive(false);
            var component = sceneObject.AddComponent<GameCode.Game>();
            typeof(Core.Singleton<GameCode.Game>).GetField("dontDestroyOnLoad", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(component, true);
            sceneObject.SetActive(true);
            Player.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.AfterSceneLoad, GameAssembly);
            Load(run, built);
            return game;
        }

        /// <summary>
        /// Switches hotel as the hotel selector does (Game.StartHotelRightNow) and runs the new one as Start with run does. The
        /// hotel left counts as loaded (see KeepHotelScene), so the switch saves it and tears it down.
        /// </summary>
        public void Switch(int hotelId, Action built = null)
        {
            KeepHotelScene();
            Game.StartHotelRightNow(hotelId);
            Load(true, built);
        }

        /// <summary>
        /// Keeps the hotel scene's handle as the LoadMapScene stage (left out) keeps it: the hotel counts as loaded, so the next
        /// switch saves and destroys it.
        /// </summary>
        public void KeepHotelScene()
        {
            var status = (GameLoadStatus)typeof(GameCode.Game).GetProperty("LoadStatus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game);
            status.loadedHotelHandle = Addressables.LoadSceneAsync(AssetHelper.HotelScene(HotelData.Data.Config.scene), LoadSceneMode.Additive);
        }

        /// <summary>The loading chain run up to the save data, or with run on through MapStart (see Start).</summary>
        private static void Load(bool run, Action built)
        {
            var mapDataLoaded = false;
            GameLoading watched = null;
            var started = Player.RunUntil(() =>
            {
                if (GameLoading.instance && watched != GameLoading.instance)
                {
                    watched = GameLoading.instance;
                    watched.TaskDone += task =>
                    {
                        if (task.taskName != "LoadMapData") return;
                        mapDataLoaded = true;
                        if (!run)
                        {
                            // Stops the chain here: the next stage loads the hotel scene.
                            watched.Status = LoadingStatus.Idle;
                            return;
                        }
                        var tasks = (System.Collections.Generic.List<LoadingTask>)typeof(GameLoading)
                            .GetField("_loadingTasks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(watched);
                        tasks.RemoveAll(t => t.taskName == "LoadMapScene" || t.taskName == "BuildMap");
                        built?.Invoke();
                    };
                }
                return mapDataLoaded && (!run || GameCode.Game.IsRunning);
            }, 5000);
            if (!started) throw new InvalidOperationException("the start did not reach the save data");
        }

        /// <summary>Runs frames of the player loop (game time advances Player.FrameStep per frame).</summary>
        public void Frames(int n = 1) => Player.RunFrames(n);

        public void Dispose()
        {
            if (GameCode.Game.IsRunning)
                typeof(GameCode.Game).GetMethod("DestroyHotel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
            else // the program never tears down a hotel that does not run: its tables go with the process, and the next loads its own
                ClassSingleton<AssetManager>.instance.ReleaseOfGroup(HotelData.HotelId);
            HotelData.Destroy();
            PlayerData.Destroy();
            // The player's data that loads once per process (purchases, pets, sign-in, check-in, ...) is loaded anew by the
            // next one: its cached copies (ListSaveData<T>._collection, SingleSaveData<T>._data) and their save registrations go.
            var managed = (List<IManagedData>)typeof(SaveSystem).GetField("_managed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SaveSystem.instance);
            foreach (var data in managed)
            {
                var type = data.GetType();
                var owner = type.IsGenericType ? typeof(ListSaveData<>).MakeGenericType(type.GetGenericArguments()) : type.BaseType;
                owner.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Single().SetValue(null, null);
            }
            managed.Clear();
        }
    }
}
