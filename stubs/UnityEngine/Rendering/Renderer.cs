// Stand-in for the Unity engine: Renderer (materials, property blocks), MeshRenderer and SkinnedMeshRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	// A Component with its own enabled flag, as in Unity (not a Behaviour).
	public class Renderer : Component {
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[NonSerialized] private HashSet<Material> m_Instances;
		[NonSerialized] private PropertySheet m_Block;

		public Renderer() { }

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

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

		// Copies this renderer's values into dest (cleared first).
		public void GetPropertyBlock(MaterialPropertyBlock dest) {
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			if (m_Block != null) dest.sheet.CopyFrom(m_Block);
			else dest.Clear();
		}
	}

	public class MeshRenderer : Renderer {
		[SerializeField] private Mesh m_AdditionalVertexStreams;

		public MeshRenderer() { }

		public Mesh additionalVertexStreams { get { return m_AdditionalVertexStreams; } set { m_AdditionalVertexStreams = value; } }
	}

	public class SkinnedMeshRenderer : Renderer {
		[SerializeField] private Mesh m_Mesh;

		public SkinnedMeshRenderer() { }

		public Mesh sharedMesh {
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}
	}
}
