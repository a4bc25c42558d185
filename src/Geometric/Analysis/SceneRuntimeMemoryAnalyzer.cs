/*
 * Measures how memory changes around each scene load and writes the per-scene results to a CSV
 * report. Init subscribes to the SceneLoader pre- and post-load events and starts four memory
 * profiler recorders. The pre-load handler stores the current recorder values as a baseline. The
 * post-load handler then saves either the raw values or the change since that baseline into a
 * stats entry keyed by scene name. WriteReport runs the registered collectors over the root
 * objects of each scene that is still loaded, then writes one CSV line per scene. Cleanup undoes
 * Init by unsubscribing and disposing the recorders.
 */
using System.Collections.Generic;
using System.IO;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Geometric.Analysis
{
    public class SceneRuntimeMemoryAnalyzer
    {
        /// <summary>
        /// Relative file name; WriteReport places it under Application.persistentDataPath, and the
        /// StreamWriter constructor used there overwrites any earlier report.
        /// </summary>
        private const string ReportFilePath = "runtime_scene_report_csv.txt";
        
        /// <summary>
        /// Recorders are structs and stay invalid until Init starts them; each keeps only its
        /// latest sample, which is read through LastValue.
        /// </summary>
        private ProfilerRecorder _totalRecorder;
        private ProfilerRecorder _meshRecorder;
        private ProfilerRecorder _textureRecorder;
        private ProfilerRecorder _objectCountRecorder;
        
        /// <summary>
        /// Baselines set by the pre-load handler; only relative mode reads them.
        /// </summary>
        private long _lastRecordedTotalValue;
        private long _lastRecordedMeshValue;
        private long _lastRecordedTextureValue; 
        private long _lastRecordedObjectCountValue;
        
        /// <summary>
        /// Fixed at construction: true stores raw counter values, false stores the change since the
        /// pre-load baseline.
        /// </summary>
        private bool _absoluteValues;

        /// <summary>
        /// Each collector is called once for every root object of each analysed scene.
        /// </summary>
        private List<RuntimeMemoryCollector> _collectors = new List<RuntimeMemoryCollector>();
        /// <summary>
        /// One entry per scene name, so loading the same scene again reuses its entry and
        /// overwrites its startup stats.
        /// </summary>
        private Dictionary<string, SceneRuntimeMemoryStats> _memoryStats = new Dictionary<string, SceneRuntimeMemoryStats>();

        public SceneRuntimeMemoryAnalyzer(bool absoluteValues)
        {
            _absoluteValues = absoluteValues;
        }
        
        public void Init()
        {
            SceneLoader.PreLoadSceneAsync += HandlePreLoadSceneAsync;
            SceneLoader.PostLoadSceneAsync += HandlePostLoadSceneAsync;

            // Only the mesh recorder's validity is checked, on the basis that all four are started
            // together here.
            if (!_meshRecorder.Valid)
            {
                _totalRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "System Used Memory", 1, ProfilerRecorderOptions.Default);
                _meshRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Mesh Memory", 1, ProfilerRecorderOptions.Default);
                _textureRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Texture Memory", 1, ProfilerRecorderOptions.Default);
                _objectCountRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Object Count", 1, ProfilerRecorderOptions.Default);                
            }
            
            _collectors.Add(new MeshRuntimeMemoryCollector());
        }

        /// <summary>
        /// Unsubscribes before disposing, so no later load event reaches the handlers once the
        /// recorders are gone.
        /// </summary>
        public void Cleanup()
        {
            SceneLoader.PreLoadSceneAsync -= HandlePreLoadSceneAsync;
            SceneLoader.PostLoadSceneAsync -= HandlePostLoadSceneAsync;
            
            _totalRecorder.Dispose();
            _meshRecorder.Dispose();
            _textureRecorder.Dispose();
            _objectCountRecorder.Dispose();
        }

        private void HandlePreLoadSceneAsync(string sceneName, SceneLoader sceneLoader)
        {
            // The baseline is taken before every load, so each scene is measured against the memory
            // in use just before it started.
            if (_meshRecorder.Valid)
            { 
                _lastRecordedTotalValue = _totalRecorder.LastValue;
                _lastRecordedMeshValue = _meshRecorder.LastValue;
                _lastRecordedTextureValue = _textureRecorder.LastValue;
                _lastRecordedObjectCountValue = _objectCountRecorder.LastValue;
            }
        }

        private void HandlePostLoadSceneAsync(string sceneName, SceneLoader sceneLoader)
        {
            // The entry is created even when the recorders are invalid; in that case it keeps the
            // scene name but gets no startup values.
            if (!_memoryStats.TryGetValue(sceneName, out SceneRuntimeMemoryStats stats))
            { 
                stats = new SceneRuntimeMemoryStats() { SceneName = sceneName };   
                _memoryStats[sceneName] = stats;
            }
            
            if (_meshRecorder.Valid)
            { 
                // Absolute mode stores the raw counter values after the latest load, while relative
                // mode stores current minus baseline. Example: baseline 400 and current 520 gives 120.
                if (_absoluteValues)
                { 
                    stats.SetStat(SceneRuntimeStatType.StartupMemoryAdded, _totalRecorder.LastValue);
                    stats.SetStat(SceneRuntimeStatType.StartupMeshMemoryAdded, _meshRecorder.LastValue);
                    stats.SetStat(SceneRuntimeStatType.StartupTextureMemoryAdded, _textureRecorder.LastValue);
                    stats.SetStat(SceneRuntimeStatType.StartupObjectsAdded, _objectCountRecorder.LastValue);
                }
                else
                { 
                    stats.SetStat(SceneRuntimeStatType.StartupMemoryAdded, GetRelativeStats(_totalRecorder, _lastRecordedTotalValue));
                    stats.SetStat(SceneRuntimeStatType.StartupMeshMemoryAdded, GetRelativeStats(_meshRecorder, _lastRecordedMeshValue));
                    stats.SetStat(SceneRuntimeStatType.StartupTextureMemoryAdded, GetRelativeStats(_textureRecorder, _lastRecordedTextureValue));
                    stats.SetStat(SceneRuntimeStatType.StartupObjectsAdded, GetRelativeStats(_objectCountRecorder, _lastRecordedObjectCountValue));
                }
            }
        }
        
        /// <summary>
        /// Scenes that were loaded and later unloaded skip the collector pass and report only their
        /// startup stats.
        /// </summary>
        public void WriteReport()
        {
            foreach (var kvp in _memoryStats)
            { 
                // GetSceneByName gives a scene with isLoaded false when no loaded scene has that
                // name, so unloaded entries are skipped.
                if (SceneManager.GetSceneByName(kvp.Key).isLoaded)
                {
                    AnalyseSceneObjects(kvp.Key);
                }
            }
            
            using StreamWriter writer = new StreamWriter(Path.Combine(Application.persistentDataPath, ReportFilePath));
            // The header is "SceneName," followed by the SceneRuntimeStatType names in declaration
            // order, e.g. "SceneName,StartupMemoryAdded,...,MeshMemoryUsed".
            writer.WriteLine(GetCSVHeader());

            foreach (var kvp in _memoryStats)
            {
                writer.WriteLine(kvp.Value.ToCSVString());
            }
        }

        public void AnalyseSceneObjects(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);

            // Returns silently for a scene the post-load handler never recorded, so collectors
            // only fill existing entries.
            if (!_memoryStats.TryGetValue(sceneName, out SceneRuntimeMemoryStats stats))
            {
                return;
            }

            // Only root objects are passed; any walk into children is up to each collector.
            var rootGameObjects = scene.GetRootGameObjects();

            foreach (var gameObject in rootGameObjects)
            { 
                foreach (RuntimeMemoryCollector collector in _collectors)
                { 
                    collector.CollectStats(stats, gameObject);
                }
            }
        }

        /// <summary>
        /// The result can be negative when memory drops during a load, e.g. baseline 500 and
        /// current 450 gives -50.
        /// </summary>
        private long GetRelativeStats(ProfilerRecorder recorder, long lastStats)
        {
            return recorder.LastValue - lastStats;
        }

        private string GetCSVHeader()
        {
            string[] names = System.Enum.GetNames(typeof(SceneRuntimeStatType));
            return "SceneName," + string.Join(",", names);
        }

        /// <summary>
        /// Returns null when no entry exists for the scene name.
        /// </summary>
        public SceneRuntimeMemoryStats GetStats(string sceneName)
        {
            _memoryStats.TryGetValue(sceneName, out SceneRuntimeMemoryStats stats);
            return stats;
        }
    }

    /// <summary>
    /// The first four values are set by the post-load handler; MeshMemoryUsed is never set by this
    /// class.
    /// </summary>
    public enum SceneRuntimeStatType
    {
        StartupMemoryAdded,
        StartupMeshMemoryAdded,
        StartupTextureMemoryAdded,
        StartupObjectsAdded,
        
        MeshMemoryUsed,
    }
    
    /// <summary>
    /// Binds the base report item to SceneRuntimeStatType without adding members.
    /// </summary>
    public class SceneRuntimeMemoryStats : BaseSceneReportItem<SceneRuntimeStatType>
    { 
        
    }
}
