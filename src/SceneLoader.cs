/*
 * Loads a scene additively from its path. A loadSync loader loads at once in Awake; otherwise
 * Start first loads the scenes listed as dependencies and may then start an asynchronous load.
 * Each instance keeps its own synchronous flag and async operation, and reports progress and load
 * state from these together with what the SceneManager reports for the scene. Once the scene
 * exists, an optional DynamicSceneLoadingSetup found among its root objects loads or unloads the
 * scene's contents before IsFullyLoaded changes and callbacks run. Static events fire around each
 * load, and static queue state allows one async load at a time when sequential loading is on.
 */
using Geometric.DynamicLoading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : UniverseBehaviour
{
	/// <summary>
	/// The Sync pair is raised with the scene name around the blocking load in LoadNow. The Async
	/// pair is raised by StartLoading and WaitAndLoadNext, with the post event coming when the
	/// operation completes.
	/// </summary>
	public static event Action<string, SceneLoader> PreLoadSceneSync;

	public static event Action<string, SceneLoader> PostLoadSceneSync;

	public static event Action<string, SceneLoader> PreLoadSceneAsync;

	public static event Action<string, SceneLoader> PostLoadSceneAsync;

	private void Awake()
	{
		// An excluded loader disables its GameObject and returns before sceneName is set, and
		// Start does not run while the object stays inactive.
		if (SceneActivator.IsInExclusionList(scenePath))
		{
			gameObject.SetActive(false);
			return;
		}
		// For example, "Assets/Scenes/Cave.unity" gives "Cave". LoadNow and GetSceneIfLoaded look
		// scenes up by this name, while the async paths use the full path.
		sceneName = Path.GetFileNameWithoutExtension(scenePath);
		if (ShouldAutoLoad)
		{
			EnsureLoadedIfLoadSyncEnabled();
		}
		// IsSequentialLoadingEnabled returns false, so the shared queue stays null, and
		// SceneExists checks for that.
		if (IsSequentialLoadingEnabled)
		{
			_loadingQueue = new Queue<SceneLoader>();
		}
	}

	private void Start()
	{
		SceneActivator activator = GetComponentInParent<SceneActivator>();
		if (activator != null)
		{
			activator.RegisterSceneLoader(this);
		}
		// Loaders that loaded in Awake skip this step.
		if (!wasLoadedSynchronously)
		{
			LoadDependencies();
		}
	}

	/// <summary>
	/// Requires both the static switch, which stays off until EnableAutoReload is called, and this
	/// instance's autoLoad flag, which defaults to true.
	/// </summary>
	public bool ShouldAutoLoad => IsAutoLoadEnabled && autoLoad;

	public bool IsFullyLoaded { get; private set; }

	public static bool IsAutoLoadEnabled => doAutoReload;

	public static bool IsSequentialLoadingEnabled => false;

	public static void EnableAutoReload()
	{
		doAutoReload = true;
	}

	/// <summary>
	/// A scene already present under this name is marked preloaded rather than loaded again.
	/// Otherwise only loadSync loaders block to load it now.
	/// </summary>
	private void EnsureLoadedIfLoadSyncEnabled()
	{
		if (GetSceneIfLoaded().IsValid())
		{
			isPreloadedInEditor = true;
		}
		else if (loadSync)
		{
			LoadNow();
		}
	}

	private void LoadDependencies()
	{
		// A dependency is loaded synchronously only when it did not load in Awake, has no async
		// operation in progress, and the static switch is on. A dependency with no async operation
		// counts as neither loaded nor loading.
		for (int i = 0; i < dependencies.Length; i++)
		{
			SceneLoader sceneLoader = dependencies[i];
			if (sceneLoader.wasLoadedSynchronously || sceneLoader.IsLoaded())
			{
				// Already loaded: nothing to do.
			}
			else if (sceneLoader.IsLoading())
			{
				// Still loading: nothing to do.
			}
			else if (IsAutoLoadEnabled)
			{
				sceneLoader.LoadNow();
			}
		}
		// Only auto-loading loaders without loadSync load themselves here, because loadSync
		// loaders were handled in Awake.
		if (!ShouldAutoLoad || loadSync)
		{
			return;
		}
		if (!IsSequentialLoadingEnabled)
		{
			StartLoading();
			return;
		}
		// The lock covers the check and the enqueue. A later loader waits in the queue until
		// WaitAndLoadNext starts it.
		lock (_lockObj)
		{
			if (_currentLoadOperation == null)
			{
				StartLoading();
			}
			else
			{
				_loadingQueue.Enqueue(this);
			}
		}
	}

	/// <summary>
	/// Returns 1 when the scene is loaded. Returns -1 when Unity knows the scene but has not loaded
	/// it, or when nothing has started loading it. Returns 1 after a synchronous load, and
	/// otherwise the operation's progress.
	/// </summary>
	public float LoadProgress()
	{
		Scene sceneByPath = SceneManager.GetSceneByPath(scenePath);
		if (sceneByPath.isLoaded)
		{
			return 1f;
		}
		if (sceneByPath.IsValid())
		{
			return -1f;
		}
		if (loadOperation == null)
		{
			if (!wasLoadedSynchronously)
			{
				return -1f;
			}
			return 1f;
		}
		return loadOperation.progress;
	}

	/// <summary>
	/// True when Unity knows the scene by path, or when this loader is waiting in the sequential
	/// queue.
	/// </summary>
	public bool SceneExists()
	{
		if (!SceneManager.GetSceneByPath(scenePath).IsValid())
		{
			if (_loadingQueue != null)
			{
				return _loadingQueue.Contains(this);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Relies on the loader's own flags rather than the SceneManager. An async load counts only
	/// once its progress equals exactly 1.
	/// </summary>
	public bool IsLoadedAndActivated()
	{
		if (isPreloadedInEditor)
		{
			return true;
		}
		if (loadSync)
		{
			return wasLoadedSynchronously;
		}
		if (loadOperation != null)
		{
			return loadOperation.progress == 1f;
		}
		return wasLoadedSynchronously;
	}

	/// <summary>
	/// Looks the scene up by name, so the result is invalid when no loaded scene has that name.
	/// </summary>
	public Scene GetSceneIfLoaded()
	{
		return SceneManager.GetSceneByName(sceneName);
	}

	public string GetSceneName()
	{
		return sceneName;
	}

	public string ToDebugString()
	{
		return SceneInfoString(GetSceneIfLoaded());
	}

	public void LoadSceneAsync(Action<SceneLoader> callback, bool immediate)
	{
		// If Unity already knows the scene, StartLoading leaves loadOperation as it was, and when
		// that is null nothing further happens here.
		StartLoading();
		if (loadOperation != null)
		{
			loadOperation.allowSceneActivation = true;
			// An operation that has already finished goes straight on to loading contents instead
			// of subscribing to completed.
			if (loadOperation.isDone)
			{
				EnsureSceneLoaded(callback, immediate);
				return;
			}
			loadOperation.completed += delegate
			{
				EnsureSceneLoaded(callback, immediate);
			};
		}
	}

	/// <summary>
	/// The setup is cached only once found, so a scene without one is searched again on each call.
	/// </summary>
	private DynamicSceneLoadingSetup GetDynamicLoadingSetup()
	{
		if (_dynamicLoadingSetup != null)
		{
			return _dynamicLoadingSetup;
		}
		Scene sceneByPath = SceneManager.GetSceneByPath(scenePath);
		GameObject[] rootGameObjects = sceneByPath.GetRootGameObjects();
		foreach (GameObject gameObject in rootGameObjects)
		{
			DynamicSceneLoadingSetup dynamicSceneLoadingSetup = gameObject.GetComponent<DynamicSceneLoadingSetup>();
			if (dynamicSceneLoadingSetup)
			{
				_dynamicLoadingSetup = dynamicSceneLoadingSetup;
				break;
			}
		}
		return _dynamicLoadingSetup;
	}

	/// <summary>
	/// IsFullyLoaded is set and the callback runs after the setup reports its contents loaded, or
	/// at once when the scene has no setup.
	/// </summary>
	public void EnsureSceneLoaded(Action<SceneLoader> callback, bool immediate)
	{
		DynamicSceneLoadingSetup dynamicLoadingSetup = GetDynamicLoadingSetup();
		if (dynamicLoadingSetup != null)
		{
			dynamicLoadingSetup.StartLoading(delegate
			{
				IsFullyLoaded = true;
				callback?.Invoke(this);
			}, immediate);
		}
		else
		{
			IsFullyLoaded = true;
			callback?.Invoke(this);
		}
	}

	public void ForceFinishLoading()
	{
		DynamicSceneLoadingSetup dynamicLoadingSetup = GetDynamicLoadingSetup();
		if (dynamicLoadingSetup != null)
		{
			dynamicLoadingSetup.ForceFinishLoading();
			IsFullyLoaded = true;
		}
		else
		{
			IsFullyLoaded = true;
		}
	}

	/// <summary>
	/// The scene handle is taken before the asset unload starts. HandleAssetsUnloadingDone unloads
	/// the scene only if it is still loaded by then.
	/// </summary>
	public void UnloadSceneAsync(Action<SceneLoader> callback, bool immediate)
	{
		Scene scene = SceneManager.GetSceneByPath(scenePath);
		UnloadSceneAssetsInternal(delegate
		{
			HandleAssetsUnloadingDone(scene, callback);
		}, immediate);
	}

	/// <summary>
	/// Unloads the setup's contents but keeps the scene itself loaded, then clears IsFullyLoaded.
	/// </summary>
	public void UnloadSceneAssets(Action<SceneLoader> callback, bool immediate)
	{
		UnloadSceneAssetsInternal(delegate
		{
			IsFullyLoaded = false;
			callback?.Invoke(this);
		}, immediate);
	}

	/// <summary>
	/// The callback runs directly when the scene is not loaded or has no setup.
	/// </summary>
	private void UnloadSceneAssetsInternal(Action callback, bool immediate)
	{
		if (SceneManager.GetSceneByPath(scenePath).isLoaded)
		{
			DynamicSceneLoadingSetup dynamicLoadingSetup = GetDynamicLoadingSetup();
			if (dynamicLoadingSetup != null)
			{
				dynamicLoadingSetup.StartUnloading(callback, immediate);
			}
			else
			{
				callback?.Invoke();
			}
		}
		else
		{
			callback?.Invoke();
		}
	}

	/// <summary>
	/// Uses the Loaded flag of the first root setup, true for a loaded scene without a setup, and
	/// false when the scene is not loaded. This does not fill the cached setup.
	/// </summary>
	public void UpdateDynamicLoadingStatus()
	{
		Scene sceneByPath = SceneManager.GetSceneByPath(scenePath);
		if (sceneByPath.isLoaded)
		{
			GameObject[] rootGameObjects = sceneByPath.GetRootGameObjects();
			foreach (GameObject gameObject in rootGameObjects)
			{
				DynamicSceneLoadingSetup dynamicSceneLoadingSetup = gameObject.GetComponent<DynamicSceneLoadingSetup>();
				if (dynamicSceneLoadingSetup)
				{
					IsFullyLoaded = dynamicSceneLoadingSetup.Loaded;
					return;
				}
			}
			IsFullyLoaded = true;
		}
		else
		{
			IsFullyLoaded = false;
		}
	}

	/// <summary>
	/// When the scene was not loaded, the callback still runs, but IsFullyLoaded is left unchanged.
	/// </summary>
	private void HandleAssetsUnloadingDone(Scene scene, Action<SceneLoader> callback)
	{
		if (scene.isLoaded)
		{
			unloadOperation = SceneManager.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
			if (unloadOperation.isDone)
			{
				IsFullyLoaded = false;
				callback?.Invoke(this);
				return;
			}
			unloadOperation.completed += delegate
			{
				IsFullyLoaded = false;
				callback?.Invoke(this);
			};
		}
		else
		{
			callback?.Invoke(this);
		}
	}

	/// <summary>
	/// 0.9 splits loading from loaded: below it IsLoading is true, and at or above it IsLoaded is
	/// true.
	/// </summary>
	private bool IsLoading()
	{
		if (loadOperation != null)
		{
			return loadOperation.progress < 0.9f;
		}
		return false;
	}

	private bool IsLoaded()
	{
		if (loadOperation != null)
		{
			return loadOperation.progress >= 0.9f;
		}
		return false;
	}

	/// <summary>
	/// Whether or not the scene was already present, wasLoadedSynchronously ends up true.
	/// </summary>
	private void LoadNow()
	{
		Scene sceneIfLoaded = GetSceneIfLoaded();
		string text = $"SceneLoader.LoadNow ({sceneName}): {SceneInfoString(sceneIfLoaded)}";
		if (!sceneIfLoaded.IsValid())
		{
			PreLoadSceneSync?.Invoke(sceneName, this);
			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
			PostLoadSceneSync?.Invoke(sceneName, this);
			sceneIfLoaded = SceneManager.GetSceneByName(sceneName);
			text += $"\n- after loading ({sceneName}): {SceneInfoString(sceneIfLoaded)}";
		}
		wasLoadedSynchronously = true;
	}

	private void StartLoading()
	{
		// Loads only when Unity does not know the scene yet, so calling this again does not load
		// it twice.
		if (!SceneManager.GetSceneByPath(scenePath).IsValid())
		{
			PreLoadSceneAsync?.Invoke(sceneName, this);
			loadOperation = SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
			if (IsSequentialLoadingEnabled)
			{
				_currentLoadOperation = loadOperation;
				_currentLoadOperation.completed += OnLoadOperationDone;
			}
			else if (loadOperation != null)
			{
				loadOperation.completed += _ => PostLoadSceneAsync?.Invoke(sceneName, this);
			}
		}
	}

	private void OnLoadOperationDone(AsyncOperation operation)
	{
		StartCoroutine(WaitAndLoadNext());
	}

	private IEnumerator WaitAndLoadNext()
	{
		// Waits two frames before raising the post event and freeing the slot for the next queued
		// loader.
		yield return null;
		yield return null;
		PostLoadSceneAsync?.Invoke(sceneName, this);
		_currentLoadOperation = null;
		LoadNextScene();
	}

	private void LoadNextScene()
	{
		if (_loadingQueue.Count != 0)
		{
			_loadingQueue.Dequeue().StartLoading();
		}
	}

	/// <summary>
	/// For example, a 30-character name is cut to 26 characters and padded to 27, a loadSync scene
	/// adds "sync ", and progress 0.5 adds " P0.5 ". An unset sceneName is replaced with the
	/// GameObject's name and stored.
	/// </summary>
	private string SceneInfoString(Scene scene)
	{
		if (string.IsNullOrEmpty(sceneName))
		{
			sceneName = name;
		}
		string shortName;
		if (sceneName.Length > 26)
		{
			shortName = sceneName.Substring(0, 26);
		}
		else
		{
			shortName = sceneName;
		}
		string text;
		if (scene.IsValid())
		{
			text = $"{shortName,-27} ";
			if (isPreloadedInEditor)
			{
				text += "prel.";
			}
			else
			{
				text += (loadSync ? "sync " : "     ");
			}
			if (scene.isLoaded)
			{
				text += "LOADED";
			}
			else if (loadOperation == null)
			{
				text += " P1.0";
			}
			else
			{
				text += $" P{loadOperation.progress,3:N1} " + (loadOperation.isDone ? "done" : "");
			}
		}
		else
		{
			text = $"{shortName,-27} -          ";
		}
		return text;
	}

	[HideInInspector]
	public string scenePath;

	public SceneLoader[] dependencies;

	public bool loadSync;

	public bool autoLoad = true;

	/// <summary>
	/// Shared by all instances and guards the queue check in LoadDependencies.
	/// </summary>
	private static object _lockObj = new object();

	private static bool doAutoReload = false;

	private AsyncOperation loadOperation;

	private AsyncOperation unloadOperation;

	private bool wasLoadedSynchronously;

	private bool isPreloadedInEditor;

	private string sceneName;

	private DynamicSceneLoadingSetup _dynamicLoadingSetup;

	/// <summary>
	/// Shared by all loaders and used only when sequential loading is enabled.
	/// </summary>
	private static Queue<SceneLoader> _loadingQueue;

	private static AsyncOperation _currentLoadOperation;
}
