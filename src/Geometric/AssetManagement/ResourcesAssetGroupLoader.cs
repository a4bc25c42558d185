/*
 * A group loader whose requests are shared Resources requests from AssetManager, one per address.
 */
using UnityEngine;

namespace Geometric.AssetManagement
{
    public class ResourcesAssetGroupLoader<T> : AssetGroupLoader<T> where T: UnityEngine.Object
    {
        protected override AssetRequest<T> GetRequestFor(string address)
        {
            return AssetManager.Instance.GetResourcesRequest<T>(address);
        }
    }
}
