/*
 * Tracks loading of a hotel scene: the requested hotel id, the Addressables handle of the loaded
 * scene, how many loads have happened, and whether the hotel runs and should save on destroy.
 */
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace GameCode
{
    public class GameLoadStatus
    {
        public int loadingHotelId;
        public AsyncOperationHandle<SceneInstance> loadedHotelHandle;
        private int _loadTimes = 0;
        public bool HotelRunning { get; set; }
        public bool SaveWhenDestroy { get; set; }
        /// <summary>
        /// -1 marks that no hotel is requested.
        /// </summary>
        public bool HasHotelId => loadingHotelId != -1;
        public bool HasLoadedHotel => loadedHotelHandle.IsValid();
        public void ResetForLoadHotel()
        {
            SaveWhenDestroy = true;
            HotelRunning = false;
        }
        public void OnLoad()
        {
            _loadTimes++;
        }
        /// <summary>
        /// True only after exactly one OnLoad call; zero or later calls give false.
        /// </summary>
        public bool FirstLoad()
        {
            return _loadTimes == 1;
        }
        /// <summary>
        /// Returns a default, invalid handle when nothing is loaded. Otherwise it unloads without
        /// auto-releasing the handle and forgets it, so HasLoadedHotel turns false.
        /// </summary>
        public AsyncOperationHandle<SceneInstance> UnloadHotelScene()
        {
            AsyncOperationHandle<SceneInstance> result = default;
            if (HasLoadedHotel)
            {
                result = Addressables.UnloadSceneAsync(loadedHotelHandle, false);
                loadedHotelHandle = default;
            }
            return result;
        }
    }
}
