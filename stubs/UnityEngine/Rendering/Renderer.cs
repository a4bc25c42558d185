// Stand-in for the Unity engine: Renderer (materials, property blocks, bounds), MeshRenderer and SkinnedMeshRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	// A Component with its own enabled flag, as in Unity (not a Behaviour).
	public class Renderer : Component {
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[NonSerialized] private HashSet<Material> m_Instances;
		[NonSerialized] private PropertySheet m_Block;
		[NonSerialized] private Dictionary<int, PropertySheet> m_MaterialBlocks;

		public Renderer() { }

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }

		public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }
		public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

		private Material[] mats { get { return m_Materials ?? (m_Materials = new Material[0]); } }

		public Material sharedMaterial {
			get { return mats.Length > 0 ? mats[0] : null; }
			set {
				var m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
				m[0] = value;
				m_Materials = m;
			}
		}

		public Material[] sharedMaterials {
			get { return (Material[])mats.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Reading gives this renderer its own copy of the first material, made once.
		public Material material {
			get {
				if (mats.Length == 0) return null;
				return Instance(0);
			}
			set { sharedMaterial = value; }
		}

		// A new array on each read; each slot is copied into a renderer-owned instance once.
		public Material[] materials {
			get {
				var r = new Material[mats.Length];
				for (int i = 0; i < r.Length; i++) r[i] = Instance(i);
				return r;
			}
			set { sharedMaterials = value; }
		}

		private Material Instance(int i) {
			var m = m_Materials[i];
			if (m == null) return null;
			if (m_Instances == null) m_Instances = new HashSet<Material>();
			if (m_Instances.Contains(m)) return m;
			var inst = new Material(m) { name = m.name + " (Instance)" };
			var copy = (Material[])m_Materials.Clone();
			copy[i] = inst;
			m_Materials = copy;
			m_Instances.Add(inst);
			return inst;
		}

		// The block's values are copied in; null removes them.
		public void SetPropertyBlock(MaterialPropertyBlock properties) {
			if (properties == null) {
				m_Block = null;
				return;
			}
			if (m_Block == null) m_Block = new PropertySheet();
			m_Block.CopyFrom(properties.sheet);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) {
			if (m_MaterialBlocks == null) m_MaterialBlocks = new Dictionary<int, PropertySheet>();
			if (properties == null) {
				m_MaterialBlocks.Remove(materialIndex);
				return;
			}
			var sheet = new PropertySheet();
			sheet.CopyFrom(properties.sheet);
			m_MaterialBlocks[materialIndex] = sheet;
		}

		// Copies this renderer's values into dest (cleared first).
		public void GetPropertyBlock(MaterialPropertyBlock dest) {
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			if (m_Block != null) dest.sheet.CopyFrom(m_Block);
			else dest.Clear();
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) {
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			PropertySheet sheet;
			if (m_MaterialBlocks != null && m_MaterialBlocks.TryGetValue(materialIndex, out sheet)) dest.sheet.CopyFrom(sheet);
			else dest.Clear();
		}

		public bool HasPropertyBlock() {
			return (m_Block != null && !m_Block.isEmpty) || (m_MaterialBlocks != null && m_MaterialBlocks.Count > 0);
		}

		// The box around the renderer's local bounds in world space.
		public Bounds bounds {
			get {
				Bounds local;
				Transform space;
				if (!GetLocalBounds(out local, out space)) return new Bounds(transform.position, Vector3.zero);
				return TransformBounds(local, space.localToWorldMatrix);
			}
		}

		internal virtual bool GetLocalBounds(out Bounds local, out Transform space) {
			local = new Bounds();
			space = transform;
			return false;
		}

		internal static Bounds TransformBounds(Bounds b, Matrix4x4 m) {
			Vector3 c = m.MultiplyPoint3x4(b.center);
			Vector3 e = b.extents;
			var ext = new Vector3(
				Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
				Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
				Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}

	public class MeshRenderer : Renderer {
		[SerializeField] private Mesh m_AdditionalVertexStreams;

		public MeshRenderer() { }

		public Mesh additionalVertexStreams { get { return m_AdditionalVertexStreams; } set { m_AdditionalVertexStreams = value; } }

		internal override bool GetLocalBounds(out Bounds local, out Transform space) {
			space = transform;
			local = new Bounds();
			var filter = GetComponent<MeshFilter>();
			if (filter == null || filter.sharedMesh == null) return false;
			local = filter.sharedMesh.bounds;
			return true;
		}
	}

	public class SkinnedMeshRenderer : Renderer {
		[SerializeField] private Mesh m_Mesh;
		[SerializeField] private Transform m_RootBone;
		[SerializeField] private Transform[] m_Bones = new Transform[0];
		[SerializeField] private Bounds m_AABB;
		[SerializeField] private bool m_HasLocalBounds;

		public SkinnedMeshRenderer() { }

		public Mesh sharedMesh {
			get { return m_Mesh; }
			set {
				m_Mesh = value;
				if (value != null && !m_HasLocalBounds) m_AABB = value.bounds;
			}
		}

		public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
		public Transform[] bones { get { return (Transform[])(m_Bones ?? new Transform[0]).Clone(); } set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); } }

		public Bounds localBounds {
			get { return m_AABB; }
			set { m_AABB = value; m_HasLocalBounds = true; }
		}

		internal override bool GetLocalBounds(out Bounds local, out Transform space) {
			space = m_RootBone != null ? m_RootBone : transform;
			local = m_AABB;
			return m_HasLocalBounds || m_Mesh != null;
		}
	}
}
