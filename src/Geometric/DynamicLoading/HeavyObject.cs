using UnityEngine;

namespace Geometric.DynamicLoading
{
    /// <summary>
    /// The MonoBehaviour class of this component is tagged with the RemoveForBuild attribute and, when the application is built,
    /// any HeavyObject components will be removed from the build.
    /// </summary>
    [RemoveForBuild]
    public class HeavyObject : MonoBehaviour
    {
        /// <summary>
        /// This component is removed from builds, so runtime code never finds it there.
        /// </summary>
        public int AddedWeight;
    }
}
