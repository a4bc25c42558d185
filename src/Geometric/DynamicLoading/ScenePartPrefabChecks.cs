using System;

namespace Geometric.DynamicLoading
{
    /// <summary>
    /// These are bit flags, so several checks can be combined in one value, and each new member
    /// needs its own unused bit.
    /// </summary>
    [Flags]
    public enum ScenePartPrefabChecks
    { 
        // Check for playground elements, such as gizmos or collider/mesh renderer pairs in unified blocks.
        PlaygroundPrimitives = 1 << 0,
        
        // Check for multiple guid components on prefabs, this can mess the system up.
        DoubleGuidComponents = 1 << 1,
        
        // Check if prefabs have any Cloakify components, those can be removed in master prefabs.
        Cloakify = 1 << 2,
        
        // Check for no culling objects as well, this is bad for LOD stuff.
        CullingObjects = 1 << 3, 
    }
}
