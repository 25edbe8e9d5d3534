/*
 * Drives startup and every hotel load as a chain of loading stages, each run by its own
 * GameLoading. Start queues resource initialisation, whatever stages the SDK adapter adds, and the
 * first hotel load. ChainLoading runs them one at a time and starts each next stage a frame after
 * the previous one completes. A hotel load then runs in order: server time, shared configs and
 * teardown of the previous hotel, shared assets on the first load only, per-map configs, save
 * data, scene, room building and start. LoadStatus carries the hotel id and the load flags between
 * these callbacks, and saves happen on pause, focus loss and quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BehaviorDesigner.Runtime;
using Core;

using Cinemachine;
using Config;
using DG.Tweening;
using GameCode.Data;
using GameCode.MiniGame;
using GameCode.SDK;
using GameCode.UI;
using IsoSorting;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.AddressableAssets.ResourceLocators;

using UnityEngine.Purchasing;


using Object = UnityEngine.Object;
using UniRx;

namespace GameCode
{
    /// <summary>
    /// 游戏流程控制
    /// </summary>
    public class Game : GameLooper<Game>
    {
        /// <summary>
        /// Holds the hotel id being loaded and the load flags (first load, loaded, running, save on
        /// destroy) that the loading stages read and write. It is created in OnAwake, so it exists
        /// before Start queues any stage.
        /// </summary>
        private GameLoadStatus LoadStatus { get; set; }

        /// <summary>
        /// Server time as it was at the moment of the last SetServerTime. It is paired with
        /// _serverTimeRealtime so that GetServerDateTime can move it forward without another
        /// request.
        /// </summary>
        private static DateTime _serverTime;

        /// <summary>
        /// Time.realtimeSinceStartup captured at the same moment as _serverTime. It is the base
        /// from which elapsed seconds are counted.
        /// </summary>
        private static float _serverTimeRealtime;

        private const string LastHotelIdKey = "LastHotelId";

        /// <summary>
        /// Set both by the Application.quitting event and by OnApplicationQuit.
        /// </summary>
        public static bool IsQuitting { get; private set; }
        
        /// <summary>
        /// True only while DestroyHotel is running. The finally block resets it even when the
        /// teardown throws.
        /// </summary>
        public static bool IsHotelDestroying { get; private set; }
        
        /// <summary>
        /// Because this returns true, a time lookup where every server fails resolves with device
        /// UTC time instead of faulting the task.
        /// </summary>
        private static bool AllowOffline => true;

        /// <summary>
        /// Only the HTTP Date response header of these hosts is read. GetTimeServers picks which of
        /// the three lists is used.
        /// </summary>
        private static readonly string[] TimeServersGlobal = new string[]
        {
            "http://www.google.com",
            "http://www.microsoft.com",
            "http://www.baidu.com"
        };
        
        private static readonly string[] TimeServersCn = new string[]
        {
            "http://www.baidu.com"
        };
        
        private static readonly string[] TimeServersNonCn = new string[]
        {
            "http://www.google.com",
            "http://www.microsoft.com"
        };

        /// <summary>
        /// True only after LoadingMapStarting's completion sets Run. ChainLoading sets Loading
        /// again on every later hotel switch.
        /// </summary>
        public static bool IsRunning => Game.instance.Status == GameStatus.Run;
        
        public GameStatus Status { get; private set; }

        /// <summary>
        /// LoadStatus must exist before Start, because Start's chain reads it.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            SystemSetting();
            LoadStatus = new GameLoadStatus();

            Application.quitting += ApplicationOnQuitting;
        }

        private void SystemSetting()
        {
            // Keeps the device screen from dimming while the game runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // Requests a 60 frames-per-second target.
            Application.targetFrameRate = 60;
        }

        protected override void _OnDestroy()
        {
            ClearBehaviourManager();
        }

        private void ClearBehaviourManager()
        {
            // BehaviorManager is only added to this object by InitSystems, so it can be absent
            // before the first hotel has loaded.
            if (BehaviorManager.instance != null)
            {
                BehaviorManager.instance.BehaviorTrees.Clear();
            }
        }
        
        private void ApplicationOnQuitting()
        {
            IsQuitting = true;
        }

        /// <summary>
        /// Saves and starts the notification system when the app goes to the background, and stops
        /// notifications when it returns. The SDK adapter is told only once SdkLoader reports it as
        /// adapted.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (SdkLoader.Adapted)
            {
                SdkLoader.Adapter?.OnApplicationPause(pauseStatus);
            }

            if (pauseStatus)
            {
                if (!Application.isEditor)
                {
                    // Editor pauses do not save. SaveGameWhenNecessary also skips the save unless
                    // a hotel is running.
                    SaveGameWhenNecessary();
                }
                NotificationSystem.Start();
            }
            else
            {
                NotificationSystem.Stop();
            }
        }

        /// <summary>
        /// 游戏开始
        /// </summary>
        private void Start()
        {
            Status = GameStatus.Start;
            // Late-bound sprite atlas requests are routed to AssetManager from this point on.
            SpriteAtlasManager.atlasRequested += OnSpriteAtlasRequested;
            // InitializeResources is added first and GameStartLoadHotel last, with the adapter
            // free to add its stages to the list in between. The hotel load therefore runs only
            // after resources and any SDK stages are done.
            var tasks = new List<Action<GameLoading>>(3)
            {
                InitializeResources
            };
            SdkLoader.Adapter.OnLoading(tasks);
            tasks.Add(GameStartLoadHotel);
            ChainLoading(tasks);
        }

        /// <summary>
        /// 开始链式加载
        /// </summary>
        /// <param name="tasks"></param>
        private void ChainLoading(List<Action<GameLoading>> tasks)
        {
            // Each call consumes one stage from the list. An empty list returns without touching
            // Status.
            if (tasks.Count <= 0)
            {
                return;
            }

            Status = GameStatus.Loading;
            // The callback receives the GameLoading instance used for this stage.
            GameLoading.StartLoading(loading =>
            {
                var task = tasks[0];
                tasks.RemoveAt(0);
                // lastTask is true when no stage is left after the one just removed. Only in that
                // case is the loading object marked to be destroyed on completion.
                var lastTask = tasks.Count <= 0;
                if (!lastTask)
                {
                    // The next stage is started from this stage's Complete event, after waiting
                    // for the next Update frame. For example, with [InitializeResources,
                    // GameStartLoadHotel], the first call runs resources with destroyWhenComplete
                    // false. On completion the next frame's call runs the hotel load with
                    // destroyWhenComplete true and hooks nothing more.
                    loading.Complete += () =>
                    {
                        Observable.NextFrame(FrameCountType.Update).DoOnCompleted(() =>
                        {
                            ChainLoading(tasks);
                        }).Subscribe();
                    };
                }

                try
                {
                    // The loading object is reset first, then the stage adds its sub-tasks, and
                    // only then does StartLoading run them.
                    loading.ResetLoading();
                    loading.destroyWhenComplete = lastTask;
                    task(loading);
                    loading.StartLoading();
                }
                catch (Exception e)
                {
                    // An exception thrown while a stage adds its tasks is logged against this
                    // object and is not rethrown.
                    e.Error(this);
                }
            });
        }
        
        /// <summary>
        /// 记录首酒店ID
        /// </summary>
        /// <param name="loading"></param>
        private void GameStartLoadHotel(GameLoading loading)
        {
            // Seeds the first load with the persisted LastHotelId, which is -1 when nothing has
            // been stored. InitHotelId checks and replaces the id later in the load.
            LoadStatus.loadingHotelId = LastHotelId;
            LoadingHotel(loading);
        }

        public void RestartHotel(bool save)
        {
            // Reloads whichever hotel id LoadStatus currently holds.
            StartHotelRightNow(LoadStatus.loadingHotelId, save);
        }
        
        /// <summary>
        /// 启动酒店
        /// </summary>
        public void StartHotelRightNow(int hotelId, bool save = true)
        {
            // The load flags are reset before the new id and save flag are set. The one-stage
            // chain makes LoadingHotel the last stage, so its loading object is destroyed when it
            // completes.
            LoadStatus.ResetForLoadHotel();
            LoadStatus.loadingHotelId = hotelId;
            LoadStatus.SaveWhenDestroy = save;
            ChainLoading(new()
            {
                LoadingHotel
            });
        }

        /// <summary>
        /// 启动最近加载的非活动酒店
        /// </summary>
        public void StartLastStandardHotel()
        {
            StartHotelRightNow(LastStandardHotelId, save: true);
        }

        private void SaveGameWhenNecessary()
        {
            if (LoadStatus.HotelRunning)
            {
                // Runs only while a hotel is running. That flag is set at the start of
                // LoadingMapStarting.
                ClassSingleton<SaveSystem>.instance.SaveSilently(10);
            }
        }

        /// <summary>
        /// 游戏焦点状态更改
        /// </summary>
        /// <param name="hasFocus"></param>
        private void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus outside the editor saves in the same way that pausing does.
            if (!Application.isEditor && !hasFocus)
            {
                SaveGameWhenNecessary();
            }
        }

        /// <summary>
        /// 游戏退出
        /// </summary>
        private void OnApplicationQuit()
        {
            // Saves first, then destroys the hotel and player data, so the save still sees that
            // data.
            IsQuitting = true;
            if (!Application.isEditor)
            {
                SaveGameWhenNecessary();
            }

            HotelData.Destroy();
            PlayerData.Destroy();
        }
        
        /// <summary>
        /// 销毁当前酒店
        /// </summary>
        private void DestroyHotel()
        {
            // Tears the current hotel down in a fixed order. Dirty data is saved while all systems
            // still exist, and engines are removed from the loop before the managers end. Actors
            // are cleared before the pools are destroyed, and the asset group is released before
            // DestroySystems runs. Any exception is logged rather than rethrown.
            try
            {
                IsHotelDestroying = true;
                // The id is read before any teardown step, and it is the group key passed to
                // ReleaseOfGroup below.
                var destroyHotelId = HotelData.HotelId;
                if (LoadStatus.SaveWhenDestroy)
                {
                    ClassSingleton<SaveSystem>.instance.SaveDirtyGameData();
                }
                StopEngines();
                ClearBehaviourManager();
                ClassSingleton<RoomManager>.instance.End();
                Singleton<HotelManager>.instance.End();
                // 保证管理的actor都被释放
                ClassSingleton<ActorEngine>.instance.ClearAll();
                ClassSingleton<PoolManager>.instance.DestroyAll();
                ClassSingleton<AssetManager>.instance.ReleaseOfGroup(destroyHotelId);
                DestroySystems();
            }
            catch (Exception e)
            {
                e.Error("DestroyHotel");
            }
            finally
            {
                IsHotelDestroying = false;
            }
        }

        /// <summary>
        /// Persisted id of the last non-activity hotel entered, with -1 when none has been stored.
        /// StartPreviousHotel writes it and uses it as the fallback.
        /// </summary>
        public static int LastStandardHotelId
        {
            get => PlayerPrefs.GetInt("LastStandardHotelId", -1);
            set => PlayerPrefs.SetInt("LastStandardHotelId", value);
        }
        
        /// <summary>
        /// 启动上次加载的酒店
        /// </summary>
        private void StartPreviousHotel()
        {
            // Redirects a load away from an activity hotel that cannot currently start. Otherwise
            // it records the id as the last standard hotel. For example, with id 5 mapped to an
            // activity that cannot start and LastStandardHotelId 2, the load goes to hotel 2. An
            // id with no map config takes the else branch and is recorded as standard.
            var map = ConfigMap.FindOfId(LoadStatus.loadingHotelId);
            // 禁用时自动选择非活动酒店进入
            if (map != null && map.IsActivity)
            {
                var activity = ConfigActivity.FindOfMap(LoadStatus.loadingHotelId);
                // 不用判断酒店是否解锁成功，暂时只有活动场景会不成功，活动完成可以继续玩标准酒店。活动还没开的时候活动酒店应该开可以停留才对。因为已经登录了。
                if (activity == null || !ActivityManager.CanStartActivity(activity))
                {
                    LoadStatus.loadingHotelId = LastStandardHotelId;
                }
            }
            else
            {
                LastStandardHotelId = LoadStatus.loadingHotelId;
            }
        }
        
        /// <summary>
        /// The check is repeated because StartPreviousHotel may swap in LastStandardHotelId, which
        /// is -1 when never stored. If LoadStatus still reports no id after that, startStageId from
        /// the game config is used. The final id then sets the save path and is persisted as
        /// LastHotelId.
        /// </summary>
        private void InitHotelId()
        {
            if (LoadStatus.HasHotelId)
            {
                // 是否能进入酒店
                StartPreviousHotel();
            }
            
            if (!LoadStatus.HasHotelId)
            {
                LoadStatus.loadingHotelId = ConfigGame.Config.startStageId;
            }
            
            // 设置酒店ID到存档路径中
            SavePath.SetHotelId(LoadStatus.loadingHotelId.ToString());
            LastHotelId = LoadStatus.loadingHotelId;
        }

        /// <summary>
        /// 初始化系统
        /// </summary>
        private void InitSystems()
        {
            // The behaviour manager is switched to manual updates, so its own update does not tick
            // the trees. Systems are created here after DestroyHotel has torn down the previous
            // ones. Components use CreateIfNull and plain classes use Initialize. DestroySystems
            // does not destroy SoundManager, and it only clears SaveSystem.
            Utility.GetOrAddComponent<BehaviorManager>(gameObject).UpdateInterval = UpdateIntervalType.Manual;
            MessageBroker.CreateDefault();
            Singleton<UIManager>.CreateIfNull();
            ClassSingleton<SchedulerManager>.Initialize();
            ClassSingleton<RoomManager>.Initialize();
            ClassSingleton<QuestSystem>.Initialize();
            ClassSingleton<AchievementSystem>.Initialize();
            Singleton<HotelManager>.CreateIfNull();
            ClassSingleton<TimeSystem>.Initialize();
            ClassSingleton<IsoSpriteSortingManager>.Initialize();
            Singleton<NightSystem>.CreateIfNull();
            ClassSingleton<Data.Deployer>.Initialize();
            ClassSingleton<ActivityManager>.Initialize();
            Singleton<SoundManager>.CreateIfNull();
            Singleton<SponsorManager>.CreateIfNull();
            ClassSingleton<Telecaster>.Initialize();
            ClassSingleton<RedDotSystem>.Initialize();
            ClassSingleton<ToySystem>.Initialize();
        }
        
        /// <summary>
        /// 销毁系统
        /// </summary>
        private void DestroySystems()
        {
            // The teardown counterpart of InitSystems, called at the end of DestroyHotel after the
            // engines have been stopped.
            MessageBroker.Destroy();
            ClassSingleton<TimeSystem>.Destroy();
            Singleton<HotelManager>.DestroyGameObject();
            ClassSingleton<RoomManager>.Destroy();
            ClassSingleton<SchedulerManager>.Destroy();
            ClassSingleton<SaveSystem>.instance.Clear();
            Singleton<UIManager>.DestroyGameObject();
            ClassSingleton<QuestSystem>.Destroy();
            ClassSingleton<AchievementSystem>.Destroy();
            ClassSingleton<IsoSpriteSortingManager>.Destroy();
            Singleton<NightSystem>.DestroyGameObject();
            Singleton<SponsorManager>.DestroyGameObject();
            ClassSingleton<Telecaster>.Destroy();
            ClassSingleton<RedDotSystem>.Destroy();
            ClassSingleton<ActivityManager>.Destroy();
            ClassSingleton<Data.Deployer>.Destroy();
            ClassSingleton<ToySystem>.Destroy();
        }

        /// <summary>
        /// 启动引擎
        /// </summary>
        private void StartEngines()
        {
            // Registers the four per-frame loopers with this GameLooper. StopEngines removes the
            // same four, and DestroyHotel calls it before the systems behind them are destroyed.
            AddLooper(ClassSingleton<ActorEngine>.instance);
            AddLooper(ClassSingleton<TimeSystem>.instance);
            AddLooper(Singleton<HotelManager>.instance);
            AddLooper(ClassSingleton<IsoSpriteSortingManager>.instance);
        }
        
        /// <summary>
        /// 停止引擎
        /// </summary>
        private void StopEngines()
        {
            RemoveLooper(ClassSingleton<ActorEngine>.instance);
            RemoveLooper(ClassSingleton<TimeSystem>.instance);
            RemoveLooper(Singleton<HotelManager>.instance);
            RemoveLooper(ClassSingleton<IsoSpriteSortingManager>.instance);
        }

        /// <summary>
        /// 初始化资源
        /// </summary>
        /// <param name="loading"></param>
        private void InitializeResources(GameLoading loading)
        {
            // Adds five resource stages that run in the order added. The stages hand their results
            // to each other through the captured locals catalogs, resourceLocators and
            // downloadSize. The numbers passed to AddTask are the weights of the stages within
            // this loading.
            loading.AddTask<AsyncHandleWork>("Initialize",  0.1f, lw => {
                lw.InitAsyncOperationHandle(LocalizationSettings.InitializationOperation, Addressables.InitializeAsync());
                // The locale is chosen only after both the Localization settings and Addressables
                // have finished initialising.
                lw.complete += SelectSystemLanguageLocale;
            });
            
            List<string> catalogs = null;
            AsyncOperationHandle<List<string>> catalogsHandle = default;
            // 检查更新清单
            loading.AddTask<AsyncHandleWork>("CheckUpgrade",  0.1f, lw => {
                // The handle is not released automatically, which is why the UpdateCatalog stage
                // releases it by hand.
                catalogsHandle = Addressables.CheckForCatalogUpdates(false);
                lw.InitAsyncOperationHandle(catalogsHandle);
                lw.complete += () =>
                {
                    catalogs = catalogsHandle.Result;
                };
            });

            List<IResourceLocator> resourceLocators = null;
            AsyncOperationHandle<List<IResourceLocator>> updateCatalogsHandle = default;
            loading.AddTask<AsyncHandleWork>("UpdateCatalog", 0.1f, lw => {
                // Catalogs are updated only when the check returned at least one name. That update
                // handle is released in loading.Complete once all stages are done.
                if (catalogs is {Count: > 0})
                {
                    foreach (var i in catalogs)
                    {
                        "[清单] {0} 需要更新".Debug(typeof(Game), i);
                    }

                    updateCatalogsHandle = Addressables.UpdateCatalogs(catalogs, false);
                    lw.InitAsyncOperationHandle(updateCatalogsHandle);
                    updateCatalogsHandle.OnSuccess(list =>
                    {
                        resourceLocators = list;
                    });
                }
                
                // The check handle is released whether or not an update was needed.
                if (catalogsHandle.IsValid())
                {
                    Addressables.Release(catalogsHandle);
                    $"[清单] 清单检查更新停止".Debug(typeof(Game));
                }
            });

            // 获取当前项目更新需下载的文件大小
            long downloadSize = 0;
            // The keys are computed once, when this line runs. The locators' keys are used only if
            // resourceLocators has already been assigned by then; otherwise the single "Download"
            // key is used.
            object[] downloadKey = resourceLocators == null ? new object[]{"Download"} : resourceLocators.SelectMany(r => r.Keys).ToArray();
            loading.AddTask<AsyncHandleWork>("GetDownloadSize", 0.1f, lw =>
            {
                // Each key gets its own size request. Each size is added into downloadSize on
                // success, and each handle is released when the stage completes.
                foreach (var k in downloadKey)
                {
                    var downloadSizeHandle = Addressables.GetDownloadSizeAsync(k);
                    downloadSizeHandle.OnSuccess(size =>
                    {
                        downloadSize += downloadSizeHandle.Result;
                    });
                    lw.InitAsyncOperationHandle(downloadSizeHandle);
                    lw.complete += () =>
                    {
                        if (downloadSizeHandle.IsValid()) {  Addressables.Release(downloadSizeHandle); }
                    };
                }
                
                lw.complete += () =>
                {
                    "[资源下载] 磁盘可用空间: {0}".Debug(typeof(Game), Application.persistentDataPath);
                    "[资源下载] 资源需要下载的总字节 {0}".Debug(typeof(Game), downloadSize);
                };
            });
            
            // 资源下载
            loading.AddTask<AsyncHandleWork>("DownloadResources", 1.0f, lw =>
            {
                // The download starts only when the summed size is positive. It uses a union of
                // all keys and a handle that is released on completion.
                if (downloadSize > 0)
                {
                    var downloadHandle = Addressables.DownloadDependenciesAsync(downloadKey, Addressables.MergeMode.Union, false);
                    lw.InitAsyncOperationHandle(downloadHandle);
                    lw.complete += () =>
                    {
                        if (downloadHandle.IsValid())
                        {
                            Addressables.Release(downloadHandle);
                        }
                    };
                }
            });

            // 完成预加载
            loading.AddTask<AsyncHandleWork>("CompleteResources", 0.2f, lw =>
            {
                // The callback does nothing. The stage only waits for the UIAtlas atlas to finish
                // loading.
                var uiAtlasHandle = ClassSingleton<AssetManager>.instance.GetAsync<SpriteAtlas>("UIAtlas", "UIAtlas", _ =>
                {
                    
                });
                
                lw.InitAsyncOperationHandle(uiAtlasHandle);
            });
            
            loading.Complete += () =>
            {
                if (updateCatalogsHandle.IsValid())
                {
                    "[清单] 已更新".Debug(typeof(Game));
                    // 释放句柄
                    Addressables.Release(updateCatalogsHandle);
                }
            };
        }

        private void SelectSystemLanguageLocale()
        {
            var systemLanguage = Application.systemLanguage;
            // 检查适用的 Locales 列表，并设置系统 Lanaguge
            var locale = LocalizationSettings.AvailableLocales.GetLocale(GetLocaleCode(systemLanguage));
            if (locale != null)
            {
                LocalizationSettings.SelectedLocale = locale;
            }
        }

        private string GetLocaleCode(SystemLanguage systemLanguage)
        {
            // Afrikaans acts as the "no override" value here. Any other GameConst.Language
            // replaces the device language.
            if (GameConst.Language != SystemLanguage.Afrikaans)
            {
                systemLanguage = GameConst.Language;
            }
            
            // Maps to one of three codes. All Chinese variants give "zh-Hans" and Japanese gives
            // "ja". Every other language, for example Korean, gives "en".
            if (systemLanguage == SystemLanguage.Chinese 
                || systemLanguage == SystemLanguage.ChineseSimplified
                || systemLanguage == SystemLanguage.ChineseTraditional)
            {
                return "zh-Hans";
            }

            if (systemLanguage == SystemLanguage.Japanese)
            {
                return "ja";
            }

            return "en";
        }
        
        /// <summary>
        /// 开始切换酒店
        /// </summary>
        /// <param name="loading"></param>
        private void LoadingHotel(GameLoading loading)
        {
            // Queues the hotel-load stages in run order. Shared assets are loaded only on the
            // first load. The SDK adapter may add its data-sync stage between the map resources
            // and the map data.
            LoadStatus.OnLoad();

            loading.AddTask<FakeTimeWork>("ConnectServer", 0.05f, ConnectServer);
            loading.AddTask<AsyncHandleWork>("InitializeMap", 0.2f, LoadingInitMap);
            if (LoadStatus.FirstLoad())
            {
                loading.AddTask<AsyncHandleWork>("LoadSharedResources", 0.2f, LoadingSharedAssets);
            }

            loading.AddTask<AsyncHandleWork>("LoadMapResources", 0.2f, LoadingMapAssets);
            
            SdkLoader.Adapter.SyncDataBeforeLoadingMapData(loading);

            loading.AddTask<FakeTimeWork>("LoadMapData", 0.1f, LoadingMapData);

            loading.AddTask<AsyncHandleWork>("LoadMapScene", 0.3f, LoadingMapScene);
            loading.AddTask<AsyncHandleWork>("BuildMap", 0.2f, LoadingBuildMap);
            loading.AddTask<FakeTimeWork>("MapStart", 0.1f, LoadingMapStarting);
        }
       
        /// <summary>
        /// 加载ConfigSource下的所有数据
        /// </summary>
        /// <param name="handles"></param>
        private void LoadingConfigs(IList<AsyncOperationHandle> handles, bool preload)
        {
            // Finds every non-generic subclass of ConfigSource in its assembly through reflection.
            // Each one is loaded according to its ConfigAttribute. A missing attribute is logged
            // and skipped, and ignored types are skipped. The preload pass loads only preload
            // configs with hotel 0. The second pass loads the remaining configs for
            // loadingHotelId.
            var cs = typeof(ConfigSource);
            // 找出所有ConfigSource的子类
            var types = cs.Assembly.GetTypes().Where(type => type.IsSubclassOf(cs) && !type.IsGenericType);
            foreach (var type1 in types)
            {
                var attribute = type1.GetCustomAttribute<ConfigAttribute>();
                // A per-iteration copy, so the local function LoadConfig captures this iteration's
                // type.
                var type = type1;
                if (attribute == null)
                {
                    Dbg.ErrorT(this, $"配置属性丢失:{type1}");
                    continue;
                }

                if (attribute.ignore)
                {
                    continue;
                }

                if (preload)
                {
                    if (attribute.preload)
                    {
                        LoadConfig(0);
                    }
                }
                else
                {
                    if (!attribute.preload)
                    {
                        LoadConfig(LoadStatus.loadingHotelId);
                    }
                }

                void LoadConfig(int hotelId)
                {
                    var typeName = type.Name;
                    // Split configs are keyed and loaded per hotel. For example, a split type
                    // ConfigRoom at hotel 3 gives key "ConfigRoom_3" and mapId 3, while a
                    // non-split type gives "ConfigRoom" and mapId 0.
                    var key = attribute.split ? typeName + "_" + hotelId : typeName;
                    var mapId = attribute.split ? hotelId : 0;
                    
                    // 配置文件已加载
                    if (ClassSingleton<AssetManager>.instance.Exists(key, typeName))
                    {
                        // A config whose key is already loaded adds no handle, so a later hotel
                        // load does not reload shared configs.
                        return;
                    }

                    var handle = attribute.localized
                        ? ClassSingleton<AssetManager>.instance.LoadLocalizedConfig<ConfigSource>(key, typeName, mapId)
                        : ClassSingleton<AssetManager>.instance.LoadConfig(key, typeName, mapId);
                    handles.Add(handle);   
                }
            }
        }

        #region Server

        /// <summary>
        /// 服务器真实时间
        /// </summary>
        public static long GetServerTime()
        {
            // The same value as GetServerDateTime, expressed in ticks.
            return GetServerDateTime().Ticks;
        }

        /// <summary>
        /// 服务器真实时间
        /// </summary>
        public static DateTime GetServerDateTime()
        {
            // Elapsed time since the fetch is added on whole seconds only, truncated by the int
            // cast, so the value steps once per second; e.g. a fetched time of 12:00:00 with 75.9
            // seconds elapsed since the fetch gives 12:01:15.
            return _serverTime + new TimeSpan(0, 0, ((int)(Time.realtimeSinceStartup - _serverTimeRealtime)));
        }

        /// <summary>
        /// 通过网络获取服务器时间
        /// </summary>
        /// <param name="ftw"></param>
        private void ConnectServer(FakeTimeWork ftw)
        {
            // The stage completes when the server-time task completes.
            ftw.AsTask(StartServerTimeTask());
        }
        
        /// <summary>
        /// 向标准服务器获取当前时间
        /// </summary>
        private static Task StartServerTimeTask()
        {
            // A coroutine on the Game singleton completes the task. While AllowOffline is true,
            // that task always ends with a result rather than an exception.
            var tcs = new TaskCompletionSource<DateTime?>();
            Singleton<Game>.instance.StartCoroutine(RequestServerTimes(tcs));
            return tcs.Task;
        }

        private static string[] GetTimeServers(SystemLanguage language)
        {
            // Only Chinese selects the Chinese list and only English selects the non-Chinese list.
            // Every other value, ChineseSimplified included, gets the global list.
            switch (language)
            {
                case SystemLanguage.Chinese:
                    return TimeServersCn;
                case SystemLanguage.Unknown:
                    return TimeServersGlobal;
                case SystemLanguage.English:
                    return TimeServersNonCn;
                default:
                    return TimeServersGlobal;
            }
        }

        /// <summary>
        /// Per-URL request state that the polling loop reads each frame. The 10-second timeout
        /// counts from construction, in unscaled real time.
        /// </summary>
        private class ServerTimeRequestData
        {
            public string url;
            public DateTime? result;
            public bool done;
            private readonly float _startTime;
            private const float Timeout = 10f;

            public ServerTimeRequestData(string url)
            {
                _startTime = Time.realtimeSinceStartup;
                this.url = url;
            }

            public bool IsTimeout => Time.realtimeSinceStartup - _startTime >= Timeout;

            public bool IsComplete => done || result.HasValue || IsTimeout;

            /// <summary>
            /// 请求到真实时间完成这个请求
            /// </summary>
            public bool IsSuccess => done && result.HasValue;
            
            /// <summary>
            /// 不能完成时完成这个请求
            /// </summary>
            public bool IsFailed => (done && !result.HasValue) || IsTimeout;
        }
        
        /// <summary>
        /// 向服务器请求当前的Datetime时间
        /// </summary>
        private static IEnumerator RequestServerTimes(TaskCompletionSource<DateTime?> tcs)
        {
            // All servers are queried at once. Each coroutine subscription is added to the
            // composite, so disposing it stops any request still running.
            var requests = new HashSet<ServerTimeRequestData>();
            var disposable = new CompositeDisposable();
            foreach (var url in GetTimeServers(GameConst.TimeServerLanguage))
            {
                var request = new ServerTimeRequestData(url);
                requests.Add(request);
                Observable.FromCoroutine(() => RequestServerTime(request)).Subscribe().AddTo(disposable);
            }

            ServerTimeRequestData timeRequest = null;
            
            // 等待获取到时间或全部超时
            while (true)
            {
                // 优先选择成功的
                var hasComplete = false;
                // Success is checked first each frame. The first successful request found in the
                // set's enumeration order wins.
                foreach (var i in requests)
                {
                    if (i.IsSuccess)
                    {
                        timeRequest = i;
                        hasComplete = true;
                        break;
                    }
                }

                if (hasComplete)
                {
                    break;
                }
                
                // 统计当前完成数量，全部完成说明都失败了
                var doneCount = 0;
                foreach (var i in requests)
                {
                    if (i.IsFailed)
                    {
                        doneCount += 1;
                    }
                }

                // The loop ends once every request has either failed or timed out. Each check is
                // followed by waiting one frame.
                if (doneCount >= requests.Count)
                {
                    break;
                }
               
                // 循环检查是否完成, 结束时检查是否都超时
                yield return null;
            }
            
            requests.Clear();
            // Disposing here stops the requests that are still in flight after a winner was found.
            disposable.Dispose();

            // No winner, or a winner without a result, falls back to device UTC time.
            if (timeRequest?.result == null)
            {
                if (AllowOffline)
                {
                    // 无网络时尝试使用本地时间，弱网情况下可能获取异常，应通过游戏配置控制PassCAC来放行
                    tcs.SetResult(UseLocalTime());
                }
                else
                {
                    tcs.SetException(new Exception("RequestServerTimes Failed"));
                }
            }
            else
            {
                tcs.SetResult(SetServerTime(timeRequest.result.Value));
            }
        }

        private static IEnumerator RequestServerTime(ServerTimeRequestData request)
        {
            // The using declaration disposes the web request when the coroutine ends or is
            // stopped.
            using var www = UnityWebRequest.Get(request.url);
            yield return www.SendWebRequest();
            // Done is set even when the request errored. IsFailed then counts it at once instead
            // of waiting for the timeout.
            request.done = true;
            
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                try
                {
                    // Parses the HTTP Date header in its fixed GMT format. A missing header or a
                    // parse error is logged and leaves result null, so the request counts as
                    // failed.
                    var date = DateTime.ParseExact(www.GetResponseHeader("date"),
                        "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                        CultureInfo.InvariantCulture.DateTimeFormat,
                        DateTimeStyles.AssumeUniversal);
                    request.result = date;
                }
                catch (Exception e)
                {
                    e.Error(request.url);
                }
            }
        }

        /// <summary>
        /// 使用本地时间设置为服务器时间
        /// </summary>
        /// <returns></returns>
        private static DateTime UseLocalTime()
        {
            return SetServerTime(DateTime.UtcNow);
        }

        private static DateTime SetServerTime(DateTime time)
        {
            // The time and its realtime anchor are set together, so elapsed time is measured from
            // this call.
            _serverTime = time;
            _serverTimeRealtime = Time.realtimeSinceStartup;
            return time;
        }

        #endregion

        /// <summary>
        /// 加载酒店初始化地图数据部分
        /// 请保证至少被加载一次
        /// </summary>
        /// <param name="lw"></param>
        private void LoadingInitMap(AsyncHandleWork lw)
        {
            // 新会话开始
            Session.StartSession();

            // The previous hotel is destroyed before the shared configs are requested, and the
            // hotel id and systems are set up only after those configs have loaded.
            var handles = new List<AsyncOperationHandle>();
            // 销毁前一个酒店
            if (LoadStatus.HasLoadedHotel)
            {
                DestroyHotel();
            }
            
            // 加载共有配置
            LoadingConfigs(handles, preload: true);
            
            lw.InitAsyncOperationHandle(handles.ToArray());

            lw.complete += () =>
            {
                // 优先检查酒店ID
                InitHotelId();

                InitSystems();

                ClassSingleton<SdkLoader>.instance.OnMapInit();
            };
        }

        /// <summary>
        /// Runs only on the first load. The font is registered with TextMesh Pro once it loads. The
        /// stage waits on every preload handle.
        /// </summary>
        private void LoadingSharedAssets(AsyncHandleWork lw)
        {
            var handles = new List<AsyncOperationHandle>();
            // 音效资源
            handles.Add(Singleton<SoundManager>.instance.Preload());
            handles.AddRange(LocalizationManager.Preload());
            var fontLoader = Addressables.LoadAssetAsync<TMP_FontAsset>("Assets/Materials/LiberationSans SDF.asset");
            fontLoader.OnSuccess(TMP_ResourceManager.AddFontAsset);
            handles.Add(fontLoader);
            handles.Add(ClassSingleton<AssetManager>.instance.PreloadGameObjectOfLabel("Preload"));
            handles.Add(ClassSingleton<AssetManager>.instance.PreloadGameObjectOfLabel("Fx"));
            handles.Add(ClassSingleton<AssetManager>.instance.PreloadGameObjectOfLabel("UI"));
            handles.Add(ClassSingleton<AssetManager>.instance.PreloadOfLabel<Sprite>("Icon"));
            handles.Add(ClassSingleton<AssetManager>.instance.PreloadOfLabel<ExternalBehaviorTree>("Behaviour", false));
            lw.InitAsyncOperationHandle(handles.ToArray());
        }
        
        /// <summary>
        /// 加载酒店地图资源
        /// </summary>
        /// <param name="lw"></param>
        private void LoadingMapAssets(AsyncHandleWork lw)
        {
            // Loads the per-hotel configs using the id that InitHotelId settled on in the earlier
            // stage. Remote config replacement runs after they load, whereas SoundManager.OnStart
            // is called at once without waiting for them.
            var handles = new List<AsyncOperationHandle>();
            
            // 加载剩余的配置文件
            LoadingConfigs(handles, preload: false);
            
            lw.InitAsyncOperationHandle(handles.ToArray());

            lw.complete += SdkLoader.Adapter.ReplaceRemoteConfig;
            Singleton<SoundManager>.instance.OnStart();
        }

        /// <summary>
        /// 进入启动界面后启动小游戏
        /// </summary>
        public void StartMiniGame()
        {
            // The first-open event is logged once per install, tracked through a PlayerPrefs key.
            if (!PlayerPrefs.HasKey("MiniGame_FirstOpen"))
            {
                SdkLoader.Adapter.LogEvent("MiniGame_FirstOpen");
                PlayerPrefs.SetInt("MiniGame_FirstOpen", 1);   
            }
            ClassSingleton<HotelMiniGame>.Instance.Start();
        }

        /// <summary>
        /// Persisted id of the hotel last entered, or -1 if none. InitHotelId writes it on every
        /// hotel load.
        /// </summary>
        public static int LastHotelId
        {
            get => PlayerPrefs.GetInt(LastHotelIdKey, -1);
            set => PlayerPrefs.SetInt(LastHotelIdKey, value);
        }

        /// <summary>
        /// 加载地图数据，包括存档数据。
        /// </summary>
        /// <param name="lw"></param>
        private void LoadingMapData(FakeTimeWork lw)
        {
            // 如果在SdkLoader.Init中加载一次，会造成无法更新最新数据
            ClassSingleton<SaveSystem>.instance.LoadGameData(LoadStatus.loadingHotelId);
            // Game time is initialised from the hotel time stored in the save data just loaded.
            ClassSingleton<TimeSystem>.instance.InitTime(HotelTime.Load().gameTime);
            Singleton<HotelManager>.instance.CreateGuestGroups();

            InitGlobalVariables();
            
            // All of the work above is synchronous, so the stage is marked done right away.
            lw.AsDone();
        }

        void OnSpriteAtlasRequested(string atlasTag, Action<SpriteAtlas> atlas)
        {
            // The atlas tag serves as both arguments to GetAsync. The atlas is delivered through
            // the callback Unity passes in.
            ClassSingleton<AssetManager>.instance.GetAsync(atlasTag, atlasTag, atlas);
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        /// <param name="lw"></param>
        private void LoadingMapScene(AsyncHandleWork lw)
        {
            // The scene name comes from the hotel data loaded in the previous stage. Single mode
            // replaces the previous scene, and the handle is kept in LoadStatus once loading
            // succeeds. The camera prefab loads in parallel and is instantiated on completion.
            var loadMapScene = Addressables.LoadSceneAsync(AssetHelper.HotelScene(HotelData.Data.Config.scene),
                LoadSceneMode.Single, true);
            
            loadMapScene.OnSuccess(result =>
            {
                LoadStatus.loadedHotelHandle = loadMapScene;
            });

            var cameraHandle = ClassSingleton<AssetManager>.instance.GetAsync<GameObject>("InGameCamera");
            
            lw.InitAsyncOperationHandle(loadMapScene, cameraHandle);

            lw.complete += AddInGameCamera;
        }

        /// <summary>
        /// 构建地图
        /// </summary>
        /// <param name="lw"></param>
        private void LoadingBuildMap(AsyncHandleWork lw)
        {
            var buildHandles = ClassSingleton<RoomManager>.instance.InitAndBuild();
            lw.InitAsyncOperationHandle(buildHandles);
            lw.complete += () =>
            {
                // The camera jumps to the centre of the hall room. FindOfType's result is used
                // without a null check, so a built map needs a HallRoom.
                CameraController.instance.FreeFollow(ClassSingleton<RoomManager>.instance.FindOfType(RoomType.HallRoom).AreaCenter, jump: true);
                ClassSingleton<RoomManager>.instance.OnInitialized();
            };
        }

        /// <summary>
        /// 完成启动，此时所有数据已就绪
        /// 如果没有地图实体则会等待创建实体。
        /// </summary>
        /// <param name="lw"></param>
        private void LoadingMapStarting(FakeTimeWork lw)
        {
            // Setting HotelRunning first lets pause, focus loss and quit save from this point on.
            LoadStatus.HotelRunning = true;
            
            // 初始化引擎
            StartEngines();
            
            ClassSingleton<GameSetting>.instance.InitSetting();
            ClassSingleton<SdkLoader>.instance.OnMapStart();
            PlayerData.Data.OnStart();
            HotelData.Data.OnStart();
            ClassSingleton<Data.Deployer>.instance.RestoreDeploys();
            
            lw.AddTask(Singleton<HotelManager>.instance.HotelStart());
            // Uses = rather than +=, so this replaces any handler already attached to the stage.
            // Status becomes Run only after the HotelStart task finishes.
            lw.complete = () =>
            {
                Singleton<HotelManager>.instance.OnHotelStartComplete();
                OpenSevenDays();

                Status = GameStatus.Run;
            };
        }
        
        /// <summary>
        /// 初次加载会弹出7天开启窗口，依次引导玩家
        /// </summary>
        private void OpenSevenDays()
        {
            // Only the first load opens the check-in window. It is deferred through
            // GameFeatures.Locker and shown only through UITool.UIMainOnlyAction.
            if (LoadStatus.FirstLoad())
            {
                GameFeatures.Locker.Invoke(() =>
                {
                    UITool.UIMainOnlyAction(()=>UI.UIController<UICheckIn>.OpenUI());
                });
            }
        }

        /// <summary>
        /// 设置全局变量值
        /// </summary>
        private void InitGlobalVariables()
        {
            // Copies the movement speeds of the current hotel's config into behaviour tree global
            // variables, which are shared by every tree.
            var configHotel = ConfigHotel.FindOfId(HotelData.HotelId);
            var gv = GlobalVariables.Instance;
            gv.SetVariable("CarMoveSpeed", new SharedFloat { Value = configHotel.carMoveSpeed });
            gv.SetVariable("HumanMoveSpeed", new SharedFloat { Value = configHotel.humanMoveSpeed });
            gv.SetVariable("WorkerMoveSpeed", new SharedFloat { Value = configHotel.workerMoveSpeed });
        }

        private void AddInGameCamera()
        {
            // The prefab was loaded by LoadingMapScene. The camera bounds come from MapHelper,
            // which must exist in the loaded scene.
            Instantiate(ClassSingleton<AssetManager>.instance.GetGameObject("InGameCamera"));
            Singleton<CameraController>.instance.InitBounds(Singleton<MapHelper>.instance.mapBounds);
        }

        #region Dev

        public void CloseGame()
        {
            // Calls the Android activity through JNI to move the task to the background rather
            // than quit it, so it only works on Android.
            var up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var ca = up.GetStatic<AndroidJavaObject>("currentActivity");
            ca.Call("moveTaskToBack", true);
        }

        #endregion

    }
}
