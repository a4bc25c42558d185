/*
 * A shared state machine for loading one asset by address and telling every interested loader the
 * result. Status moves from Default to InProgress when StartRequest runs. It then becomes
 * Completed or Failed when a subclass calls TriggerSuccess or TriggerFailure, which notify all
 * clients, and Release resets it to Default. Loaders join with LoadAsset or LoadAssetImmediately
 * and leave with RemoveClient, and the last one to leave hands the request to AssetManager for
 * release. Subclasses do the actual loading in StartRequest and the Internal hooks;
 * ResourcesAssetRequest uses Resources.LoadAsync and Resources.Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Geometric.AssetManagement
{
    public class AssetRequest
    {
        public AssetRequestStatus Status { get; private set; }
        public string Address;
        public UnityEngine.Object Asset;
        /// <summary>
        /// A loader added twice is listed twice and is notified once per entry.
        /// </summary>
        private List<IAssetLoader> _clients = new List<IAssetLoader>();

        public virtual void StartRequest()
        {
            Status = AssetRequestStatus.InProgress;
        }

        public void LoadAsset(IAssetLoader loader)
        {
            // A client added after completion is notified at once, and only that client.
            _clients.Add(loader);
            if (Status == AssetRequestStatus.Default)
            {
                StartRequest();
            }
            else if (IsDone())
            {
                NotifyClients(loader);
            }
        }

        public void ForceEndPendingRequest()
        {
            // A request that was never started has nothing to end and notifies no one.
            if (Status == AssetRequestStatus.Default)
            {
                return;
            }
            if (IsDone())
            {
                // If the request has already finished, every client hears the result again, not
                // only the caller.
                NotifyClients();
                return;
            }
            InternalForceEnd();
        }

        public void LoadAssetImmediately(IAssetLoader loader)
        {
            _clients.Add(loader);
            // A finished request answers only the joining loader; otherwise the subclass loads at
            // once, and then all clients are notified.
            if (IsDone())
            {
                NotifyClients(loader);
                return;
            }
            InternalLoadImmediately();
            NotifyClients();
        }

        public bool IsDone()
        {
            return Status == AssetRequestStatus.Completed || Status == AssetRequestStatus.Failed;
        }

        public void RemoveClient(IAssetLoader loader)
        {
            _clients.Remove(loader);

            // With no clients left, AssetManager drops the request from its cache and calls
            // Release, which clears its address, asset and status.
            if (_clients.Count == 0)
            {
                // asset is ready to unload 
                var assetManager = AssetManager.Instance;
                assetManager.ReleaseRequest(Address);
            }
        }

        private void NotifyClients(IAssetLoader onlyClient = null)
        {
            foreach (IAssetLoader client in _clients)
            {
                // With onlyClient set, only that loader is called back; a request that is still
                // InProgress calls no one.
                if (onlyClient != null && client != onlyClient)
                {
                    continue;
                }
                if (Status == AssetRequestStatus.Completed)
                {
                    client.OnAssetLoadSucceeded(this);
                }
                else if (Status == AssetRequestStatus.Failed)
                {
                    client.OnAssetLoadFailed(this);
                }
            }
        }

        protected virtual void TriggerSuccess()
        {
            Status = AssetRequestStatus.Completed;
            NotifyClients();
        }

        protected virtual void TriggerFailure()
        {
            Status = AssetRequestStatus.Failed;
            NotifyClients();
        }

        public void Release()
        {
            // The subclass hook runs first, while Address and Asset still hold their values.
            InternalRelease();

            // clear references for deletion
            Address = "";
            Asset = null;
            Status = AssetRequestStatus.Default;
        }
        
        protected virtual void InternalRelease() { }

        protected virtual void InternalLoadImmediately() { }

        protected virtual void InternalForceEnd() { }
    }

    public abstract class AssetRequest<T> : AssetRequest where T : UnityEngine.Object
    {
    }

    public class ResourcesAssetRequest<T> : AssetRequest<T> where T: UnityEngine.Object
    {
        private ResourceRequest _resourceRequest;
        
        public override void StartRequest()
        {
            base.StartRequest();
            _resourceRequest = Resources.LoadAsync<T>(Address);
            _resourceRequest.completed += HandleRequestCompleted;
        }

        protected override void InternalLoadImmediately()
        {
            base.InternalLoadImmediately();
            // A missing asset is reported as a failure.
            Asset = Resources.Load(Address);
            if (Asset == null) TriggerFailure(); else TriggerSuccess();
        }

        protected override void InternalForceEnd()
        {
            base.InternalForceEnd();
            // Reading the asset finishes the load at once.
            _resourceRequest.completed -= HandleRequestCompleted;
            // Unsubscribing first stops the normal completion event from reporting the same result
            // a second time.
            HandleRequestCompleted(_resourceRequest);
        }

        private void HandleRequestCompleted(AsyncOperation operation)
        {
            // Ignores any operation other than the current ResourceRequest.
            if (operation != _resourceRequest)
            {
                // not for us
                return;
            }
            Asset = _resourceRequest.asset;
            if (Asset == null) TriggerFailure(); else TriggerSuccess();
        }
    }
}
