// Stand-in for the Unity engine: AsyncOperation, scenes, the build list and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public class AsyncOperation : YieldInstruction, IEngineOperation {
		internal float m_Progress;
		bool m_Done;
		Action<AsyncOperation> m_Completed;

		internal AsyncOperation(bool track = true) { if (track) Engine.s_Operations.Add(this); }

		public float progress => m_Progress;
		public bool isDone => m_Done;
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed {
			add { if (m_Done) value?.Invoke(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}

		// Plain operations complete on the next frame.
		internal virtual bool Step() { Complete(); return true; }
		bool IEngineOperation.Step() => m_Done || Step();

		internal void Complete() {
			if (m_Done) return;
			m_Progress = 1f;
			m_Done = true;
			var handlers = m_Completed;
			m_Completed = null;
			handlers?.Invoke(this);
		}
	}
}

namespace UnityEngine.SceneManagement {
	internal sealed class SceneData {
		static int s_NextHandle;
		internal readonly int m_Handle = ++s_NextHandle;
		internal readonly string m_Path;
		internal readonly string m_Name;
		internal readonly int m_BuildIndex;
		internal bool m_Loaded;
		internal readonly List<GameObject> m_Roots = new List<GameObject>();
		internal SceneData(string path, string name, int buildIndex) { m_Path = path; m_Name = name; m_BuildIndex = buildIndex; }
	}

	public enum LoadSceneMode { Single = 0, Additive = 1 }
	public enum LocalPhysicsMode { None = 0 }
	[Flags] public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

	public struct LoadSceneParameters {
		public LoadSceneMode loadSceneMode;
		public LocalPhysicsMode localPhysicsMode;
		public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
	}

	public struct Scene : IEquatable<Scene> {
		readonly SceneData m_Data;
		internal Scene(SceneData data) { m_Data = data; }

		public int handle => m_Data?.m_Handle ?? 0;
		public bool IsValid() => m_Data != null && SceneManager.s_Scenes.Contains(m_Data);
		public bool isLoaded => IsValid() && m_Data.m_Loaded;
		public string name => m_Data?.m_Name;
		public string path => m_Data?.m_Path;
		public int buildIndex => m_Data?.m_BuildIndex ?? -1;
		/// <summary>
		/// This is always false in this stub. In the Unity editor it reports whether the scene has
		/// unsaved changes.
		/// </summary>
		public bool isDirty => false;
		public GameObject[] GetRootGameObjects() => IsValid() ? m_Data.m_Roots.ToArray() : throw new ArgumentException("The scene is invalid.");

		public bool Equals(Scene other) => m_Data == other.m_Data;
		public override bool Equals(object obj) => obj is Scene s && Equals(s);
		public override int GetHashCode() => handle;
		public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
		public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
	}

	public static class SceneUtility {
		public static string GetScenePathByBuildIndex(int buildIndex) => buildIndex >= 0 && buildIndex < SceneManager.s_Build.Count ? SceneManager.s_Build[buildIndex].path : "";
	}

	public static class SceneManager {
		internal static readonly List<(string path, Action build)> s_Build = new List<(string, Action)>();
		internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
		static SceneData s_Active;
		static readonly Stack<SceneData> s_Building = new Stack<SceneData>();

		static SceneManager() { ResetState(); }

		internal static void ResetState() {
			s_Build.Clear();
			s_Scenes.Clear();
			s_Building.Clear();
			s_Active = new SceneData("", "", -1) { m_Loaded = true };
			s_Scenes.Add(s_Active);
		}

		internal static int AddToBuild(string path, Action build) {
			s_Build.Add((path, build));
			return s_Build.Count - 1;
		}
		internal static SceneData SceneForNewObjects() => s_Building.Count > 0 ? s_Building.Peek() : s_Active;

