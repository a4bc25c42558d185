/*
 * Boots a scene-loading demo: it registers placeholder prefabs by address and builder callbacks
 * for three scene paths, loads the boot scene, and runs frames until the activator reports
 * running. Along the way it prints state changes, progress and scene info. It then streams the
 * forest scene in, lists each placed element, unloads the scene and counts the "(Clone)" objects
 * left. BuildBoot sets the shared loadingScreen field, so Main reads it only after the boot scene
 * has loaded. Each wait loop is capped at 600 frames.
 */
using System;
using System.Linq;
using Geometric;
using Geometric.DynamicLoading;
using Geometric.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

// Does the engine's part for the boot and scene-loading flow, and the calls a game makes.
public static class Program
{
	/// <summary>
	/// Scenes are later found with GetSceneByPath, so these strings must match the registered paths
	/// exactly.
	/// </summary>
	const string BootPath = "Assets/Scenes/Boot.unity";
	const string TerrainPath = "Assets/Scenes/Terrain.unity";
	const string ForestPath = "Assets/Scenes/Forest.unity";
	/// <summary>
	/// Stays null until BuildBoot runs for the boot scene.
	/// </summary>
	static LoadingScreen loadingScreen;

	public static int Main()
	{
		// Placeholder prefabs: the loading bar (with a "BG" child) and two forest props.
		var bar = new GameObject("LoadingBar");
		new GameObject("BG").transform.SetParent(bar.transform, false);
		// This address must equal the _prefabAddress that BuildBoot writes into the LoadingScreen.
		Engine.RegisterAddressable("UI/LoadingBar", bar);
		Engine.RegisterAddressable("Props/Tree", new GameObject("Tree"));
		Engine.RegisterAddressable("Props/Rock", new GameObject("Rock"));

		// Builders are registered before any LoadScene call that needs them.
		Engine.AddSceneToBuild(BootPath, BuildBoot);
		Engine.AddSceneToBuild(TerrainPath, () => new GameObject("TerrainMesh"));
		Engine.AddSceneToBuild(ForestPath, BuildForest);

		SceneLoader.EnableAutoReload();
		SceneManager.LoadScene(BootPath);
		var activator = SceneActivator.instance;
		Console.WriteLine($"state: {activator.GetCurrentState()}");
		activator.stateChanged += state => Console.WriteLine($"state: {state}");

		int frames = 0;
		// Counts RunFrame calls: running after 3 calls prints 3, but hitting the cap prints 601,
		// because the failing check still increments.
		while (!activator.IsRunning && frames++ < 600)
			Engine.RunFrame();
		Console.WriteLine($"running after {frames} frames, progress {activator.LoadingProgress:0.##} ({activator.LoadingProgressTotal}/{activator.SceneLoaderCount} loaders)");
		for (int i = 0; i < SceneManager.sceneCount; i++)
			Console.WriteLine(SceneLoaderUtils.GetSceneInfo(SceneManager.GetSceneAt(i)));
		// Gives the loading screen up to five more frames to hide; BuildBoot sets its fade
		// duration to 0.
		for (int i = 0; i < 5 && loadingScreen.gameObject.activeSelf; i++)
			Engine.RunFrame();
		Console.WriteLine($"loading screen active: {loadingScreen.gameObject.activeSelf}");

		activator.LoadSceneDynamic(ForestPath, false);
		// Expects the forest scene to exist as soon as LoadSceneDynamic returns, with
		// ForestContent from BuildForest as its first root object.
		var setup = SceneManager.GetSceneByPath(ForestPath).GetRootGameObjects()[0].GetComponent<DynamicSceneLoadingSetup>();
		for (frames = 0; !setup.Loaded && frames < 600; frames++)
			Engine.RunFrame();
		Console.WriteLine($"forest streamed in {frames} frames:");
		foreach (var part in setup.Parts)
			foreach (var element in part.Elements)
				Console.WriteLine($"  {element.name} under {element.transform.parent.name} at {element.transform.position}");

		activator.UnloadSceneDynamic(ForestPath, false, false, true);
		for (frames = 0; SceneManager.GetSceneByPath(ForestPath).IsValid() && frames < 600; frames++)
			Engine.RunFrame();
		// Unity appends "(Clone)" to instantiated copies, so this counts streamed props still
		// alive.
		Console.WriteLine($"forest unloaded after {frames} frames; instances left: {GameObject.FindObjectsOfType<Transform>().Count(t => t.name.EndsWith("(Clone)"))}");
		return 0;
	}

