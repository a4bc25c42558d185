namespace Geometric.DynamicLoading
{ 
    // Used primarily to add additional levels of control to the dev/debug process.
    public enum DynamicLoadingOperationMode
    { 
        /// <summary>
        /// The modes choose whether dynamic loading loads content, unloads it, or does both.
        /// </summary>
        Default,
        LoadAndUnload,
        LoadOnly,
        UnloadOnly
    }
}
