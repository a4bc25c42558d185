/*
 * A group loader whose requests are shared Addressables requests from AssetManager, one per
 * address.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Geometric.AssetManagement
{
    public class AddressablesAssetGroupLoader<T> : AssetGroupLoader<T> where T : UnityEngine.Object
    {
        protected override AssetRequest<T> GetRequestFor(string address)
        {
            return AssetManager.Instance.GetAddressableRequest<T>(address);
        }
    }
}
