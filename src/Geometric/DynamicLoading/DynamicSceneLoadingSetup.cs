/*
 * Instantiates a scene's prefab groups at runtime and destroys them again, either in one
 * synchronous pass or in coroutines that spread the work across frames. Each group in
 * _prefabsToLoad gets an asset loader and a ScenePart at the same list index, and element i of a
 * part holds the instance of item i of its group, so loading, forced finishing and unloading all
 * address instances by that pair of indices. The coroutines wait for FrameTimeConductor to grant a
 * frame before doing work. When stats are gathered, timings go to a SceneLoadingStats that a
 * static list keeps for a CSV report. Loaded tracks whether content is in place, and
 * _currentRoutine marks a load that is still streaming, so an unload can finish that load first.
 */
using Geometric.AssetManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Geometric.DynamicLoading
{
    public class DynamicSceneLoadingSetup : MonoBehaviour
    {
        #region DATA

        /// <summary>
        /// Holds the instances made for one group; slot i belongs to item i of the group with the
        /// same index, and a null slot means that item has no instance yet.
        /// </summary>
        [Serializable]
        public class ScenePart
        {
            [HideLabel] public GameObject[] Elements;
        }

        /// <summary>
        /// One batch of prefabs that is loaded through its own asset loader and instantiated
        /// together; the group is handed to the stats as part metadata when its load is measured.
        /// </summary>
        [Serializable]
        public class SceneLoadableItemGroup
        {
            public List<SceneLoadableItem> Items = new List<SceneLoadableItem>();

            [HideInInspector] public int TotalGameObjects;
            [HideInInspector] public int TotalComponents;
            [HideInInspector] public int TotalVIS;
            [HideInInspector] public int MaxDepth;
        }

        /// <summary>
        /// Describes one instance: the prefab at PrefabPath is instantiated as a child of Root, and
        /// the stored pose and active state are applied to it only when ApplyTransformModifications
        /// is set.
        /// </summary>
        [Serializable]
        public class SceneLoadableItem : IEquatable<SceneLoadableItem>
        {
            public Transform Root;

            /// <summary>
            /// As a property it is not serialized by Unity; it is filled at runtime by
            /// AssignIndirectLightRoots or AssignContentRoots and passed with every new instance to
            /// OnScenePartInstantiated.
            /// </summary>
            public Transform ContentRoot { get; set; }

            public string PrefabPath;

            public bool ApplyTransformModifications;
            [ConditionalHide(nameof(ApplyTransformModifications), true)]
            public Vector3 Position;

            [ConditionalHide(nameof(ApplyTransformModifications), true)]
            public Quaternion Rotation;

            [ConditionalHide(nameof(ApplyTransformModifications), true)]
            public Vector3 Scale;

            [ConditionalHide(nameof(ApplyTransformModifications), true)]
            public bool InitialActiveState;

            public override bool Equals(object obj) => Equals(obj as SceneLoadableItem);
            /// <summary>
            /// Position, Rotation, Scale and InitialActiveState only count when
            /// ApplyTransformModifications is set, so while the flag is off, two items that differ
            /// only in those values are equal.
            /// </summary>
            public bool Equals(SceneLoadableItem other) => other != null &&
                Root == other.Root &&
                PrefabPath == other.PrefabPath &&
                ApplyTransformModifications == other.ApplyTransformModifications &&
                (!ApplyTransformModifications || (Position == other.Position &&
                Rotation == other.Rotation &&
                Scale == other.Scale &&
                other.InitialActiveState == InitialActiveState));
            /// <summary>
            /// Hashes the transform values only when ApplyTransformModifications is set, as Equals
            /// compares them, so equal items hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = -1075486181;
                hashCode = hashCode * -1521134295 + EqualityComparer<Transform>.Default.GetHashCode(Root);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PrefabPath);
                hashCode = hashCode * -1521134295 + ApplyTransformModifications.GetHashCode();
                if (!ApplyTransformModifications) return hashCode;
                hashCode = hashCode * -1521134295 + Position.GetHashCode();
                hashCode = hashCode * -1521134295 + Rotation.GetHashCode();
                hashCode = hashCode * -1521134295 + Scale.GetHashCode();
                hashCode = hashCode * -1521134295 + InitialActiveState.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Values are ordered so ShouldRegeneratePrefabs can compare with DoNothing:
        /// RegeneratePrefabs (1) and RegenerateParts (2) lie above it, while Default (-1) and
        /// DoNothing (0) do not.
        /// </summary>
        public enum BuildBehaviour
        {
            Default = -1,
            DoNothing = 0,
            RegeneratePrefabs = 1,
            RegenerateParts = 2
        }

        [Header("Build Config")]
        [SerializeField, Tooltip("Regenerate parts => will redistribute parts & regenerate prefabs on every build. \nRegenerate prefabs => will keep parts & regenerate prefabs on every build.")]
        private BuildBehaviour _buildBehaviour = BuildBehaviour.RegenerateParts;

        [Header("Settings")]
        [SerializeField] private bool _isOverridingSettings;
        [SerializeField, ConditionalHide(false, ConditionalSourceField = nameof(_isOverridingSettings))]
        private DynamicLoadingSettings _customSettings;

        #endregion

        #region CONTEXT

        /// <summary>
        /// Serialized, so parts laid out in the editor exist before any load; both load paths clear
        /// it and rebuild it to one part per group.
        /// </summary>
        [SerializeField] private List<ScenePart> _parts;
        [SerializeField] private List<SceneLoadableItemGroup> _prefabsToLoad;
        [SerializeField] private bool _onlyUseOtherContentRoots;
        /// <summary>
        /// Checked before this object's own children when AssignContentRoots picks a content root
        /// for an item.
        /// </summary>
        [SerializeField] private Transform[] _otherContentRoots;

        #endregion

        #region RUNTIME

        /// <summary>
        /// The global settings received in OnEnable; GetSettings falls back to them only when not
        /// overriding.
        /// </summary>
        [NonSerialized] private DynamicLoadingSettings _settings;
        /// <summary>
        /// Index p holds the loader of group p. ForceFinishLoading depends on that, which is why
        /// LoadRoutine adds a loader even for empty groups.
        /// </summary>
        private List<AssetGroupLoader<GameObject>> _prefabLoaders = new List<AssetGroupLoader<GameObject>>();
        /// <summary>
        /// Filled through AddIndirectLightRoot in order of registration, with no nulls and no
        /// duplicates.
        /// </summary>
        private List<GameObject> _indirectLightRoots = new List<GameObject>();

        /// <summary>
        /// Scene loading stats for current build
        /// </summary>
        private SceneLoadingStats _currentSceneLoadingStats;

        /// <summary>
        /// All dynamic loading stats from this run
        /// </summary>
        public static List<SceneLoadingStats> LatestDynamicLoadingStats = new List<SceneLoadingStats>();

        /// <summary>
        /// Scene name. Cached because it's necessary to report stats in unload coroutine - when it's too late to
        /// access name of the scene object.
        /// </summary>
        private string _sceneName;

        #endregion

        #region STATE

        public List<ScenePart> Parts
        {
            get => _parts;
            set => _parts = value;
        }
        public List<SceneLoadableItemGroup> PrefabsToLoad => _prefabsToLoad;
        /// <summary>
        /// True once content is in place, or from OnSettingsReceived when there is nothing to load;
        /// false from the start of an unload.
        /// </summary>
        public bool Loaded { get; private set; }

        /// <summary>
        /// Should a full build cycle be done to regenerate prefabs & parts?
        /// </summary>
        public bool ShouldRegeneratePrefabs => _buildBehaviour > BuildBehaviour.DoNothing;

        /// <summary>
        /// Should a full build cycle be done to regenerate parts?
        /// </summary>
        public bool ShouldRegenerateParts => _buildBehaviour == BuildBehaviour.RegenerateParts;

        /// <summary>
        /// Build behavior for this script
        /// </summary>
        public BuildBehaviour OnBuild => _buildBehaviour;

        public Transform[] OtherContentRoots => _otherContentRoots;
        public bool OnlyUseOtherContentRoots => _onlyUseOtherContentRoots;

        /// <summary>
        /// Non-null only while LoadRoutine runs; it is cleared at the end of that routine or by
        /// ForceFinishLoading when it stops the routine.
        /// </summary>
        private Coroutine _currentRoutine;
        /// <summary>
        /// The onDone of the latest streamed load, which StartUnloading calls after forcing that
        /// load to finish.
        /// </summary>
        private Action _loadingDone;

        #endregion

        #region EVENTS

        /// <summary>
        /// Raised for every instance that is made without an exception, together with the item's
        /// ContentRoot, which is null unless one was assigned.
        /// </summary>
        public event Action<GameObject, Transform> OnScenePartInstantiated; // Subscribe to this event if you need to do something with newly created object

        /// <summary>
        /// Raised by LoadRoutine and ForceFinishLoading, but not by the immediate or disabled paths
        /// of StartLoading.
        /// </summary>
        public event Action OnLoadingDone;

        #endregion

        #region ENTRY POINTS

        /// <summary>
        /// Caches the scene name for the stats reports, then loads the global settings, which also
        /// decide the initial Loaded value.
        /// </summary>
        private void OnEnable()
        {
            _sceneName = gameObject.scene.name;
            OnSettingsReceived(DynamicLoadingSettingsContainer.Load());
            if (IsDynamicLoadingEnabled())
            {
                _ = GetSettings().IsInDebugMode;
            }
        }

        /// <summary>
        /// Releases the loaders' assets when the system is on, except in debug mode, where they are
        /// kept; the instances themselves are not destroyed here.
        /// </summary>
        private void OnDisable()
        {
            var settings = GetSettings();
            if (!settings.EnableDynamicLoadingSystem || settings.IsInDebugMode) return;
            foreach (var c in _prefabLoaders) c.Clear();
        }

        /// <summary>
        /// Runs only when the system is enabled and ReportPrefabIssuesInRuntime is set, and it
        /// stops at the first missing element.
        /// </summary>
        private void ValidatePartsEditor()
        {
            bool validatePartsInEditor = GetSettings().ReportPrefabIssuesInRuntime;
            if (!IsDynamicLoadingEnabled() || !validatePartsInEditor) return;
            foreach (var part in _parts)
            {
                foreach (var item in part.Elements)
                {
                    if (!item) return;
                    bool isActiveSelf = item.activeSelf;
                }
            }
        }

        public void AddIndirectLightRoot(GameObject root)
        {
            if (root == null) return;
            if (!_indirectLightRoots.Contains(root))
                _indirectLightRoots.Add(root);
        }

        /// <summary>
        /// Gives each item whose Root lies under a registered light root that root as its
        /// ContentRoot. The list is walked from the end, so when roots are nested, the most
        /// recently added match wins. Items with no match keep any ContentRoot they already had,
        /// and nothing happens when this object has no children.
        /// </summary>
        public void AssignIndirectLightRoots()
        {
            if (transform.childCount == 0) return;
            foreach (var prefabItemGroup in _prefabsToLoad)
            {
                foreach (var item in prefabItemGroup.Items)
                {
                    if (item.Root == null) continue;
                    for (int i = _indirectLightRoots.Count - 1; i >= 0; i--)
                    {
                        var ilr = _indirectLightRoots[i];
                        if (ilr == null) continue;
                        if (item.Root.IsChildOf(ilr.transform))
                        {
                            item.ContentRoot = ilr.transform;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each item, the first of _otherContentRoots that contains its Root wins; otherwise,
        /// if no ContentRoot was set before, the first child of this object that contains it is
        /// used. IsChildOf is also true for the transform itself. Example: a Root under child 2
        /// with no other match is checked against child 0, then child 1, then takes child 2.
        /// </summary>
        private void AssignContentRoots()
        {
            if (transform.childCount == 0) return;
            var firstChild = transform.GetChild(0);
            foreach (var prefabItemGroup in _prefabsToLoad)
            {
                foreach (var item in prefabItemGroup.Items)
                {
                    foreach (var contentRoot in _otherContentRoots)
                    {
                        if (contentRoot == null) continue;
                        if (item.Root.IsChildOf(contentRoot))
                        {
                            item.ContentRoot = contentRoot;
                            break;
                        }
                    }
                    if (item.ContentRoot == null)
                    {
                        if (item.Root.IsChildOf(firstChild))
                        {
                            item.ContentRoot = firstChild;
                        }
                        else
                        {
                            for (int j = 1; j < transform.childCount; j++)
                            {
                                var child = transform.GetChild(j);
                                if (item.Root.IsChildOf(child))
                                {
                                    item.ContentRoot = child;
                                    break;
                                }
                            }
                        }
                    }   
                }
            }
        }

        #endregion

        #region SYSTEM

        /// <summary>
        /// Stores the global settings, then reads the effective ones, so with an override the
        /// custom asset decides; when GetSettings yields null, Loaded keeps its value.
        /// </summary>
        private void OnSettingsReceived(DynamicLoadingSettings globalSettings)
        {
            _settings = globalSettings;
            var settings = GetSettings();
            if (settings == null) return;
            // Loaded starts true when the scene is not loadable or the system is off, since no
            // load will ever put content in place.
            Loaded = !settings.IsLoadable() || !IsDynamicLoadingEnabled();
        }

        /// <summary>
        /// Has three paths: when disabled it calls onDone and sets Loaded; when immediate it loads
        /// synchronously; otherwise LoadRoutine streams the content over frames and calls onDone
        /// itself.
        /// </summary>
        public void StartLoading(Action onDone, bool immediate = false)
        {
            if (!IsDynamicLoadingEnabled()) // Quick cheap instant return if system is dead
            {
                onDone?.Invoke();
                Loaded = true;
                return;
            }
            if (immediate)
            {
                LoadImmediate();
                Loaded = true;
                onDone?.Invoke();
            }
            else
            {
                // The handle and callback are kept so ForceFinishLoading can stop this routine and
                // finish the rest synchronously.
                _loadingDone = onDone;
                _currentRoutine = StartCoroutine(LoadRoutine(onDone));
            }
        }

        /// <summary>
        /// Like StartLoading, this finishes at once when the system is off; otherwise it destroys
        /// instances synchronously or through UnloadRoutine. Loaded is false from this call on,
        /// even while the routine still runs.
        /// </summary>
        public void StartUnloading(Action onDone, bool immediate)
        {
            // A load still streaming is finished first and its caller told, so it does not go on
            // instantiating into the parts that the unload clears.
            if (_currentRoutine != null)
            {
                ForceFinishLoading();
                _loadingDone?.Invoke();
            }
            Loaded = false;
            if (!IsDynamicLoadingEnabled())
            {
                Loaded = false;
                onDone?.Invoke();
                return;
            }
            if (immediate)
            {
                UnloadImmediate();
                onDone?.Invoke();
            }
            else
            {
                StartCoroutine(UnloadRoutine(onDone));
            }
        }

        /// <summary>
        /// When stats exist, it first waits as many frames as the recorder holds, so the pre-unload
        /// baseline covers frames without unload work. Then one part is destroyed per granted
        /// frame, the loaders are cleared to release their assets, and onDone runs before the stats
        /// report and the final clearing of _parts.
        /// </summary>
        private IEnumerator UnloadRoutine(Action onDone)
        {
            if (_currentSceneLoadingStats != null)
                for (int i = 0; i < _currentSceneLoadingStats.BaselineCalculationFrames; i++)
                    yield return null;
            _currentSceneLoadingStats?.OnBeginUnload();
            for (int i = 0; i < _parts.Count; i++)
            {
                // Waits until FrameTimeConductor allows dynamic loading work in this frame;
                // SetOperationDone after the last part ends that operation.
                while(!FrameTimeConductor.Instance.TryPerformOperationInFrame(FrameTimeConductor.Operation.DynamicLoading, true))
                {
                    yield return null;
                }
                _currentSceneLoadingStats?.BeginUnloadMeasurement(i);
                for (int e = 0; e < _parts[i].Elements.Length; e++)
                {
                    Destroy(_parts[i].Elements[e]);
                }
                _currentSceneLoadingStats?.EndPartUnloadMeasurement();
                // One frame passes per part, so the frame time recorded next covers that part's
                // destruction.
                yield return null;
                _currentSceneLoadingStats?.RecordLastFrameTime();
            }
            FrameTimeConductor.Instance.SetOperationDone(FrameTimeConductor.Operation.DynamicLoading);
            _currentSceneLoadingStats?.BeginBundlesRelease();
            foreach (var c in _prefabLoaders) c.Clear();
            _currentSceneLoadingStats?.EndBundlesRelease();
            Loaded = false;
            onDone?.Invoke();
            if (_currentSceneLoadingStats != null && GetSettings().PrintStatsOnUnload)
            {
                using var statsFile = new System.IO.StringWriter();
                _currentSceneLoadingStats.WriteReport(statsFile);
                Debug.Log(statsFile.ToString());
            }
            _parts.Clear();
        }

        /// <summary>
        /// Chooses the loader type from the global settings rather than GetSettings, and appends
        /// the loader so its index equals the number of loaders added before it.
        /// </summary>
        private AssetGroupLoader<GameObject> AddPrefabLoader()
        {
            AssetGroupLoader<GameObject> groupLoader;

            if (_settings.UseAddressables)
            {
                groupLoader = new AddressablesAssetGroupLoader<GameObject>();
            }
            else
            {
                groupLoader = new ResourcesAssetGroupLoader<GameObject>();
            }
            _prefabLoaders.Add(groupLoader);
            return groupLoader;
        }

        /// <summary>
        /// Completes a load synchronously from wherever LoadRoutine stopped. Groups that already
        /// have a loader force its pending requests to end, groups not yet reached get a new loader
        /// that loads immediately, and every empty slot is then filled. It relies on _parts holding
        /// one part per group. Example: stopped in group 1 of groups 0 to 3, loaders 0 and 1 are
        /// reused and loaders 2 and 3 are created.
        /// </summary>
        public void ForceFinishLoading()
        {
            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
                _currentRoutine = null;
            }
            for (int p = 0; p < _prefabsToLoad.Count; p++)
            {
                AssetGroupLoader<GameObject> groupLoader;
                if (p < _prefabLoaders.Count)
                {
                    groupLoader = _prefabLoaders[p];
                    groupLoader.ForceEndAllRequests();
                }
                else
                {
                    groupLoader = AddPrefabLoader();
                    for (int j = 0; j < _prefabsToLoad[p].Items.Count; j++)
                    {
                        var item = _prefabsToLoad[p].Items[j];
                        groupLoader.RegisterAsset(item.PrefabPath);
                    }
                    groupLoader.LoadAllImmediately();
                }
                int count = _prefabsToLoad[p].Items.Count;
                for (int i = 0; i < count; i++)
                {
                    // Only empty slots are filled, so instances the routine already made are not
                    // duplicated.
                    if (_parts[p].Elements[i] == null)
                    {
                        var item = _prefabsToLoad[p].Items[i];
                        var prefab = groupLoader.GetAsset(item.PrefabPath);
                        var instance = InstantiateLoadableItem(item, prefab);
                        _parts[p].Elements[i] = instance;
                    }
                }
            }
            // Ends the dynamic loading operation even if the stopped routine never reached its own
            // SetOperationDone.
            FrameTimeConductor.Instance.SetOperationDone(FrameTimeConductor.Operation.DynamicLoading);
            Loaded = true;
            OnLoadingDone?.Invoke();
        }

        /// <summary>
        /// Sizes the new part's array to the group's item count, so slot i matches item i; all
        /// slots start null.
        /// </summary>
        private void AddPartFor(SceneLoadableItemGroup sceneLoadableItemGroup)
        {
            var newPart = new ScenePart
            {
                Elements = new GameObject[sceneLoadableItemGroup.Items.Count]
            };
            _parts.Add(newPart);
        }

        /// <summary>
        /// Instantiates the prefab under Root; only when ApplyTransformModifications is set does it
        /// then apply world position and rotation, local scale and the active state. Any exception,
        /// including one thrown by an OnScenePartInstantiated handler, is logged and yields null,
        /// which leaves the slot empty for ForceFinishLoading to fill later.
        /// </summary>
        public GameObject InstantiateLoadableItem(SceneLoadableItem sceneLoadableItem, GameObject prefab)
        {
            try
            {
                var obj = Instantiate(prefab, sceneLoadableItem.Root);
                // Modify transform
                if (sceneLoadableItem.ApplyTransformModifications)
                {
                    var t = obj.transform;
                    t.position = sceneLoadableItem.Position;
                    t.rotation = sceneLoadableItem.Rotation;
                    t.localScale = sceneLoadableItem.Scale;
                    obj.SetActive(sceneLoadableItem.InitialActiveState);
                }

                OnScenePartInstantiated?.Invoke(obj, sceneLoadableItem.ContentRoot);
                return obj;
            }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        /// <summary>
        /// Rebuilds parts and loaders from scratch and loads each group's prefabs synchronously
        /// before instantiating them. Instances are stored in their slots only when the effective
        /// settings say the scene is unloadable; otherwise the slots stay null, and UnloadImmediate
        /// and UnloadRoutine do not reach those objects.
        /// </summary>
        private void LoadImmediate()
        {
            var settings = GetSettings();
            _prefabLoaders.Clear();
            _parts.Clear();
            for (int r = 0; r < _prefabsToLoad.Count; r++)
            {
                var pg = _prefabsToLoad[r];
                AddPartFor(pg);
                var prefabLoader = AddPrefabLoader();
                for (int i = 0; i < pg.Items.Count; i++)
                {
                    var item = pg.Items[i];
                    prefabLoader.RegisterAsset(item.PrefabPath);
                }
                prefabLoader.LoadAllImmediately();
                for (int j = 0; j < pg.Items.Count; j++)
                {
                    var item = pg.Items[j];
                    GameObject loadedPrefab = prefabLoader.GetAsset(item.PrefabPath);
                    var instantiatedObject = InstantiateLoadableItem(item, loadedPrefab);
                    if (settings.IsUnloadable())
                    {
                        _parts[r].Elements[j] = instantiatedObject;
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every stored instance, releases every loader's assets and empties the parts,
        /// all in the calling frame.
        /// </summary>
        private void UnloadImmediate()
        {
            foreach (var part in _parts)
                foreach (var element in part.Elements) Destroy(element);
            foreach (var c in _prefabLoaders) c.Clear();
            _parts.Clear();
        }

        /// <summary>
        /// Streams the groups in order: each group's prefabs are requested and awaited, then
        /// instantiated while FrameTimeConductor allows it, yielding whenever a frame's
        /// instantiation time passes the threshold. Loaded, OnLoadingDone and onDone follow only
        /// after the last group, and _currentRoutine is cleared last.
        /// </summary>
        private IEnumerator LoadRoutine(Action onDone)
        {
            // Converts the threshold from milliseconds to seconds to match
            // Time.realtimeSinceStartup; for example, 4 ms becomes 0.004.
            float frameTimeThreshold = _settings.TimeSliceThresholdMS / 1000f;

            var settings = GetSettings();
            _currentSceneLoadingStats = settings.GatherStats ? new SceneLoadingStats(_sceneName, _prefabsToLoad.Count) : null;
            bool shouldRecordStats = _currentSceneLoadingStats != null;
            // Parts and loaders are reset before the baseline frames, so ForceFinishLoading can
            // run during them. Every instance is kept in its slot, even when unloading is not
            // possible, so ForceFinishLoading makes only the ones still missing.
            _parts.Clear();
            for (int p = 0; p < _prefabsToLoad.Count; p++)
            {
                var pg = _prefabsToLoad[p];
                AddPartFor(pg);
            }
            _prefabLoaders.Clear();
            // Waits as many frames as the main thread recorder holds, so the pre-load baseline
            // average covers only frames before any load work.
            if (shouldRecordStats)
                for (int i = 0; i < _currentSceneLoadingStats.BaselineCalculationFrames; i++)
                    yield return null;
            _currentSceneLoadingStats?.OnBeginLoad();
            // Only gathered stats go to the shared list.
            if (shouldRecordStats) LatestDynamicLoadingStats?.Add(_currentSceneLoadingStats);
            for (int p = 0; p < _prefabsToLoad.Count; p++)
            {
                int count = _prefabsToLoad[p].Items.Count;
                // Empty groups get a loader with nothing to load and are skipped, so loader indices
                // keep matching group indices.
                if (count == 0) { AddPrefabLoader(); continue; }
                _currentSceneLoadingStats?.BeginPartLoadMeasurement(p);
                _currentSceneLoadingStats?.AddPartMetadata(_prefabsToLoad[p]);
                _currentSceneLoadingStats?.BeginPartOperation(SceneLoadOperationType.ResourceLoadAsync);
                var prefabLoader = AddPrefabLoader();

                // Records whether any prefab still had to be loaded; only then is an extra frame
                // waited after the group completes.
                bool hasInitialPendingLoadRequest = false;
                for (int i = 0; i < count; i++)
                {
                    var item = _prefabsToLoad[p].Items[i];
                    prefabLoader.RegisterAsset(item.PrefabPath);
                    if (prefabLoader.GetStatus(item.PrefabPath) != AssetRequestStatus.Completed) hasInitialPendingLoadRequest = true;
                }
                _currentSceneLoadingStats?.RecordLoadAsyncCallCount(prefabLoader.CountPendingRequests());

                _currentSceneLoadingStats?.EndPartOperation();
                prefabLoader.LoadAll();

                // Waits frame by frame until every request of the group has completed, recording
                // each of those frames for the part.
                while (prefabLoader.Status != AssetRequestStatus.Completed)
                {
                    yield return null;
                    _currentSceneLoadingStats?.RecordLastFrameTime();
                }
                // One more frame is skipped only when something was actually loaded, not when
                // every prefab was already available at registration.
                if (hasInitialPendingLoadRequest)
                {
                    yield return null;
                    _currentSceneLoadingStats?.RecordLastFrameTime();
                }
                
                // Start of the current time slice; it is reset after every yield inside the
                // instantiation loop.
                float prevTimeWhenInstanciationStarted = Time.realtimeSinceStartup;
                while (!FrameTimeConductor.Instance.TryPerformOperationInFrame(FrameTimeConductor.Operation.DynamicLoading, true))
                {
                    yield return null;
                }
                _currentSceneLoadingStats?.BeginPartOperation(SceneLoadOperationType.InstantiateObjects);
                for (int i = 0; i < count; i++)
                {
                    var item = _prefabsToLoad[p].Items[i];
                    var prefab = prefabLoader.GetAsset(item.PrefabPath);
                    var instance = InstantiateLoadableItem(item, prefab);
                    _parts[p].Elements[i] = instance;
                    // Yields once the slice has run past the threshold, but not after the last
                    // item. Example: with a threshold of 0.004 s and a slice started at 10.000 s,
                    // an item finishing at 10.005 s with items left gives 0.005 > 0.004, so the
                    // routine yields and a new slice starts next frame.
                    if(Time.realtimeSinceStartup - prevTimeWhenInstanciationStarted > frameTimeThreshold && (i + 1) < count)
                    {
                        _currentSceneLoadingStats?.EndPartOperation();
                        yield return null;
                        _currentSceneLoadingStats?.RecordLastFrameTime();
                        prevTimeWhenInstanciationStarted = Time.realtimeSinceStartup;
                        _currentSceneLoadingStats?.BeginPartOperation(SceneLoadOperationType.InstantiateObjects);
                    }
                    // Even in the middle of a group, the routine stops instantiating until the
                    // conductor grants the current frame.
                    while (!FrameTimeConductor.Instance.TryPerformOperationInFrame(FrameTimeConductor.Operation.DynamicLoading, true))
                    {
                        yield return null;
                    }
                }
                // Ends the operation once per group; the next group asks again after its assets
                // have loaded.
                FrameTimeConductor.Instance.SetOperationDone(FrameTimeConductor.Operation.DynamicLoading);
                _currentSceneLoadingStats?.EndPartOperation();
                _currentSceneLoadingStats?.EndPartLoadMeasurement();
                // Skips one frame after each group, so the frame holding the group's last
                // instantiations is recorded in its stats.
                yield return null;
                _currentSceneLoadingStats?.RecordLastFrameTime();
                prefabLoader = null;
            }
            Loaded = true;
            OnLoadingDone?.Invoke();
            onDone?.Invoke();
            _currentRoutine = null;
        }

        /// <summary>
        /// Both the global settings and the effective ones must enable the system. The global
        /// settings are loaded on demand if OnEnable has not stored them yet, and a null effective
        /// setting does not block. Example: global on with an override asset that is off returns
        /// false.
        /// </summary>
        public bool IsDynamicLoadingEnabled()
        {
            var globalSettings = _settings ?? DynamicLoadingSettingsContainer.Load();
            var containerSettings = GetSettings();
            return globalSettings.EnableDynamicLoadingSystem && (containerSettings == null || containerSettings.EnableDynamicLoadingSystem);
        }

        /// <summary>
        /// Can return null when overriding without a custom asset, or before OnEnable has stored
        /// the global settings when not overriding.
        /// </summary>
        private DynamicLoadingSettings GetSettings() => _isOverridingSettings ? _customSettings : _settings;

        /// <summary>
        /// Writes the CSV header and one row per measured part of every recorded scene to a
        /// time-stamped text file at the path from DebugUtils.GetConsoleLogPath, then empties the
        /// shared list so the next report starts fresh.
        /// </summary>
        public static void WriteDynamicLoadingReport()
        {
            var baseName = "dynamic_loading_report_";
            var date = DateTime.Now;

            using (var file = new System.IO.StreamWriter(DebugUtils.GetConsoleLogPath(baseName + date.ToString("yyMMdd-HHmmss") + ".txt")))
            {
                file.WriteLine(SceneLoadingStats.GetCSVHeaders());
                foreach (var stats in LatestDynamicLoadingStats)
                {
                    stats.WriteReport(file);
                }
            }
            ClearDynamicLoadingReport();
        }

        public static void ClearDynamicLoadingReport()
        {
            LatestDynamicLoadingStats.Clear();
        }
        
        #endregion
    }
}
