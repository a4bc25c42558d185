/*
 * A lazily created singleton that shares one asset request per address and tracks which clients
 * use which loaded assets. Loaders ask it for Resources or Addressables requests. The first call
 * for an address creates and caches the request, and later calls return the cached one. A request
 * calls ReleaseRequest when its last client leaves. A separate usage map, keyed by instance ID,
 * records the clients of each asset, and removing a usage unloads the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Geometric.AssetManagement
{
    public class AssetManager
    {
        private static AssetManager _instance;
        public static AssetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssetManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Addressables requests read this when they start; above zero, each completion waits this
        /// many milliseconds.
        /// </summary>
        public float SimulatedDelay;

        private Dictionary<string,AssetRequest> _requests = new Dictionary<string, AssetRequest>(30);
        private Dictionary<int, List<object>> _unloadableAssetsUsageMap = new Dictionary<int, List<object>>();

        public AddressablesAssetRequest<T> GetAddressableRequest<T>(string address) where T : UnityEngine.Object
        {
            if (_requests.TryGetValue(address, out AssetRequest request))
            {
                // The cached request is cast with as, so if the address was first requested as the
                // other request kind or another asset type, this returns null.
                return request as AddressablesAssetRequest<T>;
            }

            var newAssetRequest = new AddressablesAssetRequest<T>();
            newAssetRequest.Address = address;
            _requests[address] = newAssetRequest;
            return newAssetRequest;
        }

        public void RegisterAssetUsage(UnityEngine.Object assetObject, object client)
        {
            if (assetObject == null)
            {
                return;
            }

            // Usage is keyed by instance ID; a client added twice appears twice, because Remove
            // takes out only one entry at a time.
            int assetId = assetObject.GetInstanceID();
            if (!_unloadableAssetsUsageMap.TryGetValue(assetId, out List<object> clients))
            {
                clients = new List<object>();
                _unloadableAssetsUsageMap[assetId] = clients;
            }
            clients.Add(client);
        }

        public void RemoveAssetUsage(Object assetObject, object client)
        {
            if (assetObject == null)
            {
                return;
            }
            
            int assetId = assetObject.GetInstanceID();
            if (!_unloadableAssetsUsageMap.TryGetValue(assetId, out List<object> clients))
            {
                return;
            }
            clients.Remove(client);
            // An asset with no users left is no longer tracked.
            if (clients.Count == 0) _unloadableAssetsUsageMap.Remove(assetId);
            
            // actually unload asset
            Resources.UnloadAsset(assetObject);
            // The remaining clients that implement IAssetUsageHandler are told that the asset was
            // unloaded; if the list emptied above, no one is told.
            foreach (object clientLoader in clients)
            {
                if (clientLoader is IAssetUsageHandler usageHandler)
                {
                    usageHandler.OnAssetUnloaded();
                }
            }
        }

        public ResourcesAssetRequest<T> GetResourcesRequest<T>(string address) where T: UnityEngine.Object
        {
            if (_requests.TryGetValue(address, out AssetRequest request))
            {
                return request as ResourcesAssetRequest<T>;
            }

            var newAssetRequest = new ResourcesAssetRequest<T>();
            newAssetRequest.Address = address;
            _requests[address] = newAssetRequest;
            return newAssetRequest;
        }

        public void ReleaseRequest(string address)
        {
            if (!_requests.TryGetValue(address, out AssetRequest request))
            {
                return;
            }
            
            // Removing the entry before Release means a later request for the same address creates
            // a new request instead of getting this reset one.
            _requests.Remove(address);
            request.Release();
        }

        public Dictionary<string, AssetRequest> GetAllRequests()
        {
            return _requests;
        }
    }
}
