// Stand-in for the Unity engine: GameObject, its components, activation and scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public sealed class GameObject : Object {
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal SceneData m_Scene;
		[NonSerialized] bool m_ActiveSelf = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			bool rect = components.Contains(typeof(RectTransform));
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_Scene = SceneManager.SceneForNewObjects();
			m_Scene?.m_Roots.Add(this);
			foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public Scene scene => new Scene(m_Scene);
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// There is no range check here; Unity allows only layers 0 to 31 and reports an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }
		public bool CompareTag(string tag) => this.tag == tag;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);

		internal bool CanReceiveMessages => m_Scene != null && m_Scene.m_Loaded && !m_Destroyed;

		public void SetActive(bool value) {
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy && CanReceiveMessages) Engine.PropagateActive(this, value);
		}

		internal void SetActiveSilently(bool value) { m_ActiveSelf = value; }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (type == typeof(Transform)) return m_Transform;
			if (type == typeof(RectTransform)) return m_Transform is RectTransform rt ? rt : m_Transform.ReplaceWithRect();
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			Engine.InitSerializedDefaults(c);
			m_Components.Add(c);
			if (CanReceiveMessages && activeInHierarchy) Engine.Activate(c);
			return c;
		}

		static bool Fits<T>(Component c) => !c.m_Destroyed && c is T;
		public T GetComponent<T>() { foreach (var c in m_Components) if (Fits<T>(c)) return (T)(object)c; return default; }
		public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => m_Components.Where(Fits<T>).Cast<T>().ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}
		public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
			results.Clear();
			Collect(this, includeInactive, results);
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> results) {
			if (!includeInactive && !go.activeInHierarchy) return;
			results.AddRange(go.GetComponents<T>());
			foreach (var child in go.m_Transform.m_Children) Collect(child.gameObject, includeInactive, results);
		}
		public T GetComponentInParent<T>() {
			for (var t = m_Transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		internal void MoveToScene(SceneData scene) {
			m_Scene?.m_Roots.Remove(this);
			SetSceneRecursive(scene);
			if (m_Transform.parent == null) scene?.m_Roots.Add(this);
		}
		internal void SetSceneRecursive(SceneData scene) {
			m_Scene = scene;
			foreach (var child in m_Transform.m_Children) child.gameObject.SetSceneRecursive(scene);
		}
	}
}
