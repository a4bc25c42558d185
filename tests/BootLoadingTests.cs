/*
 * Drives a boot scene through SceneActivator, LoadingScreen, SceneLoader and SceneLoaderUtils, and
 * checks what each frame leaves behind. Boot registers the loading-bar prefab, a boot scene and
 * the scenes its loaders name, then loads Boot. The boot scene holds a faded canvas loading
 * screen, an activator with one SceneLoader child per scene path, and a Sleeper. Each test then
 * plays frames with Engine.RunFrame or RunUntil. It reads the activator's recorded states, the
 * sleeper's log, the logged GUI draws, Debug logs and the scene list.
 */
using System.Collections.Generic;
using System.Linq;
using Geometric.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Boot loading, the loading screen and the scene loader utilities.
public class BootLoadingTests : EngineTest
{
	/// <summary>
	/// Registers a wake-up action in Awake and logs Start and its first Update, each with the
	/// activator's state, so its log shows the order in which it was started, woken and updated.
	/// </summary>
	public class Sleeper : MonoBehaviour
	{
		public List<string> log = new List<string>();
		/// <summary>
		/// The action records whether the component is enabled when woken; the test expects "wake
		/// True BeforeFirstUpdate", so the sleeper is on again before its actions run.
		/// </summary>
		void Awake() { SceneActivator.SleepUntilScenesLoaded(this, () => log.Add("wake " + enabled + " " + SceneActivator.instance.GetCurrentState())); }
		void Start() { log.Add("start"); }
		/// <summary>
		/// The cap of three entries keeps only the first Update, after "start" and the wake line.
		/// </summary>
		void Update() { if (log.Count < 3) log.Add("update " + SceneActivator.instance.GetCurrentState()); }
	}

	SceneActivator activator;
	Sleeper sleeper;
	LoadingScreen screen;
	CanvasGroup canvasGroup;
	/// <summary>
	/// Keyed by scene path and filled inside the boot scene's build callback, so it stays empty
	/// until LoadScene("Boot") has run.
	/// </summary>
	readonly Dictionary<string, SceneLoader> loaders = new Dictionary<string, SceneLoader>();
	readonly List<SceneActivator.State> states = new List<SceneActivator.State>();

	/// <summary>
	/// Loads a boot scene with loaders for A, B and the given extra paths; A loads synchronously
	/// and B depends on A.
	/// </summary>
	void Boot(params string[] extraScenes)
	{
		// The prefab the loading screen instantiates through the "UI/Bar" address; its BG and Fill
		// children are what the fade test inspects.
		var bar = new GameObject("Bar");
		Engine.RegisterAddressable("UI/Bar", bar);
		new GameObject("BG").transform.SetParent(bar.transform, false);
		new GameObject("Fill").transform.SetParent(bar.transform, false);
		// Runs when the boot scene loads, which is why activator, screen and the loaders are set
		// only after LoadScene below.
		Engine.AddSceneToBuild("Assets/Scenes/Boot.unity", () =>
		{
			var canvas = new GameObject("Canvas", typeof(RectTransform));
			canvasGroup = canvas.AddComponent<CanvasGroup>();
			screen = canvas.AddComponent<LoadingScreen>();
			// Both curve keys hold 0.5, so the canvas alpha reads 0.5 at any point of the fade;
			// the duration of 1000 keeps the fade going until a test sets it to 0.
			SetFields(screen, "{\"_mainCanvas\":" + Ref(canvasGroup) + ",\"_prefabAddress\":\"UI/Bar\",\"_prefabRoot\":" + Ref(canvas.transform) +
				",\"_shouldFade\":true,\"_fadeDuration\":1000,\"_fadeCurve\":{\"m_Keys\":[{\"time\":0,\"value\":0.5},{\"time\":1,\"value\":0.5}]}}");
			var go = new GameObject("Activator");
			activator = go.AddComponent<SceneActivator>();
			activator.loadingCanvas = canvas;
			activator.timeoutFramesAfterLoading = 2;
			// Each loader object is named after its file, e.g. "Assets/Scenes/Village.unity" gives
			// "Village", so A to D are the only one-letter loader names.
			foreach (var path in new[] { "Assets/Scenes/A.unity", "Assets/Scenes/B.unity" }.Concat(extraScenes))
			{
				var child = new GameObject(System.IO.Path.GetFileNameWithoutExtension(path));
				child.transform.SetParent(go.transform, false);
				var loader = loaders[path] = child.AddComponent<SceneLoader>();
				loader.scenePath = path;
			}
			loaders["Assets/Scenes/A.unity"].loadSync = true;
			loaders["Assets/Scenes/B.unity"].dependencies = new[] { loaders["Assets/Scenes/A.unity"] };
			sleeper = new GameObject("Sleeper").AddComponent<Sleeper>();
		});
		// A Ghost scene is left out of the build.
		foreach (var path in new[] { "Assets/Scenes/A.unity", "Assets/Scenes/B.unity" }.Concat(extraScenes).Where(p => !p.Contains("Ghost")))
			Engine.AddSceneToBuild(path, () => new GameObject("In" + System.IO.Path.GetFileNameWithoutExtension(path)));
		SceneLoader.EnableAutoReload();
		SceneManager.LoadScene("Boot");
		// Has to follow LoadScene, since activator is assigned only by the boot scene's callback.
		activator.stateChanged += states.Add;
	}

