// Stand-in for the Unity engine: Resources and Addressables serving registered assets (and Resources/*.json settings assets).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine {
	public class ResourceRequest : AsyncOperation {
		readonly Func<Object> m_Load;
		Object m_Asset;
		internal ResourceRequest(Func<Object> load) { m_Load = load; }
		public Object asset { get { if (!isDone) { m_Asset = m_Load(); Complete(); } return m_Asset; } }
		internal override bool Step() { m_Asset = m_Load(); Complete(); return true; }
	}

	public static class Resources {
		internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
		internal static void ResetState() => s_Assets.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance) {
			if (s_Assets.TryGetValue(path, out var asset) && asset && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			// A settings asset with nothing registered is read from Resources/<path>.json beside the program.
			if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) return null;
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file)) return null;
			var so = ScriptableObject.CreateInstance(systemTypeInstance);
			so.name = Path.GetFileName(path);
			JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
			s_Assets[path] = so;
			return so;
		}
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(() => Load(path, type));
		/// <summary>
		/// Unity frees the asset's loaded data; this stub does nothing, and the asset stays
		/// registered.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// Unity unloads the assets that nothing refers to; here nothing is unloaded.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations {
	public enum AsyncOperationStatus { None, Succeeded, Failed }

	internal sealed class AddressablesOperation : IEngineOperation {
		internal readonly object m_Key;
		internal readonly Type m_Type;
		internal Object m_Result;
		internal AsyncOperationStatus m_Status;
		internal bool m_Done, m_Released;
		internal event Action m_Completed;

		internal AddressablesOperation(object key, Type type) { m_Key = key; m_Type = type; Engine.s_Operations.Add(this); }

		// Succeeds on the next frame for a registered address, else fails.
		public bool Step() { Finish(); return true; }
		internal void Finish() {
			if (m_Done) return;
			m_Done = true;
			// Only a string address is looked up here. Unity also accepts keys such as asset
			// references and resource locations, which always fail in this stub.
			if (m_Key is string address && Addressables.s_Assets.TryGetValue(address, out var asset) && asset && m_Type.IsInstanceOfType(asset)) {
				m_Result = asset;
				m_Status = AsyncOperationStatus.Succeeded;
			} else {
				m_Status = AsyncOperationStatus.Failed;
			}
			var handlers = m_Completed;
			m_Completed = null;
			handlers?.Invoke();
		}
	}

	public struct AsyncOperationHandle : IEquatable<AsyncOperationHandle> {
		internal readonly AddressablesOperation m_Op;
		internal AsyncOperationHandle(AddressablesOperation op) { m_Op = op; }
		public bool IsValid() => m_Op != null && !m_Op.m_Released;
		public AsyncOperationStatus Status => Op.m_Status;
		public object Result => Op.m_Result;
		public object WaitForCompletion() { Op.Finish(); return Op.m_Result; }
		public event Action<AsyncOperationHandle> Completed {
			add { var self = this; if (Op.m_Done) value(self); else Op.m_Completed += () => value(self); }
			// Removing a handler is ignored here, unlike Unity, which takes the handler off the
			// event.
			remove { }
		}
		AddressablesOperation Op => IsValid() ? m_Op : throw new Exception("Attempting to use an invalid operation handle");
		public bool Equals(AsyncOperationHandle other) => ReferenceEquals(m_Op, other.m_Op);
		public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);
		public override int GetHashCode() => m_Op?.GetHashCode() ?? 0;
	}

	public struct AsyncOperationHandle<TObject> {
		readonly AsyncOperationHandle m_Handle;
		internal AsyncOperationHandle(AddressablesOperation op) { m_Handle = new AsyncOperationHandle(op); }
		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => handle.m_Handle;
	}
}

namespace UnityEngine.AddressableAssets {
	public static class Addressables {
		internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
		internal static void ResetState() => s_Assets.Clear();

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => new AsyncOperationHandle<TObject>(new AddressablesOperation(key, typeof(TObject)));
		public static void Release(AsyncOperationHandle handle) {
			if (!handle.IsValid()) return;
			// Unity lowers a reference count and unloads the asset when it reaches zero; this stub
			// only marks the handle invalid.
			handle.m_Op.m_Released = true;
		}
	}
}
