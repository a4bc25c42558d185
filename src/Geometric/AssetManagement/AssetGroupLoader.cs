using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Geometric.AssetManagement
{
    /// <summary>
    /// Loads a set of addresses through shared requests and raises OnDone once every one has
    /// succeeded or failed.
    /// </summary>
    public abstract class AssetGroupLoader<T> : IAssetLoader where T : UnityEngine.Object
    {
        protected abstract AssetRequest<T> GetRequestFor(string address);

        public AssetRequestStatus Status { get; private set; }
        public event Action OnDone;
        public event Action<string> OnSingleSuccess;
        public event Action<string> OnSingleFailure;

        /// <summary>
        /// Each request adds this loader as a client; requests that were already done notify it at
        /// once, and OnDone is raised once.
        /// </summary>
        public void LoadAll()
        {
            Status = AssetRequestStatus.InProgress;
            // request all assets!
            foreach (var addressAssetPair in _requests)
            {
                addressAssetPair.Value.LoadAsset(this);
            }
        }

        public void LoadAllImmediately()
        {
            Status = AssetRequestStatus.InProgress;
            foreach (var kvp in _requests)
            {
                kvp.Value.LoadAssetImmediately(this);
                // A failed request drops this loader as a client, which releases it if no other
                // loader uses it.
                if (kvp.Value.Status == AssetRequestStatus.Failed)
                {
                    // we failed, thus no longer a valid client
                    kvp.Value.RemoveClient(this);
                }
            }

            // The last notification may already have completed the group and raised OnDone.
            Complete();
        }

        /// <summary>
        /// Starts at most one not-yet-started request per call; returns false once none are left.
        /// </summary>
        public bool LoadNext()
        {
            foreach (var addressAssetPair in _requests)
            {
                if (addressAssetPair.Value.Status == AssetRequestStatus.Default)
                {
                    Status = AssetRequestStatus.InProgress;
                    addressAssetPair.Value.LoadAsset(this);
                    return true;
                }
            }

            return false;
        }

        public void ForceEndAllRequests()
        {
            foreach (KeyValuePair<string,AssetRequest<T>> addressToAssetPair in _requests)
            {
                addressToAssetPair.Value.ForceEndPendingRequest();
                if (addressToAssetPair.Value.Status == AssetRequestStatus.Failed)
                {
                    // we failed, thus no longer a valid client
                    addressToAssetPair.Value.RemoveClient(this);
                }
            }

            // Ending the requests may already have completed the group and raised OnDone.
            Complete();
        }

        /// <summary>
        /// Detaching from every request lets the manager release those that no other loader still
        /// holds.
        /// </summary>
        public virtual void Clear()
        {
            if (_requests != null)
            {
                foreach (KeyValuePair<string,AssetRequest<T>> addressToAssetPair in _requests)
                {
                    // removing client from above assets
                    addressToAssetPair.Value.RemoveClient(this);
                }
            
                _requests.Clear();
            }

            // reset state!
            Status = AssetRequestStatus.Default;
        }

        public void RegisterAsset(string address)
        {
            // Re-registering an address replaces the entry without removing this loader from the
            // old request's clients.
            _requests[address] = GetRequestFor(address);
        }

        public bool IsAssetRegistered(string address)
        {
            if (_requests == null || string.IsNullOrEmpty(address))
            {
                return false;
            }
            
            return _requests.ContainsKey(address);
        }

        public T GetAsset(string address)
        {
            return _requests[address].Asset as T;
        }

        public int CountPendingRequests()
        {
            int pendingCount = 0;
            foreach (KeyValuePair<string,AssetRequest<T>> addressAssetPair in _requests)
            {
                if (!addressAssetPair.Value.IsDone())
                {
                    pendingCount += 1;
                }
            }

            return pendingCount;
        }

        public AssetRequestStatus GetStatus(string address)
        {
            return _requests[address].Status;
        }

        private void CheckCompleted()
        {
            bool completed = true;
            foreach (KeyValuePair<string,AssetRequest<T>> addressAssetPair in _requests)
            {
                // Completion counts failures as finished, so OnDone does not mean every asset is
                // present.
                completed &= addressAssetPair.Value.Status == AssetRequestStatus.Completed || addressAssetPair.Value.Status == AssetRequestStatus.Failed;
            }

            if (completed)
            {
                Complete();
            }
        }

        private void Complete()
        {
            // A group already completed does not raise OnDone again.
            if (Status == AssetRequestStatus.Completed) return;
            Status = AssetRequestStatus.Completed;
            OnDone?.Invoke();
        }

        public void OnAssetLoadFailed(AssetRequest request)
        {
            OnSingleFailure?.Invoke(request.Address);
            CheckCompleted();
        }

        public void OnAssetLoadSucceeded(AssetRequest request)
        {
            OnSingleSuccess?.Invoke(request.Address);
            CheckCompleted();
        }

        // Made at once, so a group with nothing registered loads nothing and counts as done.
        private Dictionary<string, AssetRequest<T>> _requests = new Dictionary<string, AssetRequest<T>>();
    }
}
