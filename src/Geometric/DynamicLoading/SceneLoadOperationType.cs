namespace Geometric.DynamicLoading
{
    /// <summary>
    /// Labels the kind of step in a scene load, with Default meaning none is set.
    /// </summary>
    public enum SceneLoadOperationType
    { 
        Default,
        
        // These two correspond to the two Unity asset loading APIs
        ResourceLoadAsync,
        ResourceRequestGetAsset,
        InstantiateObjects,
        DestroyObjects,
        AddressablesRelease,
    }
}