	[Fact]
	public void BootLoadsScenesSleepsAndWakesInOrder()
	{
		// Set before Boot so the X loader sees it as the boot scene builds; cleared in finally
		// because the list is static and would carry into later tests.
		SceneActivator.SetSceneExclusionList(new List<string> { "Assets/Scenes/X.unity" });
		try
		{
			Boot("Assets/Scenes/X.unity", "Assets/Scenes/Village.unity", "Assets/Scenes/Road.unity", "Assets/Scenes/Ghost.unity");
		}
		finally
		{
			SceneActivator.SetSceneExclusionList(null);
		}
		// Village loads its async dependency Road at once, which must then count as loaded.
		loaders["Assets/Scenes/Village.unity"].dependencies = new[] { loaders["Assets/Scenes/Road.unity"] };
		// A throwing wake-up action is reported; the actions after it still run.
		var woken = new List<string>();
		SceneActivator.SleepUntilScenesLoaded(sleeper, () => throw new System.InvalidOperationException("wake failed"));
		SceneActivator.SleepUntilScenesLoaded(sleeper, () => woken.Add("after"));
		// The sync loader loaded in Awake; the sleeper is off until every auto-load scene is in.
		Assert.True(SceneManager.GetSceneByPath("Assets/Scenes/A.unity").isLoaded);
		Assert.False(sleeper.enabled);
		// After one frame B is valid but not yet loaded, and the loading screen drew a texture in
		// that same frame.
		Engine.RunFrame();
		Assert.True(SceneManager.GetSceneByPath("Assets/Scenes/B.unity").IsValid());
		Assert.False(SceneManager.GetSceneByPath("Assets/Scenes/B.unity").isLoaded);
		Assert.False(sleeper.enabled);
		Assert.Contains(GUI.Drawn, d => d.kind == "DrawTexture" && d.frame == Time.frameCount);

		RunUntil(() => activator.IsRunning);
		// The sleeper log below shows that Start ran first, then the wake action in
		// BeforeFirstUpdate, then one Update during the timeout frames.
		Assert.Equal(new[] { SceneActivator.State.LoadingScenes, SceneActivator.State.WakeUpBegin, SceneActivator.State.WakeUpDone,
			SceneActivator.State.BeforeFirstUpdate, SceneActivator.State.TimeoutAfterLoading, SceneActivator.State.Running }, states);
		Assert.Equal(new[] { "start", "wake True BeforeFirstUpdate", "update TimeoutAfterLoading" }, sleeper.log);
		Assert.True(SceneManager.GetSceneByPath("Assets/Scenes/B.unity").isLoaded);
		Assert.Equal(1f, activator.LoadingProgress);
		Assert.Equal(new[] { "after" }, woken);
		// The Ghost loader only logged the engine's error, the throwing wake-up action its exception.
		Assert.Equal(new[] { "Error", "Exception: System.InvalidOperationException: wake failed" },
			Debug.Logged.Where(l => l.type != LogType.Log).Select(l => l.type == LogType.Error ? "Error" : l.type + ": " + l.message));
		// The excluded loader deactivated itself and its scene never loaded.
		Assert.False(loaders["Assets/Scenes/X.unity"].gameObject.activeSelf);
		Assert.False(SceneManager.GetSceneByPath("Assets/Scenes/X.unity").IsValid());

		// An activator with no loaders has nothing left to load.
		var bare = new GameObject("Bare").AddComponent<SceneActivator>();
		Engine.RunFrame();
		Engine.RunFrame();
		Assert.Equal(1f, bare.LoadingProgress);
	}

