// Stand-in for Unity's ResourceManagement: ResourceManager (chain and completed operations), resource locations and locators, SceneInstance.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        /// <summary>
        /// When the dependency finishes (succeeded or failed), calls the callback with it and completes with the
        /// operation that the callback returns. An exception from the callback fails the chain. Releasing the
        /// chain releases both operations.
        /// </summary>
        public AsyncOperationHandle<TObject> CreateChainOperation<TObject, TObjectDependency>(
            AsyncOperationHandle<TObjectDependency> dependentOp,
            Func<AsyncOperationHandle<TObjectDependency>, AsyncOperationHandle<TObject>> callback)
        {
            Operation chain = null;
            AsyncOperationHandle<TObject> wrapped = default;
            var called = false;

            void Call()
            {
                if (called) return;
                called = true;
                try
                {
                    wrapped = callback(dependentOp);
                }
                catch (Exception e)
                {
                    chain.Complete(null, e);
                    return;
                }
                if (!wrapped.IsValid())
                {
                    chain.Complete(null, new Exception("ChainOperation of Type: " + typeof(TObject) + " failed because the callback returned an invalid operation handle."));
                    return;
                }
                wrapped.m_Operation.OnCompleted(null, w => chain.Complete(w.m_Result, w.m_Exception, false));
            }

            chain = Operation.Pending(() =>
            {
                if (dependentOp.IsValid()) dependentOp.m_Operation.WaitForCompletion();
                Call();
                if (wrapped.IsValid()) wrapped.m_Operation.WaitForCompletion();
            });
            chain.m_OnRelease = () =>
            {
                if (wrapped.IsValid()) wrapped.m_Operation.Release();
                if (dependentOp.IsValid()) dependentOp.m_Operation.Release();
            };
            if (dependentOp.IsValid()) dependentOp.m_Operation.OnCompleted(null, _ => Call());
            else Call();
            return new AsyncOperationHandle<TObject>(chain);
        }

        /// <summary>An operation that is done already: succeeded, or failed when errorMsg is not empty.</summary>
        public AsyncOperationHandle<TObject> CreateCompletedOperation<TObject>(TObject result, string errorMsg)
        {
            var exception = string.IsNullOrEmpty(errorMsg) ? null : new Exception(errorMsg);
            return new AsyncOperationHandle<TObject>(Operation.Completed(result, exception));
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }

        Type ResourceType { get; }
    }

    /// <summary>The location of one address.</summary>
    internal sealed class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string primaryKey, Type resourceType)
        {
            PrimaryKey = primaryKey;
            ResourceType = resourceType;
        }

        public string PrimaryKey { get; }

        public Type ResourceType { get; }

        public override string ToString() => PrimaryKey;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal SceneInstance(Scene scene) => Scene = scene;

        public Scene Scene { get; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }

    /// <summary>The one locator here: no catalogue, so it lists no keys.</summary>
    internal sealed class ResourceLocator : IResourceLocator
    {
        public IEnumerable<object> Keys => Array.Empty<object>();
    }
}
