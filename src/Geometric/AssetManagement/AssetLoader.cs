/*
 * Loads a single asset by address and reports it through the OnSuccess and OnFailure events. The
 * loader gets a request from its subclass, and that request may be shared through AssetManager. It
 * registers itself as a client, so the request calls back OnAssetLoadSucceeded or
 * OnAssetLoadFailed, and the loader records the outcome in Status. The Resources and Addressables
 * subclasses only choose which kind of request AssetManager supplies.
 */
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Geometric.AssetManagement
{
    public abstract class AssetLoader<T> : IAssetLoader where T : UnityEngine.Object
    {
        protected AssetRequest<T> _request;
        public AssetRequestStatus Status { get; private set; }

        public event Action OnFailure;
        public event Action<T> OnSuccess;

        protected abstract AssetRequest<T> GetRequestFor(string address);

        public virtual void LoadAsset(string address)
        {
            Status = AssetRequestStatus.InProgress;
            _request = GetRequestFor(address);
            // Joining as a client starts the request if it is new, or calls back at once if it has
            // already finished, so the events may fire before LoadAsset returns.
            _request.LoadAsset(this);
        }

        public T GetAsset()
        {
            return _request.Asset as T;
        }

        protected virtual void TriggerSuccess(T result)
        {
            OnSuccess?.Invoke(result);
        }

        protected virtual void TriggerFailure()
        {
            OnFailure?.Invoke();
        }

        public virtual void OnAssetLoadSucceeded(AssetRequest request)
        {
            Status = AssetRequestStatus.Completed;
            TriggerSuccess(request.Asset as T);
        }

        public virtual void OnAssetLoadFailed(AssetRequest request)
        {
            Status = AssetRequestStatus.Failed;
            TriggerFailure();
        }

        public virtual void Clear()
        {
            // If this loader was the last client, removing it makes the request release itself
            // through AssetManager.
            _request?.RemoveClient(this);

            Status = AssetRequestStatus.Default;
        }
    }

    public class ResourcesAssetLoader<T> : AssetLoader<T> where T : UnityEngine.Object
    {
        protected override AssetRequest<T> GetRequestFor(string address)
        {
            return AssetManager.Instance.GetResourcesRequest<T>(address);
        }
    }

    public class AddressablesAssetLoader<T> : AssetLoader<T> where T : UnityEngine.Object
    {
        protected override AssetRequest<T> GetRequestFor(string address)
        {
            return AssetManager.Instance.GetAddressableRequest<T>(address);
        }
    }
}
