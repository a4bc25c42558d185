// Stand-in for the Unity engine: Mesh (vertex and index data kept and read back) and MeshFilter.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	// Every setter stores a fresh array and no array is changed in place afterwards, so a shallow
	// copy of a mesh never shares data that can change under it.
	public sealed class Mesh : Object {
		private struct SubMesh {
			public int[] indices;
			public MeshTopology topology;
		}

		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector4[] m_Tangents = new Vector4[0];
		private Color[] m_Colors = new Color[0];
		private Vector4[][] m_UVs = NewUVs();
		private int[] m_UVDims = new int[8];
		private SubMesh[] m_SubMeshes = { new SubMesh { indices = new int[0], topology = MeshTopology.Triangles } };
		private Bounds m_Bounds;
		private bool m_Readable = true;
		private bool m_Dynamic;
		private IndexFormat m_IndexFormat = IndexFormat.UInt16;

		public Mesh() { }

		private static Vector4[][] NewUVs() {
			var uvs = new Vector4[8][];
			for (int i = 0; i < 8; i++) uvs[i] = new Vector4[0];
			return uvs;
		}

		// A copy with its own data, as MeshFilter.mesh and Instantiate make.
		internal Mesh CloneMesh(string newName) {
			var m = new Mesh();
			m.name = newName;
			m.m_Vertices = m_Vertices;
			m.m_Normals = m_Normals;
			m.m_Tangents = m_Tangents;
			m.m_Colors = m_Colors;
			m.m_UVs = (Vector4[][])m_UVs.Clone();
			m.m_UVDims = (int[])m_UVDims.Clone();
			m.m_SubMeshes = (SubMesh[])m_SubMeshes.Clone();
			m.m_Bounds = m_Bounds;
			m.m_IndexFormat = m_IndexFormat;
			m.m_Dynamic = m_Dynamic;
			return m;
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public int subMeshCount {
			get { return m_SubMeshes.Length; }
			set {
				if (value < 0) throw new ArgumentException("subMeshCount can't be negative");
				var subs = new SubMesh[value];
				for (int i = 0; i < value; i++) {
					subs[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new SubMesh { indices = new int[0], topology = MeshTopology.Triangles };
				}
				m_SubMeshes = subs;
			}
		}

		private bool CanRead(string what) {
			if (m_Readable) return true;
			Debug.LogError("Not allowed to access " + what + " on mesh '" + name + "' (isReadable is false; Read/Write must be enabled in import settings)");
			return false;
		}

		private bool CheckCount(string what, int count) {
			if (count == m_Vertices.Length) return true;
			Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
			return false;
		}

		private static T[] Resize<T>(T[] data, int count) {
			if (data.Length == 0 || data.Length == count) return data;
			var r = new T[count];
			Array.Copy(data, r, Math.Min(count, data.Length));
			return r;
		}

		// Vertex positions. A new count resizes the other vertex channels that hold data.
		public Vector3[] vertices {
			get { return CanRead("vertices") ? (Vector3[])m_Vertices.Clone() : new Vector3[0]; }
			set { SetVertexArray(value == null ? new Vector3[0] : (Vector3[])value.Clone()); }
		}

		private void SetVertexArray(Vector3[] v) {
			int maxIndex = -1;
			foreach (var sm in m_SubMeshes) foreach (var i in sm.indices) if (i > maxIndex) maxIndex = i;
			// Unlike Unity, which logs an error and rejects an array of more than 65535 vertices
			// while the index format is UInt16, this stub checks only that existing indices stay
			// in range.
			if (maxIndex >= v.Length) {
				Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
				return;
			}
			m_Vertices = v;
			m_Normals = Resize(m_Normals, v.Length);
			m_Tangents = Resize(m_Tangents, v.Length);
			m_Colors = Resize(m_Colors, v.Length);
			for (int c = 0; c < 8; c++) m_UVs[c] = Resize(m_UVs[c], v.Length);
		}

		public void SetVertices(List<Vector3> inVertices) { SetVertexArray(inVertices.ToArray()); }

		private void SetUVArray(int channel, Vector4[] uv, int dim) {
			if (channel < 0 || channel > 7) throw new ArgumentOutOfRangeException(nameof(channel), "The uv index is invalid. Must be in the range 0 to 7.");
			if (uv.Length != 0 && !CheckCount(channel == 0 ? "uv" : "uv" + (channel + 1), uv.Length)) return;
			m_UVs[channel] = uv;
			m_UVDims[channel] = uv.Length == 0 ? 0 : dim;
		}

		private Vector2[] GetUV2(int channel) {
			if (!CanRead("uv")) return new Vector2[0];
			var src = m_UVs[channel];
			var r = new Vector2[src.Length];
			for (int i = 0; i < r.Length; i++) r[i] = new Vector2(src[i].x, src[i].y);
			return r;
		}

		private void SetUV2(int channel, IList<Vector2> uv) {
			var v = new Vector4[uv == null ? 0 : uv.Count];
			for (int i = 0; i < v.Length; i++) v[i] = new Vector4(uv[i].x, uv[i].y, 0f, 0f);
			SetUVArray(channel, v, 2);
		}

		public Vector2[] uv { get { return GetUV2(0); } set { SetUV2(0, value); } }

		public void SetUVs(int channel, List<Vector2> uvs) { SetUV2(channel, uvs); }

		// Index data. Indices must refer to existing vertices, else Unity logs an error and keeps
		// the old data.
		private void SetSubMesh(int submesh, int[] indices, MeshTopology topology, bool calculateBounds, int baseVertex) {
			if (submesh < 0 || submesh >= m_SubMeshes.Length) {
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			if (topology == MeshTopology.Triangles && indices.Length % 3 != 0) {
				Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
				return;
			}
			var idx = new int[indices.Length];
			for (int i = 0; i < idx.Length; i++) {
				int v = indices[i] + baseVertex;
				if (v < 0 || v >= m_Vertices.Length) {
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
					return;
				}
				idx[i] = v;
			}
			var subs = (SubMesh[])m_SubMeshes.Clone();
			subs[submesh] = new SubMesh { indices = idx, topology = topology };
			m_SubMeshes = subs;
			if (calculateBounds) RecalculateBounds();
		}

		// All triangle indices of every submesh, one after another.
		public int[] triangles {
			get {
				if (!CanRead("triangles")) return new int[0];
				var all = new List<int>();
				for (int i = 0; i < m_SubMeshes.Length; i++) all.AddRange(GetTriangles(i));
				return all.ToArray();
			}
			set {
				subMeshCount = 1;
				SetSubMesh(0, value ?? new int[0], MeshTopology.Triangles, true, 0);
			}
		}

		public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) {
			SetSubMesh(submesh, indices.ToArray(), topology, calculateBounds, baseVertex);
		}

		// Quads come back split into two triangles each, as in Unity; other topologies give none.
		public int[] GetTriangles(int submesh) {
			CheckSubmesh(submesh);
			if (!CanRead("triangles")) return new int[0];
			var sm = m_SubMeshes[submesh];
			if (sm.topology == MeshTopology.Triangles) return (int[])sm.indices.Clone();
			if (sm.topology != MeshTopology.Quads) return new int[0];
			var r = new int[sm.indices.Length / 4 * 6];
			for (int q = 0, o = 0; q + 3 < sm.indices.Length; q += 4) {
				r[o++] = sm.indices[q]; r[o++] = sm.indices[q + 1]; r[o++] = sm.indices[q + 2];
				r[o++] = sm.indices[q]; r[o++] = sm.indices[q + 2]; r[o++] = sm.indices[q + 3];
			}
			return r;
		}

		private void CheckSubmesh(int submesh) {
			if (submesh < 0 || submesh >= m_SubMeshes.Length) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
		}

		public void RecalculateBounds() {
			if (m_Vertices.Length == 0) {
				m_Bounds = new Bounds();
				return;
			}
			Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
			foreach (var v in m_Vertices) {
				lo = Vector3.Min(lo, v);
				hi = Vector3.Max(hi, v);
			}
			var b = new Bounds();
			b.SetMinMax(lo, hi);
			m_Bounds = b;
		}

		// Bytes of vertex and index data (twice over while a readable CPU copy is kept).
		internal long runtimeMemorySize {
			get {
				long stride = 12;
				if (m_Normals.Length > 0) stride += 12;
				if (m_Tangents.Length > 0) stride += 16;
				if (m_Colors.Length > 0) stride += 16;
				for (int c = 0; c < 8; c++) stride += m_UVDims[c] * 4;
				long indices = 0;
				foreach (var sm in m_SubMeshes) indices += sm.indices.Length;
				long bytes = stride * m_Vertices.Length + indices * (m_IndexFormat == IndexFormat.UInt16 ? 2 : 4);
				return m_Readable ? bytes * 2 : bytes;
			}
		}
	}

	public sealed class MeshFilter : Component {
		[SerializeField] private Mesh m_Mesh;
		[NonSerialized] private Mesh m_Instance;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		// The first read gives this filter its own copy of the shared mesh (or a new empty mesh),
		// as Unity does; later reads return that copy.
		public Mesh mesh {
			get {
				if (m_Mesh != null && ReferenceEquals(m_Mesh, m_Instance)) return m_Mesh;
				m_Instance = m_Mesh != null ? m_Mesh.CloneMesh(m_Mesh.name + " Instance") : new Mesh();
				m_Mesh = m_Instance;
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}
}
