// Stand-in for the Unity engine: Transform hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
		[NonSerialized] internal Vector3 m_LocalPosition = Vector3.zero;
		[NonSerialized] internal Quaternion m_LocalRotation = Quaternion.identity;
		[NonSerialized] internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public int childCount => m_Children.Count;
		public Transform GetChild(int index) => m_Children[index];
		public bool hasChanged { get; set; } = true;

		public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }

		public Matrix4x4 localToWorldMatrix {
			get {
				var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position {
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}
		/// <summary>
		/// The parent and local scales are multiplied per axis, ignoring rotation. Unity derives
		/// lossyScale from the world matrix, so a rotated child of a non-uniformly scaled parent
		/// can get a different value there.
		/// </summary>
		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

		public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
		public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public bool IsChildOf(Transform parent) {
			for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
			return false;
		}

		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			if (ReferenceEquals(p, m_Parent)) return;
			var pos = position; var rot = rotation; var scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			var go = gameObject;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else go.m_Scene?.m_Roots.Remove(go);
			m_Parent = p;
			if (p != null) {
				p.m_Children.Add(this);
				if (p.gameObject.m_Scene != go.m_Scene) go.SetSceneRecursive(p.gameObject.m_Scene);
			} else {
				go.m_Scene?.m_Roots.Add(go);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			if (wasActive != go.activeInHierarchy && go.CanReceiveMessages) Engine.PropagateActive(go, !wasActive);
		}
		static float Div(float a, float b) => b == 0f ? a : a / b;

		public Transform Find(string n) {
			Transform t = this;
			foreach (var part in n.Split('/')) {
				Transform found = null;
				foreach (var c in t.m_Children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		/// <summary>
		/// This enumerates a snapshot of the children, so reparenting children inside a foreach
		/// leaves the loop unchanged. Unity's enumerator reads the live child list by index, where
		/// such changes can skip children.
		/// </summary>
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		internal RectTransform ReplaceWithRect() {
			var rt = new RectTransform { m_GameObject = m_GameObject, m_Parent = m_Parent, m_LocalPosition = m_LocalPosition, m_LocalRotation = m_LocalRotation, m_LocalScale = m_LocalScale };
			rt.m_Children.AddRange(m_Children);
			foreach (var c in m_Children) c.m_Parent = rt;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rt;
			var go = m_GameObject;
			go.m_Components[go.m_Components.IndexOf(this)] = rt;
			go.m_Transform = rt;
			s_Live.Remove(GetInstanceID());
			m_Destroyed = true;
			return rt;
		}
	}

	public class RectTransform : Transform {
		internal RectTransform() { }
	}
}
