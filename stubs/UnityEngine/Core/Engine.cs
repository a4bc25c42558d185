// Stand-in for the Unity engine: Engine plays the player loop (messages, coroutines, operations, destruction) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Time {
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
		internal static void ResetState() {
			deltaTime = time = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	internal interface IEngineOperation {
		bool Step();
	}

	public static class Engine {
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<IEngineOperation> s_Operations = new List<IEngineOperation>();
		static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
		static readonly List<double> s_FrameTimes = new List<double>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		internal static IReadOnlyList<double> FrameTimes => s_FrameTimes;

		/// <summary>Adds a scene path to the build list; build creates its objects, as the scene file would. Returns its build index.</summary>
		public static int AddSceneToBuild(string path, Action build = null) => SceneManager.AddToBuild(path, build);
		/// <summary>Registers an asset under a Resources path; it leaves every scene, as a prefab is.</summary>
		public static void RegisterResource(string path, Object asset) { MakeAsset(asset); Resources.s_Assets[path] = asset; }
		/// <summary>Registers an asset under an Addressables address; it leaves every scene, as a prefab is.</summary>
		public static void RegisterAddressable(string address, Object asset) { MakeAsset(asset); AddressableAssets.Addressables.s_Assets[address] = asset; }
		static void MakeAsset(Object asset) {
			var go = asset as GameObject ?? (asset as Component)?.gameObject;
			if (go != null && go.transform.parent == null) go.MoveToScene(null);
		}

		public static void RunFrame(float deltaTime = 1f / 60f) {
			var watch = Stopwatch.StartNew();
			// deltaTime is the given step times timeScale, whatever the frame really took, whereas
			// Unity measures the real frame time.
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			for (int pass = 0; pass < 8; pass++) {
				var toStart = SceneBehaviours().Where(b => b.isActiveAndEnabled && !b.m_Started).ToList();
				if (toStart.Count == 0) break;
				foreach (var b in toStart) {
					if (b.m_Started || !b.isActiveAndEnabled) continue;
					b.m_Started = true;
					Invoke(b, "Start");
				}
			}
			foreach (var b in SceneBehaviours()) if (b.m_Started && b.isActiveAndEnabled) Invoke(b, "Update");
			foreach (var co in s_Coroutines.ToList()) StepCoroutine(co);
			s_Coroutines.RemoveAll(c => c.m_Done);
			foreach (var op in s_Operations.ToList()) if (op.Step()) s_Operations.Remove(op);
			foreach (var b in SceneBehaviours()) if (b.m_Started && b.isActiveAndEnabled) Invoke(b, "LateUpdate");
			Camera.RenderCameras();
			foreach (var b in SceneBehaviours()) {
				if (!b.isActiveAndEnabled) continue;
				// Unity sends OnGUI at least a Layout event and a Repaint event each frame; this
				// stub calls it once, with Repaint only.
				Event.current = new Event { type = EventType.Repaint };
				Invoke(b, "OnGUI");
			}
			RenderPipelineManager.EndFrame();
			// Delayed destruction runs here, after rendering and OnGUI, whereas Unity destroys
			// objects after the Update loop but before rendering.
			foreach (var entry in s_DestroyQueue.Where(e => e.time <= Time.time).ToList()) {
				s_DestroyQueue.Remove(entry);
				DestroyNow(entry.obj);
			}
			s_FrameTimes.Add(watch.Elapsed.TotalSeconds);
			if (s_FrameTimes.Count > 300) s_FrameTimes.RemoveAt(0);
		}

		/// <summary>Clears all engine state (objects, scenes, assets, time, globals) for the next run.</summary>
		public static void Reset() {
			foreach (var scene in SceneManager.s_Scenes.ToList()) foreach (var root in scene.m_Roots.ToList()) DestroyNow(root);
			s_Coroutines.Clear();
			s_Operations.Clear();
			s_DestroyQueue.Clear();
			s_FrameTimes.Clear();
			Object.s_Live.Clear();
			foreach (var type in typeof(Engine).Assembly.GetTypes()) {
				if (type.ContainsGenericParameters) continue;
				var m = type.GetMethod("ResetState", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				m?.Invoke(null, null);
			}
		}

		internal static List<Behaviour> SceneBehaviours() {
			var list = new List<Behaviour>();
			foreach (var scene in SceneManager.s_Scenes.ToList()) {
				if (!scene.m_Loaded) continue;
				foreach (var root in scene.m_Roots.ToList()) CollectBehaviours(root, list);
			}
			return list;
		}
		static void CollectBehaviours(GameObject go, List<Behaviour> list) {
			if (!go.activeSelf) return;
			foreach (var c in go.m_Components) if (c is MonoBehaviour b && !b.m_Destroyed) list.Add(b);
			foreach (var child in go.transform.m_Children.ToList()) CollectBehaviours(child.gameObject, list);
		}

		internal static IEnumerable<Object> FindInScenes(Type type, bool includeInactive) {
			var result = new List<Object>();
			foreach (var scene in SceneManager.s_Scenes.ToList()) {
				if (!scene.m_Loaded) continue;
				foreach (var root in scene.m_Roots) Find(root, type, includeInactive, result);
			}
			return result;
		}
		static void Find(GameObject go, Type type, bool includeInactive, List<Object> result) {
			if (!includeInactive && !go.activeSelf) return;
			if (type.IsInstanceOfType(go)) result.Add(go);
			foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
			foreach (var child in go.transform.m_Children) Find(child.gameObject, type, includeInactive, result);
		}

		// Messages, found by name, public or private, as Unity does.
		static MethodInfo FindMethod(Type type, string name) {
			if (s_Methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType) {
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) break;
			}
			s_Methods[(type, name)] = m;
			return m;
		}

		internal static void Invoke(object target, string name) {
			var m = FindMethod(target.GetType(), name);
			if (m == null) return;
			try {
				var result = m.Invoke(target, null);
				if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
		}

		internal static void SendMessage(GameObject go, string methodName) {
			foreach (var c in go.m_Components.ToList()) if (c is MonoBehaviour b && b.enabled && b.m_Awoken && !b.m_Destroyed) Invoke(b, methodName);
		}

		internal static void Activate(Component c) {
			var go = c.gameObject;
			if (c is not Behaviour b) return;
			if (!b.m_Awoken) {
				b.m_Awoken = true;
				Invoke(b, "Awake");
			}
			if (b.enabled && !b.m_EnableCalled && go.activeInHierarchy && !b.m_Destroyed) {
				b.m_EnableCalled = true;
				Invoke(b, "OnEnable");
			}
		}

		internal static void PropagateActive(GameObject go, bool active) {
			foreach (var c in go.m_Components.ToList()) {
				if (active) {
					if (!go.activeInHierarchy) return;
					Activate(c);
				} else if (c is Behaviour b && b.m_EnableCalled) {
					b.m_EnableCalled = false;
					Invoke(b, "OnDisable");
					foreach (var co in s_Coroutines) if (ReferenceEquals(co.m_Owner, b)) co.m_Done = true;
				}
			}
			foreach (var child in go.transform.m_Children.ToList()) if (child.gameObject.activeSelf) PropagateActive(child.gameObject, active);
		}

		internal static void ActivateScene(SceneData scene) {
			foreach (var root in scene.m_Roots.ToList()) if (root.activeSelf && !root.m_Destroyed) PropagateActive(root, true);
		}

		// Coroutines: null waits one frame, an AsyncOperation or Coroutine waits until it is done.
		internal static void StepCoroutine(Coroutine co) {
			if (co.m_Done) return;
			if (co.m_Owner == null || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Done = true; return; }
			if (co.m_Waiting == null && Time.frameCount < co.m_ResumeFrame) return;
			if (co.m_Waiting is AsyncOperation op && !op.isDone) return;
			if (co.m_Waiting is Coroutine inner && !inner.m_Done) return;
			co.m_Waiting = null;
			while (co.m_Stack.Count > 0) {
				var top = co.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); } catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
				if (co.m_Done) return;
				if (!moved) { co.m_Stack.Pop(); continue; }
				var current = top.Current;
				if (current is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
				co.m_Waiting = current;
				co.m_ResumeFrame = Time.frameCount + 1;
				return;
			}
			co.m_Done = true;
		}

		internal static void QueueDestroy(Object obj, float time) {
			if (!s_DestroyQueue.Any(e => ReferenceEquals(e.obj, obj))) s_DestroyQueue.Add((obj, time));
		}

		internal static void DestroyNow(Object obj) {
			if (obj is null || obj.m_Destroyed) return;
			if (obj is GameObject go) {
				if (go.activeInHierarchy && go.CanReceiveMessages) PropagateActive(go, false);
				DestroyTree(go);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				else go.m_Scene?.m_Roots.Remove(go);
			} else if (obj is Component c) {
				if (c is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				if (c is Behaviour b && b.m_EnableCalled) { b.m_EnableCalled = false; Invoke(b, "OnDisable"); }
				if (c is Behaviour ab && ab.m_Awoken) Invoke(ab, "OnDestroy");
				c.gameObject.m_Components.Remove(c);
				MarkDestroyed(c);
			} else {
				if (obj is ScriptableObject) { Invoke(obj, "OnDisable"); Invoke(obj, "OnDestroy"); }
				MarkDestroyed(obj);
			}
		}
		static void DestroyTree(GameObject go) {
			foreach (var c in go.m_Components.ToList()) if (c is Behaviour b && b.m_Awoken) Invoke(b, "OnDestroy");
			foreach (var child in go.transform.m_Children.ToList()) DestroyTree(child.gameObject);
			foreach (var c in go.m_Components) MarkDestroyed(c);
			MarkDestroyed(go);
		}
		static void MarkDestroyed(Object obj) {
			obj.m_Destroyed = true;
			Object.s_Live.Remove(obj.GetInstanceID());
			foreach (var co in s_Coroutines) if (ReferenceEquals(co.m_Owner, obj)) co.m_Done = true;
			obj.OnDestroyedByEngine();
		}

		// Serialised fields: public or [SerializeField], not static, const, readonly or [NonSerialized].
		internal static bool IsSerialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType);
		}
		internal static bool IsSerializableType(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface) return false;
			// An array or List of arrays or Lists passes this check, since element types are
			// checked recursively, though Unity does not serialise nested containers.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			// Other generic types: only the project's own [Serializable] ones (Unity 2020.1+), not .NET's (Dictionary, Nullable).
			if (t.IsGenericType && t.Assembly == typeof(object).Assembly) return false;
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
			return t.IsSerializable && !t.IsAbstract || t == typeof(AnimationCurve);
		}
		internal static IEnumerable<FieldInfo> SerializedFields(Type type) {
			var fields = new List<FieldInfo>();
			// The engine's own value types (vectors, bounds, keys) keep all their fields, as Unity serialises them natively.
			if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
				return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsNotSerialized).ToList();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType) {
				if (typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly) break;
				fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
			}
			return fields;
		}

		internal static void InitSerializedDefaults(object obj, int depth = 0) {
			// Nesting stops after depth 7 here, while Unity's serialisation depth limit is 10.
			if (obj == null || depth > 7) return;
			foreach (var f in SerializedFields(obj.GetType())) {
				var t = f.FieldType;
				var value = f.GetValue(obj);
				if (value == null) {
					if (t == typeof(string)) value = "";
					else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
					else if (t == typeof(AnimationCurve)) value = new AnimationCurve();
					else if (t.IsClass && !typeof(Object).IsAssignableFrom(t)) value = New(t);
					if (value == null) continue;
					f.SetValue(obj, value);
				}
				if (t.IsClass && t != typeof(string) && !t.IsArray && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t) && t != typeof(AnimationCurve))
					InitSerializedDefaults(value, depth + 1);
			}
		}

		// A serialised class without a parameterless constructor is made uninitialised.
		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

		// Instantiate: clones the whole hierarchy and its components' serialised fields.
		internal static Object Clone(Object original, Transform parent) {
			if (original is null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) {
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var target = parent != null ? parent.gameObject.m_Scene : SceneManager.SceneForNewObjects();
			var clone = CloneTree(srcGo, map, target);
			foreach (var pair in map) if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
			clone.name = srcGo.name + "(Clone)";
			var t = clone.transform;
			if (parent != null) {
				target?.m_Roots.Remove(clone);
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (clone.CanReceiveMessages && clone.activeInHierarchy) PropagateActive(clone, true);
			return original is GameObject ? clone : map[original];
		}
		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, SceneData scene) {
			var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			if (go.m_Scene != scene) go.MoveToScene(scene);
			go.tag = src.tag;
			go.layer = src.layer;
			go.SetActiveSilently(src.activeSelf);
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.m_LocalPosition = src.transform.m_LocalPosition;
			go.transform.m_LocalRotation = src.transform.m_LocalRotation;
			go.transform.m_LocalScale = src.transform.m_LocalScale;
			foreach (var c in src.m_Components) {
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = go;
				go.m_Components.Add(nc);
				if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
				map[c] = nc;
			}
			foreach (var child in src.transform.m_Children) {
				var cg = CloneTree(child.gameObject, map, scene);
				scene?.m_Roots.Remove(cg);
				cg.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cg.transform);
			}
			return go;
		}
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
			bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				bool ownEngineType = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (ownEngineType ? (f.IsNotSerialized || f.IsInitOnly) : !IsSerialized(f)) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), map, ownEngineType, 0));
				}
			}
			if (!engineType) InitSerializedDefaults(dst);
		}
		static object CloneValue(object v, Dictionary<Object, Object> map, bool shallow, int depth) {
			switch (v) {
				case null: return null;
				case Object o: return map.TryGetValue(o, out var c) ? c : o;
				case string _: return v;
				case Array a: {
					var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) copy.SetValue(shallow ? a.GetValue(i) : CloneValue(a.GetValue(i), map, false, depth + 1), i);
					return copy;
				}
				case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>): {
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (var item in list) copy.Add(shallow ? item : CloneValue(item, map, false, depth + 1));
					return copy;
				}
				case AnimationCurve curve: return new AnimationCurve(curve.keys);
			}
			var type = v.GetType();
			if (shallow || type.IsValueType || !type.IsSerializable || depth > 7) return v;
			var clone = New(type);
			foreach (var f in SerializedFields(type)) f.SetValue(clone, CloneValue(f.GetValue(v), map, false, depth + 1));
			return clone;
		}
	}
}
