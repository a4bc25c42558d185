/*
 * Serves the dynamic loading settings from a ScriptableObject asset that is loaded from Resources
 * once and then kept in a static field for later calls.
 */
using UnityEngine;

namespace Geometric.DynamicLoading
{
    [CreateAssetMenu(menuName = "Dynamic Loading/Settings", fileName = "DynamicLoadingSettings.asset")]
    public class DynamicLoadingSettingsContainer : ScriptableObject
    {
        public const string AssetPath = "Assets/Resources/DynamicLoadingSettings.asset";
        
        public DynamicLoadingSettings Settings;
        
        private static DynamicLoadingSettingsContainer _cachedContainer;

        public static DynamicLoadingSettings Load()
        {
            if(_cachedContainer)
                return _cachedContainer.Settings;
            
            // Resources.Load looks up the asset by the name DynamicLoadingSettings under a
            // Resources folder, which matches the file name in AssetPath.
            _cachedContainer = Resources.Load<DynamicLoadingSettingsContainer>("DynamicLoadingSettings");
            return _cachedContainer.Settings;
        }
    }
}
