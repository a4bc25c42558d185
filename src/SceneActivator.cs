/*
 * Runs startup scene loading as a state machine driven from Update. It polls the registered
 * SceneLoader objects until every auto-loading scene is loaded and activated, then re-enables the
 * behaviours that asked to sleep and runs their wake-up actions once. After that it waits a set
 * number of frames, hides the loading UI and reaches Running. Behaviours join the sleep list
 * through SleepUntilScenesLoaded, and loaders join through RegisterSceneLoader. After startup, the
 * same loader list routes load and unload requests by scene path to a DynamicSceneLoadingQueue,
 * and callers reach the single live object through the static instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using Geometric.DynamicLoading;
using Geometric.UI;
using UnityEngine.SceneManagement;

public class SceneActivator : UniverseBehaviour
{
	/// <summary>
	/// Declaration order matters, because IsWakeUpDone compares with &gt;= so that every state from
	/// WakeUpDone onward counts as woken.
	/// </summary>
	public enum State
	{
		Boot,
		LoadingScenes,
		WakeUpBegin,
		WakeUpDone,
		BeforeFirstUpdate,
		TimeoutAfterLoading,
		Running
	}

	public event Action<State> stateChanged;
	public bool drawLoadingBar = true;
	/// <summary>
	/// Counted in Update calls while in TimeoutAfterLoading; with 60, the loading UI stays for 60
	/// frames after the wake-up actions have run.
	/// </summary>
	public int timeoutFramesAfterLoading = 60;
	public int switchTimeoutFramesAfterLoading = 180;
	private const string beforeFirstUpdateMethodName = "AfterSleepingBeforeFirstUpdate";
	private static SceneActivator instance_;
	private static bool loadingSaveState;
	private static List<String> _sceneExclusionList;

	/// <summary>
	/// Names are built when the entry is created, so the debug strings still describe the entry
	/// after the behaviour is destroyed or the references are cleared.
	/// </summary>
	private struct SleepBehaviour
	{
		public MonoBehaviour behaviour;
		public Action wakeupAction;
		public string nameAction;
		public string nameBehaviour;

		public SleepBehaviour( MonoBehaviour behaviour, Action wakeupAction )
		{
			this.behaviour = behaviour;
			this.wakeupAction = wakeupAction;

			if(wakeupAction != null)
			{
				var method = wakeupAction.Method;
				this.nameAction = method.DeclaringType.Name + "." + method.Name + ": " + ObjectUtils.ObjectName( behaviour.gameObject );
			}
			else
			{
				this.nameAction = "No action";
			}

			this.nameBehaviour = behaviour.GetType().Name + " " + ObjectUtils.ObjectName( behaviour.gameObject );
		}

		public string ToDebugStringWakeupAction()
		{
			if( behaviour != null )
				return nameAction;
			else
				return nameAction + " (behaviour == null)";
		}

		public string ToDebugStringBehaviour()
		{
			if( behaviour != null )
				return nameBehaviour;
			else
				return nameBehaviour + " (behaviour == null)";
		}
	}
	/// <summary>
	/// Filled only while the state is Boot, LoadingScenes or WakeUpBegin, and emptied once the
	/// wake-up actions have run.
	/// </summary>
	List<SleepBehaviour> sleepingBehaviours = new List<SleepBehaviour>();
	/// <summary>
	/// Lookups by scene path scan every entry, so loaders sharing a path all receive the same
	/// request.
	/// </summary>
	List<SceneLoader> loaders = new List<SceneLoader>( 64 );

	public Font debugFontMono;
	public bool debug;
	public GameObject loadingCanvas;

	State state;

	public State GetCurrentState() { return state; }

	int timeoutFrames;

	GUIStyle debugStyle;

	Texture2D texProgressBar;
	float loadProgress01;
	int loadProgressTotal;
	/// <summary>
	/// Stays -1 until the wake-up actions run; timeSinceWakingUp measures from this value.
	/// </summary>
	float timeAllWakeupCallsPerformed = -1f;
	private DynamicSceneLoadingQueue _dynamicSceneLoadingQueue;
	public static SceneActivator instance
	{
		get
		{
			return instance_;
		}
	}

	public static bool IsWakeUpDone
	{
		get
		{
			// Reads the static instance, so it needs a live SceneActivator to exist.
			return instance.state >= State.WakeUpDone;
		}
	}

	public bool IsRunning
	{
		get
		{
			return state == State.Running;
		}
	}
	public float LoadingProgress
	{
		get { return loadProgress01; }
	}

	public int LoadingProgressTotal
	{
		get { return loadProgressTotal; }
	}

	public int SceneLoaderCount { get { return loaders.Count; } }

	static public float startupTime
	{
		get;
		private set;
	}

	static public float timeSinceWakingUp
	{
		get
		{
			// Before Running this returns -1; e.g. actions ran at Time.time 12.5 and it is now 15,
			// giving 2.5.
			if( instance_.state != State.Running )
				return -1;

			return Time.time - instance_.timeAllWakeupCallsPerformed;
		}
	}

	private LoadingScreen _loadingScreen;
	
	public void HookLoadingScreen(LoadingScreen loadingScreen)
	{
		_loadingScreen = loadingScreen;
	}

	/// <summary>
	/// The loading canvas is shown only when scenes auto-load; otherwise it is hidden from the
	/// start.
	/// </summary>
	void Awake()
	{
		instance_ = this;

		if(loadingCanvas != null)
		{
			if(SceneLoader.IsAutoLoadEnabled)
			{
				loadingCanvas.SetActive(true);
			}
			else
			{
				loadingCanvas.SetActive(false);
			}
		}
		
		// Init Dynamic Scene Loading
		_dynamicSceneLoadingQueue = new DynamicSceneLoadingQueue();
	}

	/// <summary>
	/// Without auto-load the state stays Boot, and the first Update wakes everything, because
	/// CheckSceneLoadProgress then returns true at once.
	/// </summary>
	void Start()
	{
		if(SceneLoader.IsAutoLoadEnabled)
		{
			SetState( State.LoadingScenes );
		}
	}

	void OnDestroy()
	{
		instance_ = null;
	}

	void Update()
	{
		if(state == State.TimeoutAfterLoading)
		{
			timeoutFrames++;
			if( timeoutFrames >= timeoutFramesAfterLoading )
			{
				if(SceneLoader.IsAutoLoadEnabled)
				{
					// The hooked screen wins; otherwise a LoadingScreen on the canvas is hidden,
					// and failing that the canvas is deactivated.
					if(_loadingScreen != null)
					{
						_loadingScreen.Hide();
					}
					else if (loadingCanvas != null)
					{
						LoadingScreen legacyLoadingScreen = loadingCanvas.GetComponent<LoadingScreen>();
						if (legacyLoadingScreen)
						{
							legacyLoadingScreen.Hide();
						}
						else
						{
							loadingCanvas.SetActive(false);
						}
					}
				}
				SetState( State.Running );
			}
			return;
		}
		else if( state == State.Running )
		{
			return;
		}

		// In auto-load mode the actions run one frame after WakeUp re-enables the behaviours,
		// since WakeUp leaves the state at WakeUpDone. Without auto-load, both steps happen in the
		// same frame below.
		if(SceneLoader.IsAutoLoadEnabled && state == State.WakeUpDone)
		{
			InvokeWakeUpActions();
			SetState( State.TimeoutAfterLoading );
			timeoutFrames = 0;
			timeAllWakeupCallsPerformed = Time.time;
		}
		else if( CheckSceneLoadProgress() )
		{
			WakeUp();

			if(!SceneLoader.IsAutoLoadEnabled)
			{
				InvokeWakeUpActions();
				SetState( State.TimeoutAfterLoading );
				timeoutFrames = 0;
				timeAllWakeupCallsPerformed = Time.time;
			}
			
			Debug.ClearDeveloperConsole();
			Debug.developerConsoleVisible = false;
		}
	}

	/// <summary>
	/// The debug overlay replaces the loading bar, and the bar is drawn only on Repaint events, so
	/// it is not drawn again for layout or input events.
	/// </summary>
	void OnGUI()
	{
		if(debug && state != State.Running)
			DebugGUI();
		else if( Event.current.type == EventType.Repaint && ShouldDrawLoadingBar() )
			LoadingBarGUI();
	}

	bool ShouldDrawLoadingBar()
	{
		return (state != State.Running && drawLoadingBar);
	}

	/// <summary>
	/// Does nothing when no SceneActivator is alive, so the behaviour is not disabled and its
	/// action never runs.
	/// </summary>
	public static void SleepUntilScenesLoaded( MonoBehaviour behaviour, Action actionAfterStartBeforeUpdate = null )
	{
		if( instance_ != null )
			instance_.SleepUntilScenesLoadedInternal( behaviour, actionAfterStartBeforeUpdate );
	}

	public string GetScenesInfoString()
	{
		var count = SceneManager.sceneCountInBuildSettings;
		StringBuilder sb = new StringBuilder($"#SceneActivator#SceneActivator found these {count} Scenes:");
		for( int i = 0; i < count; i++ )
		{
			string path = SceneUtility.GetScenePathByBuildIndex( i );
			string onlyName = Path.GetFileNameWithoutExtension( path );
			// Each line holds the index right-aligned in 2 characters, the name left-aligned in
			// 56, then the full path.
			sb.Append($"\n {i,2}. {onlyName,-56} '{path}'");
		}
		return sb.ToString();
	}

	public static void SetLoadingSaveState()
	{
		loadingSaveState = true;
	}
	public static void SetSceneExclusionList(List<String> exclusionList)
	{
		_sceneExclusionList = exclusionList;
	}

	public static bool IsInExclusionList(String scenePath)
	{
		// A null list means no scene is excluded.
		return _sceneExclusionList != null && _sceneExclusionList.Contains(scenePath);
	}

	public void RegisterSceneLoader( SceneLoader sceneLoader )
	{
		loaders.Add( sceneLoader );
	}

	/// <summary>
	/// Turns off Physics.autoSimulation; WakeUp turns it back on in auto-load mode.
	/// </summary>
	public static void FreezePhysics()
	{
		Physics.autoSimulation = false;
	}

	public static void UnfreezePhysics()
	{
		Physics.autoSimulation = true;
	}

	public void SwitchLoadingUIMode(bool overlay)
	{
		if (loadingCanvas != null)
		{
			// Expects a Canvas component on loadingCanvas.
			loadingCanvas.GetComponent<Canvas>().renderMode = overlay ? RenderMode.ScreenSpaceOverlay : RenderMode.ScreenSpaceCamera;
		}
	}

	/// <summary>
	/// Each path is forwarded on its own; the whole call is ignored when the queue does not exist.
	/// </summary>
	public void LoadScenesDynamic(string[] scenePaths, bool immediate, bool waitForSafeZone = false)
	{
		if (_dynamicSceneLoadingQueue == null)
		{
			return;
		}
		
		for(int i = 0; i < scenePaths.Length; i++)
		{
			LoadSceneDynamic(scenePaths[i], immediate, waitForSafeZone);
		}
	}
	
	public void LoadSceneDynamic(string scenePath, bool immediate, bool waitForSafeZone = false)
	{
		if(_dynamicSceneLoadingQueue == null)
		{
			return;
		}
		
		// A path with no matching loader results in no request at all.
		foreach(SceneLoader loader in loaders)
		{
			if(loader.scenePath == scenePath)
			{
				if(immediate)
				{
					_dynamicSceneLoadingQueue.LoadSceneImmediate(loader);
				}
				else
				{
					_dynamicSceneLoadingQueue.EnqueueLoading(loader, waitForSafeZone);
				}
			}
		}
	}
	
	public void ForceFinishLoading(string scenePath)
	{
		if (_dynamicSceneLoadingQueue == null)
		{
			return;
		}
		
		foreach(SceneLoader loader in loaders)
		{
			if(loader.scenePath == scenePath)
			{
				_dynamicSceneLoadingQueue.ForceFinishLoad(loader);
			}
		}
	}
	
	public void UnloadScenesDynamic(IList<String> scenePaths, bool waitForSafeZone = false, bool unloadCompletely = false)
	{
		if (_dynamicSceneLoadingQueue == null)
		{
			return;
		}
		
		for(int i = 0; i < scenePaths.Count; i++)
		{
			UnloadSceneDynamic(scenePaths[i], false, waitForSafeZone, unloadCompletely);
		}
	}
	
	public void UnloadSceneDynamic(string scenePath, bool immediate = false, bool waitForSafeZone = false, bool unloadCompletely = false)
	{
		foreach(SceneLoader loader in loaders)
		{
			if(loader.scenePath == scenePath)
			{
				if(immediate)
				{
					_dynamicSceneLoadingQueue.UnloadSceneImmediate(loader, unloadCompletely);
				}
				else
				{
					_dynamicSceneLoadingQueue.EnqueueUnloading(loader, waitForSafeZone, unloadCompletely);
				}
			}
		}
	}
	
	public void ProcessDynamicLoadingWaitList()
	{
		if (_dynamicSceneLoadingQueue == null)
		{
			return;
		}
		
		_dynamicSceneLoadingQueue.ProcessWaitList();
	}

	public bool HasLoadingInWaitList()
	{
		if (_dynamicSceneLoadingQueue == null)
		{
			return false;
		}
		
		return _dynamicSceneLoadingQueue.HasLoadingInWaitList();
	}

	public bool HasPendingOperation(SceneLoader loader)
	{
		if (_dynamicSceneLoadingQueue == null)
		{
			return false;
		}
		
		return _dynamicSceneLoadingQueue.HasPendingOperation(loader);
	}

	void SleepUntilScenesLoadedInternal( MonoBehaviour behaviour, Action actionAfterStartBeforeUpdate )
	{
		// A request made from WakeUpDone onward is ignored, so the behaviour stays enabled and its
		// action is never called.
		if (state == State.Boot || state == State.LoadingScenes || state == State.WakeUpBegin)
		{
			SleepBehaviour sleepEntry = new SleepBehaviour(behaviour, actionAfterStartBeforeUpdate);
			sleepingBehaviours.Add(sleepEntry);

			if(SceneLoader.IsAutoLoadEnabled)
			{
				// Only auto-load mode disables the behaviour; otherwise it keeps running and only
				// its action is deferred.
				behaviour.enabled = false;
			}
		}
	}

	/// <summary>
	/// stateChanged fires on every call, even when the new state equals the old one.
	/// </summary>
	void SetState(State state)
	{
		this.state = state;
		if( stateChanged != null )
			stateChanged( state );
	}

	void InvokeWakeUpActions()
	{
		// Entered before the loaders refresh and the actions run, so listeners see this state
		// while those calls happen.
		SetState(State.BeforeFirstUpdate);

		foreach(SceneLoader loader in loaders)
		{
			loader.UpdateDynamicLoadingStatus();
		}

		// Each action is isolated by the catch, so one throwing action does not stop the rest; its
		// exception is logged.
		for( int i=0, n=sleepingBehaviours.Count; i<n; i++ )
		{
			SleepBehaviour sleeper = sleepingBehaviours[i];
			Action action = sleeper.wakeupAction;
			if( action != null )
			{
				try
				{
					action();
				}
				catch( System.Exception e )
				{
					Debug.LogException( e );
				}
			}

			// SleepBehaviour is a struct, so the changed copy must be written back for the list
			// entry to drop its references.
			sleeper.behaviour = null;
			sleeper.wakeupAction = null;
			sleepingBehaviours[i] = sleeper;
		}

		sleepingBehaviours.Clear();
	}

	/// <summary>
	/// A loader counts as done when it is loaded and activated, its scene does not exist, or it
	/// does not auto-load. E.g. 4 loaders with 3 done gives 0.75, a total of 3, and false.
	/// </summary>
	bool CheckSceneLoadProgress()
	{
		if(SceneLoader.IsAutoLoadEnabled)
		{
			bool ready = true;
			int numLoaded = 0;
			for( int i=0, n=loaders.Count; i<n; i++ )
			{
				SceneLoader loader = loaders[i];

				if( !loader.IsLoadedAndActivated() && loader.SceneExists() && loader.ShouldAutoLoad )
				{
					ready = false;
				}
				else
					numLoaded++;
			}
			// With no loaders nothing is left to load.
			loadProgress01 = loaders.Count == 0 ? 1f : ((float)numLoaded) / loaders.Count;
			loadProgressTotal = numLoaded;

			return ready;
		}
		else
			return true;
	}

	/// <summary>
	/// In auto-load mode this re-enables the sleepers, runs garbage collection, unfreezes physics
	/// and records startupTime; otherwise it only sets WakeUpDone.
	/// </summary>
	void WakeUp()
	{
		if(SceneLoader.IsAutoLoadEnabled)
		{
			SetState( State.WakeUpBegin );
	
			for( int i=0, n=sleepingBehaviours.Count; i<n; i++ )
			{
				MonoBehaviour b = sleepingBehaviours[i].behaviour;
				if( b != null )
					b.enabled = true;
			}
	
			UnityGCProcess();
	
			SetState( State.WakeUpDone );
			UnfreezePhysics();
	
			startupTime = Time.realtimeSinceStartup;
		}
		else
		{
			SetState( State.WakeUpDone );
		}
	}

	public SceneLoader GetLoader( string scenePath )
	{
		foreach( var loader in loaders )
		{
			if( loader.scenePath == scenePath )
				return loader;
		}

		return null;
	}

	void LoadingBarGUI()
	{
		if( texProgressBar == null )
		{
			// A 256×1 texture with clamp and point filtering, created once on first draw.
			texProgressBar = new Texture2D( 256, 1, TextureFormat.RGBA32, false );
			texProgressBar.wrapMode = TextureWrapMode.Clamp;
			texProgressBar.filterMode = FilterMode.Point;
		}

		int w = Screen.width;
		int h = Screen.height;

		// With integer division at 1920×1080, the bar sits at x 96 and y 982, with width 1728 and
		// height 18.
		GuiUtils.DrawProgressBar( new Rect( w / 20, h - h/11, w - w / 10, h / 60 ), texProgressBar, loadProgress01 );
	}

	void DebugGUI()
	{
		if(debugStyle == null)
		{
			debugStyle = new GUIStyle(GUI.skin.label);
			if( debugFontMono != null )
				debugStyle.font = debugFontMono;
		}

		GUILayout.BeginHorizontal();

		{
			const int numColumn = 3;
			// Rounds up so every loader is shown once; the last column may be shorter.
			int numRow = (loaders.Count + numColumn - 1) / numColumn;
			for(int j=0;  j<numColumn; j++)
			{
				GUILayout.BeginVertical( GUI.skin.box );

				GUILayout.Label("STATE: " + state.ToString(), debugStyle);
				// E.g. 7 loaders give numRow 3, so the columns show indices 0–2, 3–5 and 6.
				for(int i=j*numRow; i<numRow+j*numRow && i<loaders.Count; i++)
					GUILayout.Label(loaders[i].ToDebugString(), debugStyle);

				GUILayout.EndVertical();
			}
		}

		GUILayout.EndHorizontal();
	}

	float _resourcesUnloadStartTime;

	/// <summary>
	/// Asset unloading runs asynchronously under a coroutine. The managed heap is collected,
	/// finalizers are awaited, then it is collected again to free objects released by those
	/// finalizers.
	/// </summary>
	void UnityGCProcess()
	{
		_resourcesUnloadStartTime = Time.realtimeSinceStartup;
		var resourceOperation = Resources.UnloadUnusedAssets();
		StartCoroutine(WaitForResourcesAndReport(resourceOperation));
		
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
	}

	/// <summary>
	/// The coroutine ends when the unload operation completes.
	/// </summary>
	IEnumerator WaitForResourcesAndReport(AsyncOperation operation)
	{
		yield return operation;
	}
}
