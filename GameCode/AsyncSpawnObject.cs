/*
 * Wraps Addressables instantiation in a status machine, so callers can ask for an object that may
 * still be loading. AsyncSpawnObject<T> holds the instance and the status, and queues callbacks
 * that arrive while a spawn is in flight. AsyncObjectT adds the Addressables handle and the
 * release logic, and the concrete classes supply DoInstantiate from a string address or an
 * AssetReference. Each DoInstantiate adds the handle to Session and passes it through
 * InstantiateInternal, which marks Spawning and routes success into OnSpawnComplete. If Destroy
 * runs while a load is pending, the late result is released on arrival instead of being kept.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace GameCode
{
    public abstract class AsyncObjectT<T> : AsyncSpawnObject<T> where T : UnityEngine.Object
    {
        /// <summary>
        /// Kept so OnDestroy can release through the handle that created the instance; it is reset
        /// to a default, invalid handle after release.
        /// </summary>
        protected AsyncOperationHandle<GameObject> handle;

        protected abstract AsyncOperationHandle<GameObject> DoInstantiate(Transform parent = null, bool stayWorldPos = false);
        /// <summary>
        /// This runs the action at once if spawned, or queues it if a spawn is pending; in that
        /// case InvokeOnExist returns false and the IsSpawning check stops a second load. Otherwise
        /// it starts an instantiation with no parent and calls the action on success. After
        /// Destroy, the action is dropped.
        /// </summary>
        public void SafeInvoke(Action<T> action)
        {
            if(InvokeOnExist(action)) return;
            if (HasDestroyed) return;
            if (IsSpawning) return;
            // The callback passes the stored instance, the T kept by OnSpawnComplete, rather than
            // the raw GameObject o.
            DoInstantiate().OnSuccess(o =>
            {
                action(instance);
            });
        }

        /// <summary>
        /// Returns true only when this call started a new instantiation. When an instance exists or
        /// a load is pending, it returns false and onInstantiated is never called, unlike
        /// SafeInvoke.
        /// </summary>
        public bool InstantiateIfNot(Action<T> onInstantiated)
        {
            if (instance)
            {
                return false;
            }

            if (IsSpawning)
            {
                return false;
            }

            DoInstantiate().OnSuccess(o =>
            {
                onInstantiated?.Invoke(instance);
            });
            return true;
        }
        
        /// <summary>
        /// An existing instance yields a default handle whose IsValid is false. A pending load
        /// returns its own handle, so repeated calls never start a second load.
        /// </summary>
        public AsyncOperationHandle<GameObject> Instantiate(Transform parent = null, bool stayWorldPos = false)
        {
            if (instance)
            {
                return new AsyncOperationHandle<GameObject>();
            }

            if (IsSpawning && handle.IsValid())
            {
                return handle;
            }
            
            return DoInstantiate(parent, stayWorldPos);
        }

        /// <summary>
        /// Spawning is set before the operation completes, so calls made in between see IsSpawning.
        /// For component types, the result is the T component found on the spawned GameObject.
        /// </summary>
        protected virtual AsyncOperationHandle<GameObject> InstantiateInternal(AsyncOperationHandle<GameObject> h)
        {
            status = SpawnStatus.Spawning;
            handle = h.OnSuccess(o =>
            {
                OnSpawnComplete(o.GetComponent<T>());
            });
            return handle;
        }
        /// <summary>
        /// The handle is preferred for release. Without a valid handle, GameObject instances go to
        /// ReleaseInstance and other assets go to Release&lt;T&gt;. Both fields are then cleared so
        /// a second call releases nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            if (handle.IsValid())
            {
                Addressables.ReleaseInstance(handle);
            }
            else if (instance)
            {
                var itemGameObject = instance as GameObject;
                if (itemGameObject)
                {
                    Addressables.ReleaseInstance(itemGameObject);
                }
                else
                {
                    Addressables.Release<T>(instance);
                }
            }
            instance = default;
            handle = new AsyncOperationHandle<GameObject>();
        }
    }
    
    [Serializable]
    public class AsyncAddressT<T> : AsyncObjectT<T> where T:UnityEngine.Component
    {
        public string address;
        
        
        public AsyncAddressT(string address)
        {
            this.address = address;
        }
        
        protected override AsyncOperationHandle<GameObject> DoInstantiate(Transform parent = null, bool stayWorldPos = false)
        {
            var h = Addressables.InstantiateAsync(address, parent, stayWorldPos);
            Session.AddToSession(h);
            return InstantiateInternal(h);
        }
    }


    [Serializable]
    public abstract class AsyncBaseGameObject : AsyncObjectT<GameObject>
    {
        /// <summary>
        /// T is GameObject here, so the spawned object goes straight to OnSpawnComplete with no
        /// GetComponent lookup.
        /// </summary>
        protected override AsyncOperationHandle<GameObject> InstantiateInternal(AsyncOperationHandle<GameObject> h)
        {
            status = SpawnStatus.Spawning;
             handle = h.OnSuccess(OnSpawnComplete);
            return handle;
        }
        
        protected override void OnDestroy()
        {
            if (handle.IsValid())
            {
                Addressables.ReleaseInstance(handle);
            }
            else if (instance)
            {
                Addressables.ReleaseInstance(instance);
            }
            
            instance = null;
            handle = new AsyncOperationHandle<GameObject>();
        }
    }
    
    [Serializable]
    public class AsyncGameObject: AsyncBaseGameObject
    {
        public AssetReferenceGameObject asset;

        /// <summary>
        /// When no asset key is set, DoInstantiate returns a default handle and leaves the status
        /// unchanged.
        /// </summary>
        public bool IsValid => asset.RuntimeKeyIsValid();
        
        protected override AsyncOperationHandle<GameObject> DoInstantiate(Transform parent = null, bool stayWorldPos = false)
        {
            if (!IsValid)
            {
                return new AsyncOperationHandle<GameObject>();
            }
            
            var h = asset.InstantiateAsync(parent, stayWorldPos);
            Session.AddToSession(h);
            return InstantiateInternal(h);
        }
    }
    
    
    [Serializable]
    public class AsyncAddressGameObject : AsyncBaseGameObject
    {
        public string address;
        
        public AsyncAddressGameObject(string address)
        {
            this.address = address;
        }
        
        protected override AsyncOperationHandle<GameObject> DoInstantiate(Transform parent = null, bool stayWorldPos = false)
        {
            var h = Addressables.InstantiateAsync(address, parent, stayWorldPos);
            Session.AddToSession(h);
            return InstantiateInternal(h);
        }
    }
    
    /// <summary>
    /// Status moves None, Spawning, Spawned, Destroyed; AfterSpawn relies on that enum
    /// ordering.
    /// </summary>
    public class AsyncSpawnObject<T> where T : UnityEngine.Object
    {
        [NonSerialized]
        public T instance;
        protected SpawnStatus status;
        /// <summary>
        /// Holds callbacks added by InvokeOnExist during a spawn. They are called with the result
        /// when it arrives, or cleared if the object was destroyed meanwhile.
        /// </summary>
        private readonly SimpleAction<T> _onSpawnComplete = new SimpleAction<T>();
        protected bool IsSpawning => status == SpawnStatus.Spawning;

        protected bool HasDestroyed => status == SpawnStatus.Destroyed;

        /// <summary>
        /// Destroyed also counts as after spawn, so this stays true once Destroy has run.
        /// </summary>
        public bool AfterSpawn => status >= SpawnStatus.Spawned;
        /// <summary>
        /// If the object was destroyed mid-load, the result is placed in instance only long enough
        /// for the subclass OnDestroy to release it.
        /// </summary>
        public void OnSpawnComplete(T result)
        {
            if (HasDestroyed)
            {
                if (result)
                {
                    instance = result;
                    OnDestroy();
                    instance = default;
                }
                _onSpawnComplete.Clear();
                return;
            }

            instance = result;
            status = SpawnStatus.Spawned;
            _onSpawnComplete.Call(result);
        }

        /// <summary>
        /// True only when the action ran immediately. A queued action also returns false, so
        /// callers must check IsSpawning before starting another spawn.
        /// </summary>
        public bool InvokeOnExist(Action<T> action)
        {
            if (HasDestroyed)
            {
                return false;
            }
            
            if (IsSpawning)
            {
                _onSpawnComplete.AddEphemeral(action);
                return false;
            }

            if (instance)
            {
                action?.Invoke(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only succeeds from None, so a spawn can be claimed once.
        /// </summary>
        public bool StartSpawn()
        {
            if (status != SpawnStatus.None)
            {
                return false;
            }

            status = SpawnStatus.Spawning;
            return true;
        }
        /// <summary>
        /// Calling this a second time throws. The status is set to Destroyed before release, so a
        /// load still in flight is released in OnSpawnComplete instead of here.
        /// </summary>
        public void Destroy()
        {
            if (status == SpawnStatus.Destroyed)
            {
                throw new Exception($"Can't destroy twice: {instance}");
            }
            
            status = SpawnStatus.Destroyed;
            
            if (instance)
            {
                OnDestroy();
                instance = default;
            }
        }

        protected virtual void OnDestroy() { }
        
        /// <summary>
        /// This is true only while instance is a live Unity object; a null wrapper throws
        /// NullReferenceException instead of returning false.
        /// </summary>
        public static implicit operator bool(AsyncSpawnObject<T> target)
        {
            return target.instance;
        }
    }
    
}
