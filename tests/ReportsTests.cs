/*
 * Checks the report writers and the loading helpers against the engine harness that `EngineTest`
 * supplies. Scenes are registered with builder callbacks and then loaded. `RunUntil` advances the
 * engine until a scene reaches the wanted state, and the report output is then read back as CSV
 * text. Other tests cover the culling stats rows, the single memory stats rows, the saving and
 * loading of the mesh hash table, the dynamic loading mode flags and the meshes named by a
 * readable mesh dependency.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Geometric.Analysis;
using Geometric.DynamicLoading;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using Xunit;

public class ReportsTests : EngineTest
{
	/// <summary>
	/// Indices run from 0 to vertexCount - 1, so the meshes built here differ only in vertex count,
	/// which gives each one a different runtime size.
	/// </summary>
	static Mesh NewMesh(int vertexCount)
	{
		return new Mesh { vertices = new Vector3[vertexCount], triangles = Enumerable.Range(0, vertexCount).ToArray() };
	}

	/// <summary>
	/// Adds a MeshRenderer plus a MeshFilter holding the given mesh, so one mesh can sit behind
	/// several renderers.
	/// </summary>
	static void AddRenderer(string name, Mesh mesh)
	{
		new GameObject(name, typeof(MeshRenderer)).AddComponent<MeshFilter>().sharedMesh = mesh;
	}

	[Fact]
	public void MemoryAnalyzerWritesOneRowPerAsyncLoadedScene()
	{
		// This mesh is created before the analyzer starts and is used by renderers in both Rocks
		// and Trees, so it shows how memory shared across scenes is counted.
		var shared = NewMesh(3);
		// These are assigned inside the scene builders, so they hold the meshes that were actually
		// created during each load.
		Mesh pebble = null, own = null;
		SceneLoader trees = null;
		Engine.AddSceneToBuild("Assets/Scenes/Boot.unity", () =>
		{
			new GameObject("Rocks").AddComponent<SceneLoader>().scenePath = "Assets/Scenes/Rocks.unity";
			// Trees has autoLoad turned off, so the test loads it by hand after Rocks and it gets
			// a baseline of its own.
			trees = new GameObject("Trees").AddComponent<SceneLoader>();
			trees.scenePath = "Assets/Scenes/Trees.unity";
			trees.autoLoad = false;
			new GameObject("Lake").AddComponent<SceneLoader>().scenePath = "Assets/Scenes/Lake.unity";
		});
		Engine.AddSceneToBuild("Assets/Scenes/Rocks.unity", () => { pebble = NewMesh(4); AddRenderer("RockA", shared); AddRenderer("RockB", shared); AddRenderer("Pebble", pebble); });
		Engine.AddSceneToBuild("Assets/Scenes/Trees.unity", () => { own = NewMesh(6); AddRenderer("Tree", own); AddRenderer("Stump", shared); });
		Engine.AddSceneToBuild("Assets/Scenes/Lake.unity");
		// Init comes before any scene loads so that every load is observed, and Cleanup runs in
		// the finally block even when a wait or an assert fails.
		var analyzer = new SceneRuntimeMemoryAnalyzer(false);
		analyzer.Init();
		try
		{
			SceneLoader.EnableAutoReload();
			SceneManager.LoadScene("Assets/Scenes/Boot.unity");
			RunUntil(() => SceneManager.GetSceneByName("Rocks").isLoaded);
			trees.LoadSceneAsync(null, false);
			RunUntil(() => SceneManager.GetSceneByName("Trees").isLoaded);
			// Lake is empty and is unloaded before the report is written, which tests a scene that
			// has a load row but is no longer loaded.
			SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("Lake"));
			RunUntil(() => !SceneManager.GetSceneByName("Lake").IsValid());
			analyzer.WriteReport();
		}
		finally
		{
			analyzer.Cleanup();
		}

		// The report goes to a fixed file under persistentDataPath, and the naive comma split
		// works because none of the fields contain commas.
		var rows = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "runtime_scene_report_csv.txt")).Select(l => l.Split(',')).ToArray();
		Assert.Equal("SceneName,StartupMemoryAdded,StartupMeshMemoryAdded,StartupTextureMemoryAdded,StartupObjectsAdded,MeshMemoryUsed", string.Join(",", rows[0]));
		// The file holds a header plus one row per loaded scene, in the order Rocks, Lake, Trees.
		Assert.Equal(4, rows.Length);
		// Mesh memory added is measured against the baseline taken before each load, so the later load
		// counts only its own mesh; mesh memory used counts the shared mesh once, in the first scene reported.
		long sharedSize = Profiler.GetRuntimeMemorySizeLong(shared), pebbleSize = Profiler.GetRuntimeMemorySizeLong(pebble), ownSize = Profiler.GetRuntimeMemorySizeLong(own);
		// The columns read are 0 name, 2 StartupMeshMemoryAdded, 3 StartupTextureMemoryAdded and 5
		// MeshMemoryUsed; with shared = 100 and pebble = 120 this row reads "Rocks 120 0 220".
		Assert.Equal($"Rocks {pebbleSize} 0 {sharedSize + pebbleSize}", string.Join(" ", rows[1][0], rows[1][2], rows[1][3], rows[1][5]));
		// Lake, unloaded before the report, keeps its load row but gets no object stats.
		Assert.Equal("Lake 0", string.Join(" ", rows[2][0], rows[2][5]));
		Assert.Equal($"Trees {ownSize} 0 {ownSize}", string.Join(" ", rows[3][0], rows[3][2], rows[3][3], rows[3][5]));
	}

	[Fact]
	public void CullingRowsAndReportItemsKeepTheirColumns()
	{
		var stats = new CullingUniverseStats("Alpha");
		var rock = new GameObject("Rock");
		// GetStats creates one entry per GameObject and returns that same entry on later calls.
		var rockStats = stats.GetStats(rock);
		Assert.Same(rockStats, stats.GetStats(rock));
		rockStats.Nested = true;
		rockStats.CullInTime = 0.25f;
		rockStats.CullOutTime = 0.5f;
		var tree = stats.GetStats(new GameObject("Tree"));
		float before = Time.realtimeSinceStartup;
		// StartCullOut and EndCullOut measure real time in seconds, so a 30 ms sleep must give at
		// least 0.03 and no more than the time that elapsed around the calls.
		tree.StartCullOut();
		Thread.Sleep(30);
		tree.EndCullOut();
		Assert.InRange(tree.CullOutTime, 0.03f, Time.realtimeSinceStartup - before);
		var writer = new StringWriter();
		stats.WriteReport(writer);
		Assert.Equal("Universe,Scene,Object name,Nested,Cull In (ms),Cull Out (ms)", CullingUniverseStats.GetCSVHeaders());
		// Each row is universe, scene, name, "Nested" or empty, and then the two times in
		// milliseconds, so 0.25 s is written as 250; every row ends with a comma before the
		// newline.
		Assert.Equal($"Alpha,{rock.scene.name},Rock,Nested,250,500,{writer.NewLine}Alpha,{rock.scene.name},Tree,,0,{tree.CullOutTime * 1000f},{writer.NewLine}", writer.ToString());

		var item = new SceneRuntimeMemoryStats { SceneName = "Cave" };
		// AddToStat with no amount adds 1, so 5 + 1 = 6, while SetStat 3 followed by one AddToStat
		// gives 4; unset stats are written as 0.
		item.AddToStat(SceneRuntimeStatType.MeshMemoryUsed, 5);
		item.AddToStat(SceneRuntimeStatType.MeshMemoryUsed);
		item.SetStat(SceneRuntimeStatType.StartupObjectsAdded, 3);
		item.AddToStat(SceneRuntimeStatType.StartupObjectsAdded);
		Assert.Equal("Cave,0,0,0,4,6", item.ToCSVString());
	}

	[Fact]
	public void MeshHashesSurviveSerialisationAndComeBackAsCopies()
	{
		Mesh kept = new Mesh(), gone = new Mesh(), lost = new Mesh();
		// The table is static and keyed by Mesh, so the database instance only serialises and
		// restores it.
		MeshHashesDatabase.table = new Dictionary<Mesh, MeshHashes> { [kept] = new MeshHashes(11), [gone] = new MeshHashes(22), [lost] = new MeshHashes(33) };
		var db = ScriptableObject.CreateInstance<MeshHashesDatabase>();
		// Destroyed before saving: not written; destroyed before loading: not read back.
		UnityEngine.Object.DestroyImmediate(gone);
		string json = JsonUtility.ToJson(db);
		Assert.Equal((false, true), (json.Contains("\"indexHash\":22"), json.Contains("\"indexHash\":33")));
		UnityEngine.Object.DestroyImmediate(lost);
		// The table is replaced before loading, so the keys that come back show that loading
		// overwrites the table instead of merging into it, and that `lost`, destroyed after
		// saving, is dropped.
		MeshHashesDatabase.table = new Dictionary<Mesh, MeshHashes> { [new Mesh()] = new MeshHashes(44) };
		JsonUtility.FromJsonOverwrite(json, db);
		Assert.Equal(new[] { kept }, MeshHashesDatabase.table.Keys);

		// GetMeshHashes hands back a copy, so changing it leaves the stored entry at 11.
		var copy = kept.GetMeshHashes();
		copy.indexHash = 99;
		Assert.Equal(11, kept.GetMeshHashes().indexHash);
		Assert.Null(((Mesh)null).GetMeshHashes());
		// A null mesh and a mesh missing from the table both give null.
		Assert.Null(new Mesh().GetMeshHashes());
	}

	[Fact]
	public void LoadingSettingsAllowChecksAndDirectionsPerMode()
	{
		var settings = new DynamicLoadingSettings { EditorPrefabChecks = ScenePartPrefabChecks.PlaygroundPrimitives | ScenePartPrefabChecks.Cloakify };
		Assert.True(settings.ShouldPerformCheck(ScenePartPrefabChecks.Cloakify));
		// A check passes only if every requested flag is enabled, so adding DoubleGuidComponents
		// fails it, while 0 asks for nothing and passes.
		Assert.True(settings.ShouldPerformCheck(ScenePartPrefabChecks.PlaygroundPrimitives | ScenePartPrefabChecks.Cloakify));
		Assert.False(settings.ShouldPerformCheck(ScenePartPrefabChecks.PlaygroundPrimitives | ScenePartPrefabChecks.DoubleGuidComponents));
		Assert.True(settings.ShouldPerformCheck(0));
		// Select is lazy, so OperationMode is set for each mode while Assert.Equal enumerates the
		// results, in declaration order.
		var answers = Enum.GetValues<DynamicLoadingOperationMode>().Select(m =>
		{
			settings.OperationMode = m;
			return $"{m}:{settings.IsLoadable()},{settings.IsUnloadable()}";
		});
		Assert.Equal(new[] { "Default:False,False", "LoadAndUnload:True,True", "LoadOnly:True,False", "UnloadOnly:False,True" }, answers);
	}

	[Fact]
	public void ReadableMeshDependencyNamesItsFilterMesh()
	{
		var go = new GameObject("Rock");
		IReadableMeshDependency dependency = go.AddComponent<RequiresReadableMesh>();
		// With no MeshFilter, GetAffectedMeshes throws; with an empty filter it returns a single
		// null entry, and once a mesh is set it returns that mesh.
		Assert.ThrowsAny<Exception>(() => dependency.GetAffectedMeshes());
		var filter = go.AddComponent<MeshFilter>();
		Assert.Equal(new Mesh[] { null }, dependency.GetAffectedMeshes());
		filter.sharedMesh = NewMesh(3);
		Assert.Same(filter.sharedMesh, Assert.Single(dependency.GetAffectedMeshes()));
	}
}
