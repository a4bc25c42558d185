using System;
using UnityEngine;

namespace Geometric.DynamicLoading
{
    /// <summary>
    /// Serializable so that Unity stores these fields inside the DynamicLoadingSettingsContainer
    /// asset and edits them in its inspector.
    /// </summary>
    [Serializable]
    public class DynamicLoadingSettings
    {
        /// <summary>
        /// Enables the system globally.
        /// </summary>
        [Tooltip("Enables the system globally.")]
        public bool EnableDynamicLoadingSystem = true;
        
        /// <summary>
        /// Loads resources instead of addressables for debugging
        /// </summary>
        [Tooltip("Should use addressables or resources?")]
        public bool UseAddressables = true;
        
        /// <summary>
        /// How much time per frame is reserved to prefab instantiation.
        /// </summary>
        [Min(1f)]
        [Tooltip("If instantiation of prefabs takes longer than this value, the next prefab instantiation will be pushed to the next frame.")]
        public float TimeSliceThresholdMS = 4.0f;
        
        /// <summary>
        /// Do we only load scenes, but never unload them? Or vice-versa? Or are all operations allowed?
        /// </summary>
        [Tooltip("Do we only load scenes, but never unload them? Or vice-versa? Or are all operations allowed?")]
        public DynamicLoadingOperationMode OperationMode = DynamicLoadingOperationMode.LoadAndUnload;

        [Tooltip("Should worlds be loaded based on player progress?")]
        public bool EnableProgressiveWorldLoading = true;
            
        /// <summary>
        /// Only LoadAndUnload and LoadOnly allow loading, and only LoadAndUnload and UnloadOnly
        /// allow unloading, so each single-direction mode blocks the other direction.
        /// </summary>
        public bool IsLoadable()   => OperationMode == DynamicLoadingOperationMode.LoadAndUnload || OperationMode == DynamicLoadingOperationMode.LoadOnly;
        public bool IsUnloadable() => OperationMode == DynamicLoadingOperationMode.LoadAndUnload || OperationMode == DynamicLoadingOperationMode.UnloadOnly;
        
        [Header("Debugging")]
        /// <summary>
        /// Should we analyse the instantiated prefabs for issues in runtime?
        /// </summary>
        [Tooltip("Should we analyse the instantiated prefabs for issues in runtime?")]
        public bool                   ReportPrefabIssuesInRuntime = true;
        [Tooltip("Should we gather time stats of the loading operations?")]
        public bool                   GatherStats = true;
        [Tooltip("Print stats to the console when we unload a scene?")]
        public bool                   PrintStatsOnUnload;
        [Tooltip("Editor-only. Turn this on to simulate dynamic loading by activating / deactivating parts, instead of instantiating / destroying.")]
        [SerializeField] private bool _debugMode = true;
        [Tooltip("Editor-only. Adds a simulated delay on every request.")]
        [SerializeField] private float _simulatedDelayMS = 0.0f;
        
        public ScenePartPrefabChecks EditorPrefabChecks;
        /// <summary>
        /// This is true only if every flag in check is set, so a check combining two flags needs
        /// both. A check of zero is always true.
        /// </summary>
        public bool ShouldPerformCheck(ScenePartPrefabChecks check) => (EditorPrefabChecks & check) == check;
        public bool IsInDebugMode => false;
        public float SimulatedDelay => 0;
    }
}
