using System;
using System.Collections;
using System.Collections.Generic;
using Geometric.AssetManagement;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

// ReSharper disable once CheckNamespace
namespace Geometric.DynamicLoading
{
    public class CustomDynamicLoadingSet : MonoBehaviour
    {
        [SerializeField] private Transform _root;
        [SerializeField] private List<DynamicSceneLoadingSetup.SceneLoadableItemGroup> _loadingGroups;
        [SerializeField] private bool _loadOnEnable;
        
        private List<AssetGroupLoader<GameObject>> _prefabLoaders = new List<AssetGroupLoader<GameObject>>();
        
        [HideInInspector]
        [SerializeField] private List<DynamicSceneLoadingSetup.ScenePart> _parts;

        public bool Loaded { get; private set; }
        
        private void OnEnable()
        {
            if (_loadOnEnable)
                LoadAssets();
        }
        
        private void OnDisable()
        {
            if (_loadOnEnable)
                UnloadAssets();
        }

        private void OnDestroy()
        {
            if (!_loadOnEnable)
            {
                if (Loaded)
                    UnloadAssets();
            }
        }

        public void LoadAssets()
        {
            StartCoroutine(LoadRoutine());
        }

        public void UnloadAssets()
        {
            foreach (AssetGroupLoader<GameObject> prefabLoader in _prefabLoaders)
            {
                prefabLoader.Clear();
            }
            
            for (int i= 0; i < _parts.Count; i++)
            {
                for (int j = 0; j < _parts[i].Elements.Length; j++)
                {
                    if (_parts[i].Elements[j])
                        Destroy(_parts[i].Elements[j]);
                }
            }

            Loaded = false;
            _parts.Clear();
        }

        private IEnumerator LoadRoutine(Action onDone = null)
        {
            _parts.Clear();
            
            // init all data structure
            for (int i = 0; i < _loadingGroups.Count; i++)
            {
                DynamicSceneLoadingSetup.SceneLoadableItemGroup group = _loadingGroups[i];
                AddPartFor(group);
            }

            _prefabLoaders.Clear();

            for (int i = 0; i < _loadingGroups.Count; i++)
            {
                int prefabCount = _loadingGroups[i].Items.Count;
                if (prefabCount == 0) continue;

                AssetGroupLoader<GameObject> prefabLoader = AddPrefabLoader();
                bool willPerformRequest = false;
                // First load all asset prefabs
                for (int j = 0; j < prefabCount; j++)
                {
                    DynamicSceneLoadingSetup.SceneLoadableItem sceneLoadableItem = _loadingGroups[i].Items[j];
                    prefabLoader.RegisterAsset(sceneLoadableItem.PrefabPath);
                    if (prefabLoader.GetStatus(sceneLoadableItem.PrefabPath) != AssetRequestStatus.Completed)
                    {
                        willPerformRequest = true;
                    }
                }

                prefabLoader.LoadAll();

                while (prefabLoader.Status != AssetRequestStatus.Completed)
                {
                    yield return null;
                }
                // if we need to actually perform requests, wait a whole frame.
                // the reason is that since it isn't async, it'll complete immediately,
                // and that would be bad because the next part would load on the same frame than previous one.
                if (willPerformRequest)
                {
                    yield return null;
                }

                while (!FrameTimeConductor.Instance.TryPerformOperationInFrame(FrameTimeConductor.Operation.DynamicLoading))
                {
                    yield return null;
                }

                // then instantiate them in this group
                for (int j = 0; j < prefabCount; j++)
                {
                    DynamicSceneLoadingSetup.SceneLoadableItem loadableItem = _loadingGroups[i].Items[j];
                    
                    GameObject prefab = prefabLoader.GetAsset(loadableItem.PrefabPath);
                    GameObject instance = InstantiateLoadableItem(loadableItem, prefab);
                    
                    _parts[i].Elements[j] = instance;

                    while (!FrameTimeConductor.Instance.TryPerformOperationInFrame(FrameTimeConductor.Operation.DynamicLoading))
                    {
                        yield return null;
                    }
                }
                
                FrameTimeConductor.Instance.SetOperationDone(FrameTimeConductor.Operation.DynamicLoading);
                
                yield return null;
            }
            
            Loaded = true;
            onDone?.Invoke();
        }
        
        public GameObject InstantiateLoadableItem(DynamicSceneLoadingSetup.SceneLoadableItem sceneLoadableItem, GameObject prefab)
        {
            try
            {
                GameObject instance = Object.Instantiate(prefab, sceneLoadableItem.Root);

                if (sceneLoadableItem.ApplyTransformModifications)
                {
                    Transform instanceTransform = instance.transform;
                    instanceTransform.position = sceneLoadableItem.Position;
                    instanceTransform.rotation = sceneLoadableItem.Rotation;
                    instanceTransform.localScale = sceneLoadableItem.Scale;

                    instance.SetActive(sceneLoadableItem.InitialActiveState);
                }

                return instance;
            }
            catch (Exception e)
            {
                #if UNITY_EDITOR
                Debug.LogError(e);
                #endif
                return null;
            }
        }

        private void AddPartFor(DynamicSceneLoadingSetup.SceneLoadableItemGroup sceneLoadableItemGroup)
        {
            DynamicSceneLoadingSetup.ScenePart part = new DynamicSceneLoadingSetup.ScenePart
            {
                Elements = new GameObject[sceneLoadableItemGroup.Items.Count]
            };
            _parts.Add(part);
        }

        private AssetGroupLoader<GameObject> AddPrefabLoader()
        {
            AssetGroupLoader<GameObject> prefabLoader = new AddressablesAssetGroupLoader<GameObject>();
            _prefabLoaders.Add(prefabLoader);
            return prefabLoader;
        }
    }
}