	[Fact]
	public void LoadingScreenShowsBarThenHidesAndFades()
	{
		Boot();
		// One frame instantiates the bar as the canvas's first child; the canvas stays fully
		// opaque while loading.
		Engine.RunFrame();
		var bar = screen.transform.GetChild(0);
		Assert.Equal("Bar(Clone)", bar.name);
		Assert.Equal(1f, canvasGroup.alpha);

		RunUntil(() => activator.IsRunning);
		// One frame after running, BG is hidden, Fill is shown and the alpha follows the flat
		// curve, while the screen stays active because the fade lasts 1000.
		Engine.RunFrame();
		Assert.False(bar.Find("BG").gameObject.activeSelf);
		Assert.True(bar.Find("Fill").gameObject.activeSelf);
		Assert.Equal(0.5f, canvasGroup.alpha);
		Assert.True(screen.gameObject.activeSelf);

		// With a zero duration the fade ends on the next frame: the screen deactivates and its
		// alpha returns to 1.
		SetFields(screen, "{\"_fadeDuration\":0}");
		Engine.RunFrame();
		Assert.False(screen.gameObject.activeSelf);
		Assert.Equal(1f, canvasGroup.alpha);
	}

	[Fact]
	public void SceneLoaderUtilsFindDescribeAndReload()
	{
		Boot("Assets/Scenes/C.unity", "Assets/Scenes/D.unity");
		// The debug overview shows every loader once across its three columns.
		activator.debug = true;
		Engine.RunFrame();
		// Each label drawn this frame, apart from the STATE lines, starts with a loader name, so
		// A, B, C, D in order shows that each loader appears once.
		Assert.Equal(new[] { "A", "B", "C", "D" }, GUI.Drawn.Where(d => d.frame == Time.frameCount && d.kind == "Label" && !d.text.StartsWith("STATE"))
			.Select(d => d.text.Split(' ')[0]));
		RunUntil(() => activator.IsRunning);
		// Root-level loaders, active or not, are left out.
		new GameObject("Loose").AddComponent<SceneLoader>();
		new GameObject("Spare").AddComponent<SceneLoader>().enabled = false;
		Assert.Equal(4, SceneLoaderUtils.GetMinimumSceneLoaderSet(true).Count(l => l.name.Length == 1));
		var extra = new GameObject("00Extra").AddComponent<SceneLoader>();
		var other = new GameObject("Other").AddComponent<SceneLoader>();
		other.transform.SetParent(new GameObject("Group").transform);
		var minimum = SceneLoaderUtils.GetMinimumSceneLoaderSet(false);
		// The expected set has the root-level 00Extra, but not Loose, Spare or Other, which sits
		// under Group.
		Assert.Equal(new[] { "00Extra", "A", "B", "C", "D" }, minimum.Select(l => l.name).OrderBy(n => n));
		// The expected text gives the scene name, path, build index, and the root objects' names
		// in braces.
		Assert.Equal("Scene 'Boot' path:Assets/Scenes/Boot.unity buildIdx:0 {Canvas, Activator, Sleeper}",
			SceneLoaderUtils.GetSceneInfo(SceneManager.GetSceneByName("Boot")));
		Assert.Equal("[Invalid Scene]", SceneLoaderUtils.GetSceneInfo(SceneManager.GetSceneByName("Nowhere")));

		// The two audio scenes stay; everything else unloads and build index 1 loads again.
		Engine.AddSceneToBuild("Assets/Audio/Audio-Music.unity");
		Engine.AddSceneToBuild("Assets/Audio/Universe_Ch1_Audio.unity");
		SceneManager.LoadScene("Audio-Music", LoadSceneMode.Additive);
		SceneManager.LoadScene("Universe_Ch1_Audio", LoadSceneMode.Additive);
		// Build index 1 is A, the first scene added after Boot at index 0, so A is the only
		// non-audio scene left after the next frame.
		var main = SceneLoaderUtils.UnloadNormalScenesAndReloadMainScene();
		Engine.RunFrame();
		var names = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
		Assert.Equal(new[] { "A", "Audio-Music", "Universe_Ch1_Audio" }, names.OrderBy(n => n));
		Assert.True(main.isLoaded);
		Assert.Equal(1, main.buildIndex);
	}
}
