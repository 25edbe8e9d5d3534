// Stand-in for Unity's AssetReference and AssetReferenceGameObject (a serialized key that loads or instantiates through Addressables).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID;

        public AssetReference() { }

        public AssetReference(string guid) => m_AssetGUID = guid;

        public virtual object RuntimeKey => m_AssetGUID ?? string.Empty;

        /// <summary>The key is a GUID (the catalogue's id of an asset).</summary>
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(RuntimeKey.ToString(), out _);

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
            => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public virtual bool ValidateAsset(Object obj) => true;

        public virtual bool ValidateAsset(string path) => true;

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    /// <summary>
    /// This stub derives straight from AssetReference, so ValidateAsset accepts any object or path,
    /// unlike Unity, whose AssetReferenceGameObject accepts only GameObject assets.
    /// </summary>
    [Serializable]
    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