	// The boot scene, as its scene file would build it.
	static void BuildBoot()
	{
		var canvas = new GameObject("LoadingCanvas", typeof(RectTransform));
		var group = canvas.AddComponent<CanvasGroup>();
		var barRoot = new GameObject("BarRoot", typeof(RectTransform));
		barRoot.transform.SetParent(canvas.transform, false);
		var screen = loadingScreen = canvas.AddComponent<LoadingScreen>();
		// FromJsonOverwrite fills the component's serialized fields; object references are given
		// as instanceID objects pointing at the CanvasGroup and the BarRoot transform.
		JsonUtility.FromJsonOverwrite($"{{\"_mainCanvas\":{{\"instanceID\":{group.GetInstanceID()}}},\"_prefabAddress\":\"UI/LoadingBar\"," +
			$"\"_prefabRoot\":{{\"instanceID\":{barRoot.transform.GetInstanceID()}}},\"_shouldFade\":true,\"_fadeDuration\":0}}", screen);

		var activatorObject = new GameObject("SceneActivator");
		var activator = activatorObject.AddComponent<SceneActivator>();
		activator.loadingCanvas = canvas;
		activator.timeoutFramesAfterLoading = 3;
		var terrain = AddLoader(activatorObject, TerrainPath, true);
		var forest = AddLoader(activatorObject, ForestPath, false);
		// Forest waits on Terrain, which loads synchronously while Forest does not.
		forest.dependencies = new[] { terrain };

		new GameObject("SceneLoaderTest").AddComponent<SceneLoaderTest>();
		new GameObject("FrameTimeConductor").AddComponent<FrameTimeConductor>();
	}

	static SceneLoader AddLoader(GameObject activator, string path, bool loadSync)
	{
		// Names the child "Terrain" or "Forest" after the scene file.
		var go = new GameObject(System.IO.Path.GetFileNameWithoutExtension(path));
		go.transform.SetParent(activator.transform, false);
		var loader = go.AddComponent<SceneLoader>();
		loader.scenePath = path;
		loader.loadSync = loadSync;
		return loader;
	}

	// The forest scene: a DynamicSceneLoadingSetup with two prefab groups under its content root.
	static void BuildForest()
	{
		var setupObject = new GameObject("ForestContent");
		var root = new GameObject("Props").transform;
		root.SetParent(setupObject.transform, false);
		var setup = setupObject.AddComponent<DynamicSceneLoadingSetup>();
		// One entry: the prefab under Props at (x, 0, 5), with identity rotation, unit scale and
		// active state.
		string Item(string prefab, float x) =>
			$"{{\"Root\":{{\"instanceID\":{root.GetInstanceID()}}},\"PrefabPath\":\"{prefab}\",\"ApplyTransformModifications\":true," +
			$"\"Position\":{{\"x\":{x},\"y\":0,\"z\":5}},\"Rotation\":{{\"x\":0,\"y\":0,\"z\":0,\"w\":1}},\"Scale\":{{\"x\":1,\"y\":1,\"z\":1}},\"InitialActiveState\":true}}";
		// Two groups: trees at x 1 and 2, then a rock at x 3.
		JsonUtility.FromJsonOverwrite($"{{\"_prefabsToLoad\":[{{\"Items\":[{Item("Props/Tree", 1)},{Item("Props/Tree", 2)}]}},{{\"Items\":[{Item("Props/Rock", 3)}]}}]}}", setup);
	}
}
