/*
 * Keeps loaded Addressables assets in named packages, each holding entries looked up by the hash
 * of the entry name, so callers load once and then fetch synchronously by package id and name.
 * Assets arrive through label preloads, single-address GetAsync calls and config loads. Their
 * success callbacks add entries to the package given, or to one named after the type.
 * Instantiation goes straight to Addressables and stores nothing here. Packages carry a group id
 * so ReleaseOfGroup can drop a whole group, and ReleaseAll empties everything. OnAwake has to run
 * before any other call, since it creates the package store and registers this instance as
 * ConfigDb.db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.U2D;
using Config;
namespace GameCode
{
    public partial class AssetManager : ClassSingleton<AssetManager>, IConfigDb {
        /// <summary>
        /// Package id shared by the GameObject label preload and the name-only GetGameObject and
        /// GetComponent lookups.
        /// </summary>
        private static readonly string GameObjectPack = "GameObject";

        /// <summary>
        /// All live packages, each found by its packageId, which is its DictKey.
        /// </summary>
        private DictList<string, AssetPackage> _assets;
     
        /// <summary>
        /// Every other member reads _assets, so this must run before any load or lookup.
        /// </summary>
        protected override void OnAwake() {
            ConfigDb.db = this;
            _assets = new DictList<string, AssetPackage>(32);
        }

        /// <summary>
        /// Creates the package with the given group if it is absent; an existing package keeps its
        /// current group id.
        /// </summary>
        private AssetPackage AddToAssetPackage(string packageId, Object asset, int group = 0)
        {
            var package = GetOrAddAssetPackage(packageId,group);
            package.Add(packageId, asset);
            return package;
        }
        /// <summary>
        /// The explicit name becomes the lookup key instead of asset.name.
        /// </summary>
        private AssetPackage AddToAssetPackage(string packageId, Object asset, string  name, int group = 0)
        {
            var package = GetOrAddAssetPackage(packageId,group);
            package.Add(packageId, asset,name);
            return package;
        }
        /// <summary>
        /// Removes the package from the store before releasing it, so a later load under the same
        /// id builds a fresh package.
        /// </summary>
        private void ReleasePackage(AssetPackage package)
        {
            _assets.Remove(package);
            package.Release();
        }
        
        /// <summary>
        /// 游戏结束释放
        /// </summary>
        public void ReleaseAll()
        {
            // Releases each package's handles or localized table, then empties the store in one
            // step; nothing is removed while iterating.
            foreach (var package in _assets) {
                package.Release();
            }
            _assets.Clear();
        }

        /// <summary>
        /// Releases every package whose groupId matches. For example, packages created by
        /// LoadConfig(group: 2) or moved by SetPackageGroupId(id, 2) are all freed by
        /// ReleaseOfGroup(2).
        /// </summary>
        public void ReleaseOfGroup(int groupId)
        {
            // Iterates a copy because ReleasePackage removes packages from _assets during the
            // loop.
            foreach (var package in _assets.ToArray()) {
                if (package.groupId == groupId) {
                    ReleasePackage(package);
                }
            }
        }

        /// <summary>
        /// The group is applied only when the package is created, so later calls with another group
        /// leave groupId unchanged.
        /// </summary>
        private AssetPackage GetOrAddAssetPackage(string packageId, int group = 0)
        {
            AssetPackage package = _assets.Find(packageId);
            if (package == null) {
                package = new AssetPackage(packageId) {
                    groupId = group
                };
                _assets.Add(package);
            }

            return package;
        }

        /// <summary>
        /// Lookup without creation; an unknown id gives null.
        /// </summary>
        private AssetPackage GetAssetPackage(string packageId) {
            AssetPackage package = _assets.Find(packageId);

            return package;
        }

        /// <summary>
        /// 设置类型所属加载组，
        /// 分组资源当在跳场景或特殊场景所有引用消失后可自动释放区域资源
        /// 使用场景，以类型为加载包，一种类型挂载一类资源，只需一次Set设置成功，以后Load该类型资源可自动加载到组包中；
        /// </summary>
        public void SetPackageGroupId<T>(int groupId)
        {
            // Type-based loads use the short type name as package id, so
            // SetPackageGroupId<SpriteAtlas> targets the package filled by
            // PreloadOfLabel<SpriteAtlas>.
            SetPackageGroupId(typeof(T).Name, groupId);
        }

        
        public void SetPackageGroupId(string packageId, int groupId)
        {
            // Only an existing package is changed; calling this before the package exists has no
            // effect.
            AssetPackage package = GetAssetPackage(packageId);
            if (package != null) {
                package.groupId = groupId;
            }
        }

        #region Preload

        /// <summary>
        /// type为文件夹
        /// GameObject部分标签复用可直接Load
        /// </summary>
        public AsyncOperationHandle<IList<GameObject>> PreloadGameObjectOfLabel(string label)
        {
            // Puts the label's GameObjects in the shared GameObject package, so GetGameObject and
            // GetComponent(name) find them by asset name.
            return PreloadOfLabel<GameObject>(GameObjectPack, label);
        }

        /// <summary>
        /// type为文件夹
        /// </summary>
        public AsyncOperationHandle<IList<T>> PreloadOfLabel<T>(string label, bool useAddress = false) where T : Object {
            // Defaults the package id to the type name, matching GetFromTypeGroup<T> and
            // GetAsync<T>.
            return PreloadOfLabel<T>(typeof(T).Name, label,useAddress);
        }

        /// <summary>
        /// 预加载某一标签下的资源
        /// </summary>
        /// <param name="packageId">目标文件夹名</param>
        /// <param name="label">加载标签（Label）,可多个文件夹共用一个标签</param>
        /// <param name="useAddress">选用该方式会导致（Label）中包含的资源加载两次,1.此API无法加载他文件夹资源，2.会出现key相同的情况</param>
        public AsyncOperationHandle<IList<TAsset>> PreloadOfLabel<TAsset>(string packageId, string label, bool useAddress = false)
            where TAsset : Object {
            
            // Address mode resolves the label's locations first, then loads them and keys each
            // asset by its location's PrimaryKey instead of asset.name. Results and locations are
            // paired by index, so result[3] is stored under locations[3].PrimaryKey.
            if (useAddress) {
                return Addressables.ResourceManager
                    .CreateChainOperation(Addressables.LoadResourceLocationsAsync(label, typeof(TAsset)),
                        handle => {
                            var locations = (IList<IResourceLocation>)(object)handle.Result;
                            // The asset load becomes the chain's result, so the returned handle
                            // completes once all assets are in. These entries hold no handle, so
                            // Dispose releases each asset by object.
                            return Tools.OnSuccess(Addressables.LoadAssetsAsync<TAsset>(locations, null),
                                result => {
                                    // The package is created with group 0 when absent.
                                    AssetPackage package = GetOrAddAssetPackage(packageId);
                                    for (int i = 0; i < result.Count; i++) {
                                        var res= locations[i];
                                        var tAsset = result[i];
                                        package.Add(packageId, tAsset,res.PrimaryKey);
                                    }
                                });
                        });
            } else {
                // Label mode keys each asset by its own name, so two assets sharing a name under
                // one label share one key.
                AsyncOperationHandle<IList<TAsset>> handle = Addressables.LoadAssetsAsync<TAsset>(label, null);

                Tools.OnSuccess(handle, result => {
                    if (result == null) return;
                    
                    var  package= GetOrAddAssetPackage(packageId);
                    foreach (var tAsset in result) {
                        package.Add(packageId,tAsset);
                        // Each entry without a handle takes its own Acquire on the label handle.
                        // An entry that already holds a handle from an earlier load keeps it.
                        var addedEntry = package.Find(tAsset.name);
                        if (addedEntry != null && !addedEntry.handle.IsValid()) addedEntry.handle = handle.Acquire();
                    }
                    // Drops the reference from LoadAssetsAsync itself. From here the label's
                    // assets stay loaded only through the references the entries acquired, and
                    // each entry's Dispose releases one of them.
                    Addressables.Release(handle);
                });
                return handle;
            }
            

        }

        #endregion

        #region Get

        /// <summary>
        /// type为文件夹
        /// </summary>
        public T GetFromTypeGroup<T>( string name) where T : Object
        {
            var attr = typeof(T).Name;
            return Get<T>(attr, name);
        }

        public T Get<T>(string packageId, string name) where T : Object
        {
            
            // Gives null when the package or name is missing, when the entry is still a pending
            // placeholder with no asset, or when the asset is not a T.
            return GetAssetEntry(packageId, name)?.asset as T;
        }

        /// <summary>
        /// 图集专用
        /// </summary>
        public Sprite GetSpriteFromAtlas(string packageId, string atlasName, string spriteName)
        {
            // Atlases are cached as ordinary assets; the sprite is then taken from the atlas by
            // name.
            var atlas = Get<SpriteAtlas>(packageId, atlasName);
            if (atlas == null) {
                Dbg.ErrorT(this, "SpriteAtlasNotFound:" + atlasName + "," + spriteName);
                return null;
            }
            return atlas.GetSprite(spriteName);
        }

        /// <summary>
        /// Two-step lookup: package by id, then entry by name hash; a miss at either step gives
        /// null.
        /// </summary>
        private AssetEntry GetAssetEntry(string packageId, string name)
        {
            var package = _assets.Find(packageId);
            if (package != null) {
                var item = package.Find(name);
                if (item != null) {
                    return item;
                }
            }
            return null;
        }
        public GameObject GetGameObject(string name)
        {
            return Get<GameObject>(AssetManager.GameObjectPack, name);
        }

        public T GetComponent<T>(string name) where T : Component
        {
            return GetComponent<T>(GameObjectPack, name);
        }
        /// <summary>
        /// Logs separately for a missing object and for an object without a T component; both cases
        /// return null.
        /// </summary>
        public T GetComponent<T>(string packageId, string name) where T : Component {
            T t = default;
            var go = Get<GameObject>(packageId, name);
            if (go == null) {
                Dbg.ErrorT(this, string.Format("资源未找到:{0},{1}", name, typeof(T)));
            } else {
                t = go.GetComponent<T>();
                if (t == null) {
                    Dbg.ErrorT(this, string.Format("资源缺少组件:{0},{1}", name, typeof(T)));
                }
            }
            return t;
        }
        public T GetFromGoWithTypeAsPackageId<T>(string name) where T : Component
        {
            // The package id is the component type name. A missing object and a missing component
            // both log the same missing-component message.
            var go=Get<GameObject>(typeof(T).Name, name);
            if (go) {
                var res = go.GetComponent<T>();
                return res;
            }
            Dbg.ErrorT(this, string.Format("资源缺少组件:{0},{1}",name,typeof(T)));
            return default;
        }

        #endregion

        #region Address

        public AsyncOperationHandle<T> GetAsync<T>(string address, Action<T> onLoad = null)
            where T : Object {
            return GetAsync(typeof(T).Name, address, onLoad);
        }

        /// <summary>
        /// Addressable API
        /// </summary>
        public AsyncOperationHandle<T> GetAsync<T>(string packageId, string address, Action<T> onLoad = null)
            where T : Object {
            // Three cases. A loaded entry calls onLoad at once. An entry still loading queues
            // onLoad until OnLoadSuccess. An unknown address creates an empty entry and starts a
            // load. Exceptions are logged and give a default handle.
            try {
                var entry = GetAssetEntry(packageId, address);
                if (entry != null) {
                    
                    if (entry.asset) {
                        onLoad?.Invoke(entry.asset as T);
                    } else {
                        
                        // Queued callbacks run once, when the pending load succeeds.
                        entry.onLoad += item => {
                            onLoad?.Invoke(item as T);
                        };
                    }
                    
                    // An entry added by a preload holds its label's handle, which is no handle of
                    // T, so this path falls through and returns a default handle even though onLoad
                    // has already run.
                    if (entry.handle.IsValid() && entry.handle.Result is T) {
                        return entry.handle.Convert<T>();
                    }
                }else {
                    var package= GetOrAddAssetPackage(packageId);
                    // The placeholder is added before the load starts. A second GetAsync for the
                    // same address during loading therefore takes the queued branch instead of
                    // loading again.
                    var assetEntry=package.Add(address);
                    assetEntry.onLoad += item => {
                        onLoad?.Invoke(item as T);
                    };
                    var handle = Addressables.LoadAssetAsync<T>(address);
                    // A failed load removes the placeholder so the next call starts a new load;
                    // callbacks queued on it never run.
                    handle.Completed += h => {
                        if (h.Status != AsyncOperationStatus.Succeeded) package.Remove(assetEntry);
                    };
                    // On success the entry gets both asset and handle, so a later Dispose releases
                    // through the handle; then the queued callbacks fire.
                    Tools.OnSuccess(handle,(r)=>{
                        assetEntry.asset = r;
                        assetEntry.handle = handle;
                        assetEntry.OnLoadSuccess();
                    });
                    return handle;
                }
            }
            catch (Exception e) {
                    e.Error(this);
            }
            return default;
        }

        /// <summary>
        /// Blocks the caller until the instance exists; path is used as the Addressables key.
        /// </summary>
        public GameObject Instantiate(string path) {
            var op=InstantiateAsync(path,null);
            return op.WaitForCompletion();
        }

        public AsyncOperationHandle<GameObject> InstantiateAsync(string path, Vector2 pos,
            Transform parent = null) {
            return InstantiateAsync(path, null, pos, Quaternion.identity, parent);
        } 
        
        public AsyncOperationHandle<GameObject> InstantiateAsync(string path, Transform parent, Action<GameObject> onResult) {
            return InstantiateAsync(path, onResult, Vector2.zero, Quaternion.identity, parent);
        }  
       
        /// <summary>
        /// The Safe variants set safeCheck, which passes the handle to Session.AddToSession.
        /// </summary>
        public AsyncOperationHandle<GameObject> InstantiateAsyncSafe(string path, Vector2 pos=new(), Action<GameObject> onResult=null) {
            return InstantiateAsync(path, onResult, pos, Quaternion.identity, null,true);
        }  
     
        public AsyncOperationHandle<GameObject> InstantiateAsyncSafe(string path, Transform parent, Action<GameObject> onResult) {
            return InstantiateAsync(path, onResult, Vector2.zero, Quaternion.identity, parent,true);
        } 
        /// <summary>
        /// 实例化
        /// </summary>
        /// <param name="safeCheck">是否加入场景资源释放检查</param>
        public AsyncOperationHandle<GameObject> InstantiateAsync(string path, Action<GameObject> onResult = null,
            Vector2 pos = new(), Quaternion rot = new(), Transform parent = null, bool safeCheck = false)
        {
            try {
                // A default Quaternion is all zeros and is not a valid rotation, so an omitted rot
                // becomes identity.
                if (rot.Equals(default(Quaternion))) rot = Quaternion.identity;
                // The final true is trackHandle, which lets the instance be freed through
                // Addressables.ReleaseInstance.
                var op = Addressables.InstantiateAsync(path, pos, rot, parent,true);
                if (safeCheck) {
                    Session.AddToSession(op);
                }
                if (onResult!=null) {
                    Tools.OnSuccess(op, onResult);
                }
                return op;
            }
            catch (Exception e) {
                e.Error("InstantiateAsync");
            }
            return default;
        }

        #endregion

        #region Config

        /// <summary>
        /// Reads a config from a localized asset table: group 0 reads table Config, and any other
        /// group n reads Config_n, so group 3 reads Config_3. The entry is found by fileName, which
        /// defaults to the type name, and stored in packageName, which defaults to fileName.
        /// </summary>
        public AsyncOperationHandle<T> LoadLocalizedConfig<T>(string fileName = null,string packageName=null,int group=0) where T : ConfigSource {
            fileName = fileName ?? typeof(T).Name;
            packageName = packageName ?? fileName;
            var tableName = group==0 ? "Config" : "Config_" + group;
            try {
                AsyncOperationHandle<AssetTable> tableHandle =
                    LocalizationSettings.AssetDatabase.GetTableAsync(tableName);

                // The chained result is the asset load. A failed table load or a missing entry
                // reaches the throw below, inside the chain callback.
                return Addressables.ResourceManager.CreateChainOperation(tableHandle,
                    operationHandle => {
                        if (operationHandle.Status == AsyncOperationStatus.Succeeded) {
                            AssetTableEntry backgroundImageEntry = tableHandle.Result.GetEntryFromReference(fileName);
                            if (backgroundImageEntry!=null) {
                                var handle= tableHandle.Result.GetAssetAsync<T>(backgroundImageEntry.KeyId);
                                Tools.OnSuccess(handle, (config) => {
                                    // Keeping the table on the package makes Release free assets
                                    // through the table instead of through each entry.
                                    AddToAssetPackage(packageName, config,group).assetTable=tableHandle.Result;
                                });
                                return handle;
                            }
                           
                        }
                        throw new Exception("LoadLocalizedConfig " + tableName + " Error");
                    });
            
            }
            catch (Exception e) {
                e.Error();
            }

            return default;
        }

        /// <summary>
        /// Uses the type name as both file name and package id; the untyped handle is converted
        /// back to T.
        /// </summary>
        public AsyncOperationHandle<T> LoadConfig<T>(int group=0) {
            return LoadConfig(typeof(T).Name, null,group).Convert<T>();
        }

        public AsyncOperationHandle LoadConfig(string fileName, string packageName = null, int group=0) {
            packageName = packageName ?? fileName;
            
            // The stored entry is named by the loaded asset's own name, and Exists compares that
            // name against fileName.
            var op=Addressables.LoadAssetAsync<ConfigSource>(AssetHelper.ConfigFile(fileName));
            Tools.OnSuccess(op, (config) => {
                AddToAssetPackage(packageName, config, group);
            });
            
            return op;
        }

        /// <summary>
        /// Checks only the cache and loads nothing: true when the package holds an entry whose name
        /// hashes like fileName.
        /// </summary>
        public bool Exists(string fileName, string packageName = null) {
            packageName = packageName ?? fileName;
            var pack= GetAssetPackage(packageName);
            if (pack != null) {
                return pack.assets.Find(fileName.GetHashCode())!=null;
            }
            return false;
        }
        /// <summary>
        /// An id of -1 returns the first entry of the type's package. Any other id looks up the
        /// name type_id, so id 5 for a type named Foo looks for Foo_5. A missing package is created
        /// empty, so the error path logs and returns null.
        /// </summary>
        public TConfig FindConfigFile<TConfig>(int id=-1)  where TConfig:ConfigSource {
            var tName = typeof(TConfig).Name;
            
            AssetPackage package=GetOrAddAssetPackage(tName);

            var entry = id==-1 ? package.FindAt0() : package.Find(tName + "_" + id);
            if (entry == null) {
                Dbg.ErrorT(this, tName + "未载入,Id:"+id);
                return default;
            }
            return entry.asset as TConfig;
        }

        public TData FindConfigData<TConfig,TData>(int id) where TConfig:ConfigSource<TData> where TData:class,IConfigData{
            // Always searches the first config file of TConfig; null when none is loaded.
            var cfg = FindConfigFile<TConfig>();
            if (cfg) {
                return cfg.Find(id);
            }
            return default;
        }
        
        #endregion 

        #region 数据类
        
        /// <summary>
        /// 分包类
        /// </summary>
        private class AssetPackage : IDictListEntry<string> {
            /// <summary>
            /// Key of this package in the manager's store, exposed as DictKey.
            /// </summary>
            public readonly string packageId;

            /// <summary>
            /// Compared by ReleaseOfGroup; stays 0 unless set at creation or by SetPackageGroupId.
            /// </summary>
            public int groupId;
            /// <summary>
            /// Entries looked up by the hash of their name.
            /// </summary>
            public readonly DictList<AssetEntry> assets;
            /// <summary>
            /// 本地化asset包
            /// </summary>
            public AssetTable assetTable;    
      
            public AssetPackage(string id) {
                packageId = id;

                assets = new DictList<AssetEntry> (32);
            }

            /// <summary>
            /// A package filled from a localized table releases through the table, so its entries
            /// are only cleared. Otherwise each entry releases its own handle or asset.
            /// </summary>
            public void Release() {
                
                if (assetTable!=null) {
                    assetTable.ReleaseAssets();
                    assetTable = null;
                    ReleaseAssets(false);
                }
                else {
                    ReleaseAssets();
                }
                
            }

            /// <summary>
            /// Disposes every entry, then empties the list so the package can be refilled.
            /// </summary>
            public void ReleaseAssets(bool release=true) {
                foreach (var entry in assets.list) {
                    entry.Dispose(release);
                }
                assets.Clear();
            }
            public void Add(AssetEntry entry) {
                assets.UnionWith(entry);
            }

            /// <summary>
            /// Creates the empty placeholder that GetAsync uses while a load is pending.
            /// </summary>
            public AssetEntry Add(string address) {
                var entry=new AssetEntry() {
                    name = address,
                    createTime = Time.time,
                    packageId = packageId,
                };
                Add(entry);
                return entry;
            }
            public void Add(string packageId, Object asset) {
                Add(packageId, asset, asset.name);
            }     
            public void Add(string packageId, Object asset, string name) {
                Add(new AssetEntry() {
                    name = name,
                    createTime = Time.time,
                    asset = asset,
                    packageId=packageId
                });
            }

            public void Remove(AssetEntry ae) {
                assets.Remove(ae);
            }

            public AssetEntry FindAt0() {
                // Config lookups use this to get the single file of a type; an empty package gives
                // null.
                if (assets.list.Count <= 0)
                    return null;
                return assets.list[0];
            }
            public AssetEntry Find(string assetName) {
                // Uses the same hash as AssetEntry.DictKey.
                return assets.Find(assetName.GetHashCode());
            }

            public string DictKey => packageId;
        }

        /// <summary>
        /// One cached asset or pending load. name is its lookup key, handle or asset is what
        /// Dispose releases, and onLoad holds the callbacks waiting on a pending load.
        /// </summary>
        private class AssetEntry : IDisposable, IDictListEntry {

            public string packageId;
        
            public string name;
            public float createTime;

            public Object asset;
            public AsyncOperationHandle handle;
            public Action<Object> onLoad;
          
            /// <summary>
            /// When releasing, a valid handle takes precedence over the asset, so a label-filled
            /// entry gives back its acquired reference rather than the object. The fields are
            /// cleared in both cases.
            /// </summary>
            public void Dispose(bool release) {
                if (release) {
                    if (handle.IsValid() ) {
                        Addressables.Release(handle);
                       
                    }else if (asset) {
                        Addressables.Release(asset);
                    }
                }
                Dispose();
            }

            /// <summary>
            /// Clears fields without releasing anything; handle and onLoad are left as they are.
            /// </summary>
            public void Dispose() {
                name = null;
                createTime = 0;
                asset = null;
            }

            /// <summary>
            /// The name must be set before the entry is inserted, since a null name throws here.
            /// </summary>
            public int DictKey => name.GetHashCode();

            /// <summary>
            /// Clearing the list after running it stops a callback from ever firing twice.
            /// </summary>
            public void OnLoadSuccess() {
                onLoad?.Invoke(asset);
                onLoad = null;
            }
        }

        #endregion 
    }
}
