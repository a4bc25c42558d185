// Stand-in for the Unity engine: Object with instance ids and fake null, ScriptableObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		static int s_NextId;
		internal static readonly Dictionary<int, Object> s_Live = new Dictionary<int, Object>();

		[NonSerialized] int m_InstanceID;
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] string m_Name = "";

		public Object() {
			m_InstanceID = ++s_NextId;
			s_Live[m_InstanceID] = this;
		}

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public int GetInstanceID() => m_InstanceID;
		internal static IEnumerable<Object> AllLive() => s_Live.Values.ToList();
		internal static Object FindByInstanceID(int id) => s_Live.TryGetValue(id, out var o) ? o : null;

		protected internal virtual void OnDestroyedByEngine() { }

		static bool IsNull(Object o) => o is null || o.m_Destroyed;

		public static bool operator ==(Object x, Object y) {
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => !IsNull(o);

		public override bool Equals(object other) {
			var o = other as Object;
			if (o is null && other != null) return false;
			return this == o;
		}
		public override int GetHashCode() => m_InstanceID;
		public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) {
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// The allowDestroyingAssets argument is never read, so assets get no special handling
		/// here; Unity refuses to destroy an asset and logs an error unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindInScenes(typeof(T), includeInactive).Cast<T>().ToArray();
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.InitSerializedDefaults(so);
			Engine.Invoke(so, "Awake");
			Engine.Invoke(so, "OnEnable");
			return so;
		}
	}

	public class Component : Object {
		[NonSerialized] internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }
		public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component {
		[NonSerialized] bool m_Enabled = true;
		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_Started;
		[NonSerialized] internal bool m_EnableCalled;

		public bool enabled {
			get => m_Enabled;
			set {
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_GameObject == null || !m_GameObject.CanReceiveMessages) return;
				if (value) Engine.Activate(this);
				else if (m_EnableCalled) { m_EnableCalled = false; Engine.Invoke(this, "OnDisable"); }
			}
		}
		internal void SetEnabledSilently(bool value) { m_Enabled = value; }
		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_EnableCalled;
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Waiting;
		internal int m_ResumeFrame;
		internal bool m_Done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }
	}

	public class MonoBehaviour : Behaviour {

		/// <summary>
		/// There is no check that the game object is active here. Unity logs an error and starts
		/// nothing for an inactive object, while this stub starts the coroutine anyway.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			var co = new Coroutine(this, routine);
			Engine.s_Coroutines.Add(co);
			Engine.StepCoroutine(co);
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_Done = true; }
	}
}
