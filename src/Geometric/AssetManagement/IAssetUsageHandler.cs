/*
 * Callback that notifies an asset user that its asset was unloaded.
 */
namespace Geometric.AssetManagement
{
    public interface IAssetUsageHandler
    {
        void OnAssetUnloaded();
    }
}
