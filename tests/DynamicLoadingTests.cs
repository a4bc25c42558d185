/*
 * Exercises scene streaming and the asset loading beneath it. Boot builds a boot scene with an
 * activator holding a non-auto-loading SceneLoader per path and a FrameTimeConductor. It also
 * registers Forest, Meadow and Desert; Forest and Desert stream prefab groups under their roots
 * through DynamicSceneLoadingSetup. Tests drive dynamic loads, unloads, force-finishes and the
 * wait list, as well as the report, CustomDynamicLoadingSet, the Addressables and Resources
 * loaders, AssetManager usage tracking and FrameTimeConductor. They play frames and read the
 * instances, the scene state and AssetManager's shared requests. The constructor first clears
 * static state, since xUnit builds a new instance for every test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Geometric;
using Geometric.AssetManagement;
using Geometric.DynamicLoading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Op = Geometric.FrameTimeConductor.Operation;

public class DynamicLoadingTests : EngineTest
{
	const string Forest = "Assets/Scenes/Forest.unity", Meadow = "Assets/Scenes/Meadow.unity", Desert = "Assets/Scenes/Desert.unity";
	/// <summary>
	/// The rotation every Item asks for, 90 degrees about y: both nonzero components are sin 45° =
	/// cos 45° ≈ 0.7071068.
	/// </summary>
	static readonly Quaternion Turn = new Quaternion(0, 0.7071068f, 0, 0.7071068f);
	SceneActivator activator;

	/// <summary>
	/// Runs before each test; the private static fields are set to null by reflection, so the next
	/// access creates fresh objects.
	/// </summary>
	public DynamicLoadingTests()
	{
		// The project's own singletons outlive Engine.Reset: each test starts with fresh ones.
		typeof(AssetManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(DynamicLoadingSettingsContainer).GetField("_cachedContainer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		DynamicSceneLoadingSetup.ClearDynamicLoadingReport();
	}

	/// <summary>
	/// AssetManager's live requests keyed by address; an empty dictionary means every request has
	/// been released.
	/// </summary>
	static Dictionary<string, AssetRequest> Requests => AssetManager.Instance.GetAllRequests();

	/// <summary>
	/// The setup component on Forest's first root object, or null when the scene has no roots or
	/// that root lacks one.
	/// </summary>
	static DynamicSceneLoadingSetup Setup() =>
		SceneManager.GetSceneByPath(Forest).GetRootGameObjects().FirstOrDefault()?.GetComponent<DynamicSceneLoadingSetup>();

	// A streamed item at (x, 0, 5), turned 90 degrees about y, scale 2.
	static string Item(Transform root, string prefab, int x) =>
		$$"""{"Root":{{Ref(root)}},"PrefabPath":"{{prefab}}","ApplyTransformModifications":true,"Position":{"x":{{x}},"y":0,"z":5}""" +
		$$""","Rotation":{"x":0,"y":0.7071068,"z":0,"w":0.7071068},"Scale":{"x":2,"y":2,"z":2},"InitialActiveState":true}""";

	/// <summary>
	/// Position is compared with == and printed on failure; rotation and scale must equal those
	/// Item asks for, showing the transform modifications were applied.
	/// </summary>
	static void AssertInstance(GameObject go, string name, string parent, Vector3 position)
	{
		Assert.Equal(name, go.name);
		Assert.Equal(parent, go.transform.parent.name);
		Assert.True(go.transform.position == position, go.transform.position.ToString());
		Assert.True(go.transform.rotation == Turn && go.transform.localScale == new Vector3(2, 2, 2));
	}

	// Boot scene: an activator with a (not auto-loaded) loader per path, and the frame conductor. Forest streams two
	// groups: two trees under "Trees", a rock under "Rocks" (which sits at y = 3, so positions are world space).
	void Boot(params string[] paths)
	{
		// The registered objects' names are why the instances come out as "Tree(Clone)" and
		// "Rock(Clone)".
		Engine.RegisterAddressable("Props/Tree", new GameObject("Tree"));
		Engine.RegisterAddressable("Props/Rock", new GameObject("Rock"));
		Engine.AddSceneToBuild("Assets/Scenes/Boot.unity", () =>
		{
			var go = new GameObject("SceneActivator");
			activator = go.AddComponent<SceneActivator>();
			foreach (var path in paths)
			{
				var child = new GameObject(Path.GetFileNameWithoutExtension(path));
				child.transform.SetParent(go.transform, false);
				var loader = child.AddComponent<SceneLoader>();
				loader.scenePath = path;
				// With autoLoad off, each scene loads only through the activator's dynamic calls
				// in the tests.
				loader.autoLoad = false;
			}
			new GameObject("FrameTimeConductor").AddComponent<FrameTimeConductor>();
		});
		Engine.AddSceneToBuild(Forest, () =>
		{
			var content = new GameObject("ForestContent");
			var trees = new GameObject("Trees").transform;
			var rocks = new GameObject("Rocks").transform;
			trees.SetParent(content.transform, false);
			rocks.SetParent(content.transform, false);
			rocks.localPosition = new Vector3(0, 3, 0);
			// The first group's TotalGameObjects 4 and MaxDepth 2 come back in the report row
			// "Forest,0,2,1,4,0,0,2"; the second group sets neither and its row has 0 in those
			// places.
			SetFields(content.AddComponent<DynamicSceneLoadingSetup>(), "{\"_prefabsToLoad\":[{\"TotalGameObjects\":4,\"MaxDepth\":2,\"Items\":[" +
				Item(trees, "Props/Tree", 1) + "," + Item(trees, "Props/Tree", 2) + "]},{\"Items\":[" + Item(rocks, "Props/Rock", 3) + "]}]}");
		});
		Engine.AddSceneToBuild(Meadow, () => new GameObject("Grass"));
		// Desert streams an empty group, a group whose prefab is missing, and a rock under "Dunes".
		Engine.AddSceneToBuild(Desert, () =>
		{
			var dunes = new GameObject("Dunes");
			SetFields(dunes.AddComponent<DynamicSceneLoadingSetup>(), "{\"_prefabsToLoad\":[{\"Items\":[]},{\"Items\":[" +
				Item(dunes.transform, "Props/Missing", 1) + "]},{\"Items\":[" + Item(dunes.transform, "Props/Rock", 2) + "]}]}");
		});
		SceneManager.LoadScene("Assets/Scenes/Boot.unity");
		Engine.RunFrame(); // the loaders register with the activator in Start
	}

	[Fact]
	public void LoadSceneDynamicStreamsTheGroupsUnderTheirRootsAndUnloadDestroysThemAndReleasesTheRequests()
	{
		Boot(Forest);
		var loader = activator.GetLoader(Forest);
		activator.LoadSceneDynamic(Forest, false);
		RunUntil(() => loader.IsFullyLoaded);
		var setup = Setup();
		Assert.True(setup.Loaded);
		var parts = setup.Parts.Select(p => p.Elements).ToArray();
		// Two groups: two trees in the first, one rock in the second.
		Assert.Equal(new[] { 2, 1 }, parts.Select(e => e.Length));
		AssertInstance(parts[0][0], "Tree(Clone)", "Trees", new Vector3(1, 0, 5));
		AssertInstance(parts[0][1], "Tree(Clone)", "Trees", new Vector3(2, 0, 5));
		AssertInstance(parts[1][0], "Rock(Clone)", "Rocks", new Vector3(3, 0, 5));
		// Only two addresses, since both trees share the Props/Tree request.
		Assert.Equal(new[] { "Props/Rock", "Props/Tree" }, Requests.Keys.OrderBy(k => k));

		// Unloading the assets keeps the scene; loading again streams into it anew.
		activator.UnloadSceneDynamic(Forest);
		RunUntil(() => !loader.IsFullyLoaded);
		// Checked with == null rather than Assert.Null, so destroyed instances count as gone.
		Assert.All(parts.SelectMany(e => e), e => Assert.True(e == null));
		Assert.False(setup.Loaded);
		Assert.Empty(Requests);
		Assert.True(SceneManager.GetSceneByPath(Forest).isLoaded);
		// Force-finished in its first frames, while the stats take their baseline, it loads every group at once.
		activator.LoadSceneDynamic(Forest, false);
		Engine.RunFrame();
		activator.ForceFinishLoading(Forest);
		Assert.True(loader.IsFullyLoaded);
		// All three instances exist as soon as ForceFinishLoading returns, with no further frame
		// played.
		Assert.Equal(3, setup.Parts.Sum(p => p.Elements.Count(e => e != null)));
		// An immediate unload destroys the instances and releases the requests at once.
		activator.UnloadSceneDynamic(Forest, true);
		Engine.RunFrame();
		Assert.Empty(setup.Parts);
		Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.EndsWith("(Clone)"));
		Assert.Empty(Requests);
		// Unloaded at once while streaming, the load is finished first and the queue goes on.
		activator.LoadSceneDynamic(Forest, false);
		// Waits until streaming is partway through: both groups exist and the first tree is
		// instantiated.
		RunUntil(() => setup.Parts.Count == 2 && setup.Parts[0].Elements[0] != null);
		activator.UnloadSceneDynamic(Forest, true);
		Engine.RunFrame();
		Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.EndsWith("(Clone)"));
		activator.LoadSceneDynamic(Forest, false);
		RunUntil(() => loader.IsFullyLoaded);

		// A complete unload also unloads the scene, so the scene stops being valid.
		activator.UnloadSceneDynamic(Forest, unloadCompletely: true);
		RunUntil(() => !SceneManager.GetSceneByPath(Forest).IsValid());
		Assert.False(loader.IsFullyLoaded);
		Assert.Empty(Requests);
	}

	[Fact]
	public void QueueRunsOneOperationAtATimeForceFinishCompletesTheRunningOneAndTheWaitListCancelsOpposites()
	{
		Boot(Forest, Meadow, Desert);
		// Load only: instances are still kept in their slots while streaming, so force-finish makes only the rest.
		DynamicLoadingSettingsContainer.Load().OperationMode = DynamicLoadingOperationMode.LoadOnly;
		var meadow = activator.GetLoader(Meadow);
		// The third argument holds the load in the wait list: a frame later it is still pending
		// and Meadow has not started loading.
		activator.LoadSceneDynamic(Meadow, false, true);
		Engine.RunFrame();
		Assert.True(activator.HasLoadingInWaitList() && activator.HasPendingOperation(meadow));
		Assert.False(SceneManager.GetSceneByPath(Meadow).IsValid());
		activator.UnloadSceneDynamic(Meadow, false, true); // cancels the held load
		Assert.False(activator.HasLoadingInWaitList() || activator.HasPendingOperation(meadow));
		// Held again so that processing the wait list releases it behind Forest.
		activator.LoadSceneDynamic(Meadow, false, true);

		activator.LoadSceneDynamic(Forest, false);
		activator.ProcessDynamicLoadingWaitList(); // the meadow queues behind the forest
		RunUntil(() => Object.FindObjectsOfType<Transform>().Any(t => t.name == "Tree(Clone)"));
		// Kept to check that force-finishing keeps the instance already in its slot instead of
		// making a new one.
		var firstTree = Setup().Parts[0].Elements[0];
		Assert.False(SceneManager.GetSceneByPath(Meadow).IsValid());
		Assert.True(activator.HasPendingOperation(meadow) && !activator.HasLoadingInWaitList());

		activator.UnloadSceneDynamic(Meadow, true); // immediate: the queued meadow does not start
		activator.ForceFinishLoading(Meadow); // not running: ignored
		Assert.False(Setup().Loaded || meadow.IsFullyLoaded || SceneManager.GetSceneByPath(Meadow).IsValid());
		// ForceFinishLoading on the running Forest completes it before returning.
		activator.ForceFinishLoading(Forest);
		Assert.True(Setup().Loaded && activator.GetLoader(Forest).IsFullyLoaded);
		Assert.Same(firstTree, Setup().Parts[0].Elements[0]);
		Assert.True(SceneManager.GetSceneByPath(Meadow).IsValid()); // the next operation started
		RunUntil(() => meadow.IsFullyLoaded);
		// Exactly Forest's three instances: force-finish made only the ones still missing, and
		// Meadow adds none.
		Assert.Equal(new[] { "Tree(Clone)", "Tree(Clone)", "Rock(Clone)" },
			Object.FindObjectsOfType<Transform>().Where(t => t.name.EndsWith("(Clone)")).Select(t => t.name));
		AssertInstance(Setup().Parts[1].Elements[0], "Rock(Clone)", "Rocks", new Vector3(3, 0, 5));
		// Past an empty group, force-finish still reads each group's assets from that group's own loader.
		activator.LoadSceneDynamic(Desert, false);
		// Waits until the Desert rock exists, that is, past the empty group and the group with the
		// missing prefab.
		RunUntil(() => Object.FindObjectsOfType<Transform>().Any(t => t.name == "Rock(Clone)" && t.parent.name == "Dunes"));
		activator.ForceFinishLoading(Desert);
		Assert.True(activator.GetLoader(Desert).IsFullyLoaded);
		// A single Dunes rock shows that force-finish did not instantiate the rock a second time.
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Rock(Clone)" && t.parent.name == "Dunes");
	}

	[Fact]
	public void ReportHasTheHeaderAndOneRowPerLoadedPart()
	{
		Boot(Forest);
		// A load without stats after a gathered one adds no row and leaves the gathered rows.
		var settings = DynamicLoadingSettingsContainer.Load();
		activator.LoadSceneDynamic(Forest, false);
		RunUntil(() => activator.GetLoader(Forest).IsFullyLoaded);
		activator.UnloadSceneDynamic(Forest);
		RunUntil(() => !activator.GetLoader(Forest).IsFullyLoaded);
		settings.GatherStats = false;
		activator.LoadSceneDynamic(Forest, false);
		RunUntil(() => activator.GetLoader(Forest).IsFullyLoaded);
		settings.GatherStats = true;
		// Reports are written next to the console log; files already there are noted so that the
		// new report is found by difference, and it is deleted after reading.
		var folder = new DirectoryInfo(Path.GetDirectoryName(DebugUtils.GetConsoleLogPath("x")));
		var before = folder.Exists ? folder.GetFiles("dynamic_loading_report_*.txt").Select(f => f.Name).ToList() : new List<string>();
		DynamicSceneLoadingSetup.WriteDynamicLoadingReport();
		var file = folder.GetFiles("dynamic_loading_report_*.txt").Single(f => !before.Contains(f.Name));
		var lines = File.ReadAllLines(file.FullName);
		file.Delete();
		// A header and one row per Forest part; the load without stats added no rows.
		Assert.Equal(3, lines.Length);
		Assert.Equal(SceneLoadingStats.GetCSVHeaders(), lines[0]);
		Assert.StartsWith("Scene,Part,Number of Elements,LoadAsync calls,", lines[0]);
		// Scene, part, elements, LoadAsync calls (one shared request for both trees), then the group's metadata.
		Assert.StartsWith("Forest,0,2,1,4,0,0,2,", lines[1]);
		Assert.StartsWith("Forest,1,1,1,0,0,0,0,", lines[2]);
		// Every line, the header included, has 24 comma-separated fields.
		Assert.All(lines, line => Assert.Equal(24, line.Split(',').Length));
		// Writing the report leaves no latest stats behind.
		Assert.Empty(DynamicSceneLoadingSetup.LatestDynamicLoadingStats);

		// A part loading for 250 frames with a time recorded only in its first still reports; a time recorded while
		// unloading a part never measured lands on no other part.
		var stats = new SceneLoadingStats("Long", 2);
		stats.BeginPartLoadMeasurement(0);
		stats.RecordPartOperationTime(SceneLoadOperationType.ResourceRequestGetAsset, 1);
		for (int i = 0; i < 250; i++) Engine.RunFrame();
		stats.EndPartLoadMeasurement();
		stats.BeginUnloadMeasurement(1);
		stats.RecordPartOperationTime(SceneLoadOperationType.ResourceRequestGetAsset, 5);
		var report = new StringWriter();
		stats.WriteReport(report);
		// Fields 11 and 12 of the written report read 1, the time recorded in part 0's first
		// frame, and 251, after 250 frames between begin and end; the 5 recorded during part 1's
		// unload is in neither.
		Assert.Equal(new[] { "1", "251" }, report.ToString().Split(',')[11..13]);
	}

	[Fact]
	public void CustomLoadingSetInstantiatesItsGroupsAndUnloadingDestroysThemAndReleasesItsRequests()
	{
		Engine.RegisterAddressable("Props/Tree", new GameObject("Tree"));
		new GameObject("FrameTimeConductor").AddComponent<FrameTimeConductor>();
		var root = new GameObject("Garden").transform;
		// Built inactive so the fields are set before the component is enabled; activating it then
		// loads only when _loadOnEnable is true.
		CustomDynamicLoadingSet NewSet(bool loadOnEnable)
		{
			var go = new GameObject("Set");
			go.SetActive(false);
			var set = go.AddComponent<CustomDynamicLoadingSet>();
			SetFields(set, $"{{\"_loadOnEnable\":{(loadOnEnable ? "true" : "false")},\"_loadingGroups\":[{{\"Items\":[{Item(root, "Props/Tree", 1)}]}}]}}");
			go.SetActive(true);
			return set;
		}
		var onEnable = NewSet(true);
		var manual = NewSet(false);
		Engine.RunFrame();
		// After a frame, the set without _loadOnEnable has loaded nothing until LoadAssets is
		// called.
		Assert.False(manual.Loaded);
		manual.LoadAssets();
		RunUntil(() => onEnable.Loaded && manual.Loaded);
		// Both sets put their tree under the same Garden root, at the position Item asks for.
		Assert.Equal(2, root.childCount);
		AssertInstance(root.GetChild(0).gameObject, "Tree(Clone)", "Garden", new Vector3(1, 0, 5));
		AssertInstance(root.GetChild(1).gameObject, "Tree(Clone)", "Garden", new Vector3(1, 0, 5));

		onEnable.gameObject.SetActive(false); // unloads; the other set still holds the request
		Engine.RunFrame();
		Assert.False(onEnable.Loaded);
		Assert.Equal(1, root.childCount);
		Assert.True(Requests.ContainsKey("Props/Tree"));
		Object.Destroy(manual.gameObject); // a loaded set unloads when destroyed
		RunUntil(() => root.childCount == 0);
		// Once both sets have unloaded, no client holds Props/Tree and its request is gone.
		Assert.Empty(Requests);
	}

	[Fact]
	public void LoadersShareOneRequestFailuresReachTheirClientsAndTheLastClientReleasesIt()
	{
		var tree = new GameObject("Tree");
		Engine.RegisterAddressable("Props/Tree", tree);
		var a = new AddressablesAssetLoader<GameObject>();
		var b = new AddressablesAssetLoader<GameObject>();
		var missing = new AddressablesAssetLoader<GameObject>();
		var group = new AddressablesAssetGroupLoader<GameObject>();
		var events = new List<string>();
		a.OnSuccess += g => events.Add("a " + g.name);
		b.OnSuccess += g => events.Add("b " + g.name);
		missing.OnFailure += () => events.Add("missing failed");
		group.OnSingleSuccess += s => events.Add("group got " + s);
		group.OnSingleFailure += s => events.Add("group failed " + s);
		group.OnDone += () => events.Add("group done");
		// Both loaders join one request for Props/Tree, as the single entry below shows.
		a.LoadAsset("Props/Tree");
		b.LoadAsset("Props/Tree");
		// Kept so the end of the test can check that releasing the request resets it.
		var request = Requests["Props/Tree"];
		Assert.Single(Requests);
		group.RegisterAsset("Props/Tree");
		group.RegisterAsset("Props/Missing");
		group.LoadAll();
		missing.LoadAsset("Props/Missing");
		// The group joins the Tree request and adds Props/Missing, which the missing loader then
		// joins: two requests in all.
		Assert.Equal(2, Requests.Count);
		// Nothing is reported before a frame is played; the results arrive in the next frame, in
		// the order below.
		Assert.Empty(events);
		Engine.RunFrame();
		Assert.Equal(new[] { "a Tree", "b Tree", "group got Props/Tree", "group failed Props/Missing", "group done", "missing failed" }, events);
		Assert.Same(tree, a.GetAsset());
		Assert.Same(tree, group.GetAsset("Props/Tree"));
		Assert.Equal(AssetRequestStatus.Completed, group.Status);
		Assert.Equal(AssetRequestStatus.Failed, group.GetStatus("Props/Missing"));
		Assert.Equal(AssetRequestStatus.Failed, missing.Status);
		// A group joining finished requests is told alone, and is done once.
		var late = new AddressablesAssetGroupLoader<GameObject>();
		late.OnSingleSuccess += s => events.Add("late got " + s);
		late.OnDone += () => events.Add("late done");
		late.RegisterAsset("Props/Tree");
		late.RegisterAsset("Props/Missing");
		events.Clear();
		late.LoadAll();
		// Both events fire inside LoadAll because the requests are already finished; the failed
		// Missing shows nothing here, as late has no failure handler.
		Assert.Equal(new[] { "late got Props/Tree", "late done" }, events);
		late.Clear();

		// Each Clear drops one client, and a request leaves the manager only when its last client
		// clears: Missing after group and missing, Tree after a, late, group and b.
		a.Clear();
		group.Clear();
		Assert.Equal(2, Requests.Count);
		missing.Clear();
		Assert.Equal(new[] { "Props/Tree" }, Requests.Keys);
		b.Clear();
		Assert.Empty(Requests);
		// The released request no longer holds the asset and is back to Default.
		Assert.True(request.Asset == null && request.Status == AssetRequestStatus.Default);
	}

	[Fact]
	public void ImmediateAndForcedLoadsFinishAtOnceAndDropFailedRequests()
	{
		var rock = new GameObject("Rock");
		var bush = new GameObject("Bush");
		var tree = new GameObject("Tree");
		Engine.RegisterResource("Props/Rock", rock);
		Engine.RegisterResource("Props/Bush", bush);
		Engine.RegisterAddressable("Props/Tree", tree);
		var resources = new ResourcesAssetGroupLoader<GameObject>();
		resources.RegisterAsset("Props/Rock");
		resources.RegisterAsset("Props/Nothing");
		// The missing "Props/Nothing" entry does not stop the group from reporting Completed.
		resources.LoadAllImmediately();
		Assert.Same(rock, resources.GetAsset("Props/Rock"));
		Assert.Equal(AssetRequestStatus.Completed, resources.Status);
		var empty = new AddressablesAssetGroupLoader<GameObject>();
		empty.LoadAllImmediately(); // nothing registered: nothing to load, and done
		Assert.Equal(AssetRequestStatus.Completed, empty.Status);

		var forced = new AddressablesAssetGroupLoader<GameObject>();
		forced.RegisterAsset("Props/Tree");
		forced.RegisterAsset("Props/Missing");
		forced.LoadAll();
		// ForceEndAllRequests finishes the pending loads before it returns, without a frame being
		// played.
		forced.ForceEndAllRequests();
		Assert.Same(tree, forced.GetAsset("Props/Tree"));
		Assert.Equal(AssetRequestStatus.Completed, forced.Status);
		var forcedResources = new ResourcesAssetGroupLoader<GameObject>();
		forcedResources.RegisterAsset("Props/Bush");
		forcedResources.LoadAll();
		forcedResources.ForceEndAllRequests();
		Assert.Same(bush, forcedResources.GetAsset("Props/Bush"));
		Assert.Equal(AssetRequestStatus.Completed, forcedResources.GetStatus("Props/Bush"));
		forcedResources.Clear();
		var immediate = new AddressablesAssetGroupLoader<GameObject>();
		immediate.RegisterAsset("Props/Gone");
		immediate.LoadAllImmediately();
		Assert.Equal(AssetRequestStatus.Completed, immediate.Status);
		// A failed request loses its only client and leaves the manager.
		Assert.Equal(new[] { "Props/Rock", "Props/Tree" }, Requests.Keys.OrderBy(k => k));

		// Resources loads asynchronously on the next frame, and a missing asset fails; a done request serves a new client at once.
		GameObject gotBush = null, gotRock = null;
		var single = new ResourcesAssetLoader<GameObject>();
		single.OnSuccess += g => gotBush = g;
		single.LoadAsset("Props/Bush");
		var again = new ResourcesAssetLoader<GameObject>();
		again.OnSuccess += g => gotRock = g;
		again.LoadAsset("Props/Rock");
		// Rock's request has already completed, so the success handler runs inside LoadAsset;
		// Bush's waits for the next frame.
		Assert.Same(rock, gotRock);
		Assert.Null(gotBush);
		var lost = new ResourcesAssetLoader<GameObject>();
		lost.LoadAsset("Props/Nowhere");
		Engine.RunFrame();
		Assert.Same(bush, gotBush);
		Assert.Equal(AssetRequestStatus.Failed, lost.Status);
	}

	/// <summary>
	/// Counts how often it is told that its asset was unloaded.
	/// </summary>
	class UsageHandler : IAssetUsageHandler
	{
		public int Unloaded;
		public void OnAssetUnloaded() { Unloaded++; }
	}

	[Fact]
	public void RemovingAnAssetUsageNotifiesItsOtherUsers()
	{
		var asset = new GameObject("Texture");
		UsageHandler a = new UsageHandler(), b = new UsageHandler(), c = new UsageHandler();
		var manager = AssetManager.Instance;
		manager.RegisterAssetUsage(asset, a);
		manager.RegisterAssetUsage(asset, b);
		// Registered for a null asset, so it shares no asset with a or b.
		manager.RegisterAssetUsage(null, c);
		manager.RemoveAssetUsage(asset, a);
		// Removing a's usage notifies b, the other user of the same asset; neither a itself nor c
		// hears anything.
		Assert.Equal(new[] { 0, 1, 0 }, new[] { a.Unloaded, b.Unloaded, c.Unloaded });
		manager.RemoveAssetUsage(new GameObject("Other"), b); // not tracked: nothing happens
		manager.RemoveAssetUsage(asset, b);
		// With b the last user of the asset, removing it notifies no one.
		Assert.Equal(new[] { 0, 1, 0 }, new[] { a.Unloaded, b.Unloaded, c.Unloaded });
	}

	[Fact]
	public void FrameTimeConductorGivesTheFrameToTheHigherPriorityOperation()
	{
		var conductor = new GameObject("FrameTimeConductor").AddComponent<FrameTimeConductor>();
		// The component sets itself as the static Instance.
		Assert.Same(conductor, FrameTimeConductor.Instance);
		Engine.RunFrame();
		// Repeated calls for the running DynamicLoading operation are granted; passing false for
		// the second argument refuses the next one.
		Assert.True(conductor.TryPerformOperationInFrame(Op.DynamicLoading));
		Assert.True(conductor.TryPerformOperationInFrame(Op.DynamicLoading));
		Assert.False(conductor.TryPerformOperationInFrame(Op.DynamicLoading, false));
		Assert.False(conductor.TryPerformOperationInFrame(Op.Culling)); // takes the frame for its next call
		Assert.False(conductor.TryPerformOperationInFrame(Op.DynamicLoading));
		Assert.True(conductor.TryPerformOperationInFrame(Op.Culling));
		conductor.SetOperationDone(Op.DynamicLoading); // not the running one: ignored
		Assert.Equal(Op.Culling, conductor.CurrentOperation);
		Assert.False(conductor.TryPerformOperationInFrame(Op.Saving, false)); // takes the frame without multiples
		Assert.True(conductor.TryPerformOperationInFrame(Op.Saving, false));
		Assert.False(conductor.TryPerformOperationInFrame(Op.Saving, false));
		conductor.SetOperationDone(Op.Saving);
		Engine.RunFrame();
		// In a new frame, after Saving is done, Culling gets the frame again; finishing it leaves
		// no current operation but records Culling as the latest.
		Assert.True(conductor.TryPerformOperationInFrame(Op.Culling));
		conductor.SetOperationDone(Op.Culling);
		Assert.Equal(Op.None, conductor.CurrentOperation);
		Assert.Equal(Op.Culling, conductor.LatestOperation);
		Assert.False(conductor.TryPerformOperationInFrame(Op.Saving)); // nothing else starts this frame
		Engine.RunFrame();
		// In the next frame Saving runs and becomes the latest operation.
		Assert.True(conductor.TryPerformOperationInFrame(Op.Saving));
		Assert.Equal(Op.Saving, conductor.LatestOperation);
	}
}
