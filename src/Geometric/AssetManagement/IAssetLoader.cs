/*
 * Callbacks that tell an asset loader a request succeeded or failed, plus a clear operation.
 */
using Geometric.DynamicLoading;

namespace Geometric.AssetManagement
{
    public interface IAssetLoader
    { 
        void OnAssetLoadSucceeded(AssetRequest request);
        void OnAssetLoadFailed(AssetRequest request);
        void Clear();
    }
}
