// Stand-in for Unity's UnityEngine.AddressableAssets.Addressables: loads, instances, releases, scenes and the (empty) remote catalogue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    /// <summary>The key names no asset of the requested type.</summary>
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No asset for Key={key}, Type={type}")
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }

        public Type Type { get; }
    }

    /// <summary>
    /// Every operation completes on the next frame (or at once on WaitForCompletion). Addresses resolve as
    /// AssetCatalog says; nothing is fetched from a network: the catalogue has no updates and nothing to download.
    /// </summary>
    public static class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union,
            Intersection
        }

        private static readonly Dictionary<GameObject, Operation> s_Instances = new Dictionary<GameObject, Operation>(ReferenceEqualityComparer.Instance);
        private static readonly Dictionary<object, List<Operation>> s_Loaded = new Dictionary<object, List<Operation>>(ReferenceEqualityComparer.Instance);

        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
            => new AsyncOperationHandle<IResourceLocator>(Operation.Scheduled(() => new ResourceLocator()));

        // ---- loading ----

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject>(LoadOperation(key, typeof(TObject)));

        /// <summary>A key that is an address loads its asset; a label, the files of its folder Assets/&lt;label&gt;/ (AssetCatalog.LabelAddresses).</summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            return LoadList<TObject>(() =>
            {
                var address = AssetCatalog.AddressOf(key);
                if (AssetCatalog.Exists(address, typeof(TObject))) return new object[] { key };
                var files = AssetCatalog.LabelAddresses(address, typeof(TObject));
                return files.Length > 0 ? files : throw AssetCatalog.InvalidKey(key, typeof(TObject));
            }, callback);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IList<IResourceLocation> locations, Action<TObject> callback)
            => LoadList<TObject>(() => locations?.Cast<object>().ToArray() ?? Array.Empty<object>(), callback);

        /// <summary>The locations of a key: one for a key that is an address, none for anything else (labels included).</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(Operation.Scheduled(() =>
            {
                var address = AssetCatalog.AddressOf(key);
                var locations = new List<IResourceLocation>();
                if (AssetCatalog.Exists(address, type ?? typeof(Object))) locations.Add(new ResourceLocation(address, type ?? typeof(Object)));
                return locations;
            }));
        }

        private static Operation LoadOperation(object key, Type type)
        {
            Operation op = null;
            op = Operation.Scheduled(() =>
            {
                var asset = AssetCatalog.Load(key, type);
                Track(asset, op);
                return asset;
            });
            return op;
        }

        private static AsyncOperationHandle<IList<TObject>> LoadList<TObject>(Func<object[]> keys, Action<TObject> callback)
        {
            Operation op = null;
            op = Operation.Scheduled(() =>
            {
                var assets = keys().Select(k => AssetCatalog.Load(k, typeof(TObject))).ToList();
                var result = new List<TObject>();
                foreach (var asset in assets)
                {
                    Track(asset, op);
                    result.Add((TObject)(object)asset);
                    try
                    {
                        callback?.Invoke((TObject)(object)asset);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return result;
            });
            return new AsyncOperationHandle<IList<TObject>>(op);
        }

        /// <summary>Remembers which operation loaded an asset, so the asset can be released by itself.</summary>
        private static void Track(Object asset, Operation op)
        {
            if (!s_Loaded.TryGetValue(asset, out var ops)) s_Loaded[asset] = ops = new List<Operation>();
            ops.Add(op);
            var previous = op.m_OnRelease;
            op.m_OnRelease = () =>
            {
                previous?.Invoke();
                if (s_Loaded.TryGetValue(asset, out var list))
                {
                    list.Remove(op);
                    if (list.Count == 0) s_Loaded.Remove(asset);
                }
                AssetCatalog.ReleaseFile(asset);
            };
        }

        // ---- instances ----

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
            => Instantiate(key, prefab => parent == null
                ? Object.Instantiate(prefab)
                : Object.Instantiate(prefab, parent, instantiateInWorldSpace));

        /// <summary>
        /// Here trackHandle is ignored and every instance is recorded, so
        /// ReleaseInstance(GameObject) finds it. In Addressables, an instance made with trackHandle
        /// false can only be released through its handle.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
            => Instantiate(key, prefab => Object.Instantiate(prefab, position, rotation, parent));

        private static AsyncOperationHandle<GameObject> Instantiate(object key, Func<GameObject, GameObject> instantiate)
        {
            Operation op = null;
            op = Operation.Scheduled(() =>
            {
                var prefab = (GameObject)AssetCatalog.Load(key, typeof(GameObject));
                var instance = instantiate(prefab);
                s_Instances[instance] = op;
                op.m_OnRelease = () =>
                {
                    s_Instances.Remove(instance);
                    if (instance) Object.Destroy(instance);
                };
                return instance;
            });
            return new AsyncOperationHandle<GameObject>(op);
        }

        /// <summary>Destroys an instance that InstantiateAsync made and releases its handle; false for any other object.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null) || !s_Instances.TryGetValue(instance, out var op)) return false;
            op.Release();
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            if (!handle.IsValid()) return false;
            handle.m_Operation.Release();
            return true;
        }

        // ---- release ----

        public static void Release<TObject>(TObject obj)
        {
            if (obj is GameObject go && ReleaseInstance(go)) return;
            if (obj == null || !s_Loaded.TryGetValue(obj, out var ops) || ops.Count == 0) return;
            ops[ops.Count - 1].Release();
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle.");
                return;
            }
            handle.m_Operation.Release();
        }

        // ---- scenes ----

        /// <summary>Loads the (empty) scene of the address through SceneManager; a Single load destroys all but DontDestroyOnLoad objects.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            // Here activateOnLoad and priority are ignored, so the scene always activates once
            // loaded. Addressables holds back activation when activateOnLoad is false, until the
            // scene is activated.
            var address = AssetCatalog.AddressOf(key);
            if (string.IsNullOrEmpty(address))
            {
                return new AsyncOperationHandle<SceneInstance>(Operation.Completed(null, AssetCatalog.InvalidKey(key, typeof(SceneInstance))));
            }
            var sceneName = address.Substring(address.LastIndexOf('/') + 1);
            var op = Operation.Pending(null);
            SceneManager.LoadSceneAsync(sceneName, loadMode).completed += _ => op.Complete(new SceneInstance(new Scene(sceneName)), null);
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        /// <summary>Completes on the next frame with the scene and releases the handle of its load.</summary>
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
        {
            var scene = handle.Result;
            var op = Operation.Scheduled(() =>
            {
                if (handle.IsValid()) handle.m_Operation.Release();
                return scene;
            });
            op.m_AutoRelease = autoReleaseHandle;
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        // ---- catalogue and downloads: nothing remote here ----

        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true)
            => Scheduled(() => new List<string>(), autoReleaseHandle);

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
            => Scheduled(() => new List<IResourceLocator>(), autoReleaseHandle);

        /// <summary>
        /// The size is always 0 here, whatever the key. Addressables reports the bytes of the key's
        /// bundles that are not yet cached.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Scheduled(() => 0L, false);

        /// <summary>
        /// Here the keys and mode are ignored, nothing is downloaded, and the handle completes on
        /// the next frame with a null result. Addressables fetches the bundles the keys depend on.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false)
            => Scheduled<object>(() => null, autoReleaseHandle);

        private static AsyncOperationHandle<T> Scheduled<T>(Func<T> result, bool autoReleaseHandle)
        {
            var op = Operation.Scheduled(() => result());
            op.m_AutoRelease = autoReleaseHandle;
            return new AsyncOperationHandle<T>(op);
        }
    }
}
