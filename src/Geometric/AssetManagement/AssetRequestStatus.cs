/*
 * Lifecycle states of an asset request, from default through completion or failure.
 */
namespace Geometric.AssetManagement
{
    public enum AssetRequestStatus
    { 
        Default,
        InProgress,   
        Completed,
        Failed,
    }
}
