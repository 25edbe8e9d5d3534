/*
 * Turns an AssetReference to a prefab into loads and instantiations that resolve to a TComponent
 * on the resulting GameObject. Each async method starts the base GameObject operation and chains
 * GameObjectReady. That step reads the component and wraps it in a completed operation.
 * ReleaseInstance undoes both the instance and the chained handle.
 */
using System;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;
namespace GameCode
{
    public class ComponentReference<TComponent> : AssetReference where TComponent : Component {
        public ComponentReference(string guid) : base(guid) {
        }
        /// <summary>
        /// 实例化
        /// </summary>
        public AsyncOperationHandle<TComponent> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var op1 = base.InstantiateAsync(position, rotation, parent);
            return Addressables.ResourceManager.CreateChainOperation(op1, GameObjectReady);
        }

        public AsyncOperationHandle<TComponent> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            var op1 = base.InstantiateAsync(parent, instantiateInWorldSpace);
            return Addressables.ResourceManager.CreateChainOperation(op1, GameObjectReady);
        }
        /// <summary>
        /// 加载资源
        /// </summary>
        public AsyncOperationHandle<TComponent> LoadAssetAsync()
        {
            var op1 = base.LoadAssetAsync<GameObject>();
            return Addressables.ResourceManager.CreateChainOperation(op1, GameObjectReady);
        }
        private AsyncOperationHandle<TComponent> GameObjectReady(AsyncOperationHandle<GameObject> arg)
        {
            // GetComponent gives null when the object lacks TComponent, and that null becomes the
            // operation's result.
            var comp = arg.Result.GetComponent<TComponent>();
            return Addressables.ResourceManager.CreateCompletedOperation(comp, string.Empty);
        }
        public override bool ValidateAsset(Object obj)
        {
            var go = obj as GameObject;
            // Accepts only GameObjects that carry TComponent; string paths are always rejected by
            // the override below.
            return go != null && go.GetComponent<TComponent>() != null;
        }
        public override bool ValidateAsset(string path)
        {
            return false;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void ReleaseInstance(AsyncOperationHandle<TComponent> op)
        {
            // Frees the instance through Addressables only when the result still refers to a
            // component, then releases the chained handle.
            if (op.Result as Component!=null)
            {
                Addressables.ReleaseInstance((op.Result as Component).gameObject);
            }
            Addressables.Release<TComponent>(op);
        }
    }
}