		public static int sceneCount => s_Scenes.Count;
		public static int sceneCountInBuildSettings => s_Build.Count;
		public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index]);
		public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => Matches(s.m_Path, name)));
		public static Scene GetSceneByPath(string scenePath) => new Scene(s_Scenes.FirstOrDefault(s => string.Equals(s.m_Path, scenePath, StringComparison.OrdinalIgnoreCase)));

		// A scene is named by its path, its path without extension or "Assets/", or its file name.
		static bool Matches(string path, string nameOrPath) {
			if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(nameOrPath)) return false;
			var noExt = Path.ChangeExtension(path, null);
			return new[] { path, noExt, noExt.StartsWith("Assets/") ? noExt.Substring(7) : noExt, Path.GetFileNameWithoutExtension(path) }
				.Any(p => string.Equals(p, nameOrPath, StringComparison.OrdinalIgnoreCase));
		}
		static int BuildIndexOf(string nameOrPath) {
			int index = s_Build.FindIndex(b => Matches(b.path, nameOrPath));
			if (index < 0) Debug.LogError($"Scene '{nameOrPath}' couldn't be loaded because it has not been added to the build settings.");
			return index;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(BuildIndexOf(sceneName), new LoadSceneParameters(mode));
		public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) => LoadScene(BuildIndexOf(sceneName), parameters);
		/// <summary>
		/// Loading happens at once: the scene's build action runs and the scene is activated before
		/// this returns. Unity's LoadScene only finishes loading in the next frame.
		/// </summary>
		public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters) {
			// When an index is passed directly, an out-of-range value gives an invalid Scene with
			// no message. Unity logs an error saying the scene is not in the build settings.
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Build.Count) return default;
			var data = Begin(sceneBuildIndex);
			Activate(data, parameters.loadSceneMode);
			return new Scene(data);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(BuildIndexOf(sceneName), new LoadSceneParameters(mode));
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) {
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Build.Count) return null;
			return new SceneLoadOperation(Begin(sceneBuildIndex), parameters.loadSceneMode);
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
		public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) {
			var data = s_Scenes.FirstOrDefault(s => new Scene(s) == scene);
			// There is no guard for the last loaded scene. Unity declines to unload it, returning
			// null with a message, but this stub unloads it like any other scene.
			if (data == null || !data.m_Loaded) return null;
			// Its objects go at once; the scene leaves the list when the operation completes.
			foreach (var root in data.m_Roots.ToList()) Engine.DestroyNow(root);
			data.m_Loaded = false;
			var op = new AsyncOperation();
			op.completed += _ => Unload(data);
			return op;
		}

		static SceneData Begin(int index) {
			var path = s_Build[index].path;
			var data = new SceneData(path, Path.GetFileNameWithoutExtension(path), index);
			s_Scenes.Add(data);
			return data;
		}

		internal static void Activate(SceneData data, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single) {
				foreach (var other in s_Scenes.Where(s => s != data).ToList()) Unload(other);
				s_Active = data;
			}
			s_Building.Push(data);
			try {
				s_Build[data.m_BuildIndex].build?.Invoke();
				data.m_Loaded = true;
				Engine.ActivateScene(data);
			} finally {
				s_Building.Pop();
			}
		}

		static void Unload(SceneData data) {
			foreach (var root in data.m_Roots.ToList()) Engine.DestroyNow(root);
			data.m_Loaded = false;
			s_Scenes.Remove(data);
			if (s_Active == data) s_Active = s_Scenes.FirstOrDefault(s => s.m_Loaded);
		}

		sealed class SceneLoadOperation : AsyncOperation {
			readonly SceneData m_Data;
			readonly LoadSceneMode m_Mode;
			int m_Steps;
			internal SceneLoadOperation(SceneData data, LoadSceneMode mode) { m_Data = data; m_Mode = mode; }

			// Progress rises over frames to 0.9; activation builds the scene and makes it 1.
			internal override bool Step() {
				if (!s_Scenes.Contains(m_Data)) return true;
				if (m_Steps < 3) {
					m_Steps++;
					m_Progress = m_Steps == 3 ? 0.9f : m_Steps * 0.3f;
					return false;
				}
				if (!allowSceneActivation) return false;
				Activate(m_Data, m_Mode);
				Complete();
				return true;
			}
		}
	}
}
