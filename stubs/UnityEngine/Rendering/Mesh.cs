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

		public int vertexCount { get { return m_Vertices.Length; } }
		public bool isReadable { get { return m_Readable; } }
		public bool isDynamic { get { return m_Dynamic; } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
		public IndexFormat indexFormat { get { return m_IndexFormat; } set { m_IndexFormat = value; } }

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
		public void SetVertices(Vector3[] inVertices) { SetVertexArray((Vector3[])inVertices.Clone()); }
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); if (CanRead("vertices")) vertices.AddRange(m_Vertices); }

		public Vector3[] normals {
			get { return CanRead("normals") ? (Vector3[])m_Normals.Clone() : new Vector3[0]; }
			set { SetNormalArray(value == null ? new Vector3[0] : (Vector3[])value.Clone()); }
		}

		private void SetNormalArray(Vector3[] n) {
			if (n.Length != 0 && !CheckCount("normals", n.Length)) return;
			m_Normals = n;
		}

		public void SetNormals(List<Vector3> inNormals) { SetNormalArray(inNormals.ToArray()); }
		public void SetNormals(Vector3[] inNormals) { SetNormalArray((Vector3[])inNormals.Clone()); }
		public void GetNormals(List<Vector3> normals) { normals.Clear(); if (CanRead("normals")) normals.AddRange(m_Normals); }

		public Vector4[] tangents {
			get { return CanRead("tangents") ? (Vector4[])m_Tangents.Clone() : new Vector4[0]; }
			set { SetTangentArray(value == null ? new Vector4[0] : (Vector4[])value.Clone()); }
		}

		private void SetTangentArray(Vector4[] t) {
			if (t.Length != 0 && !CheckCount("tangents", t.Length)) return;
			m_Tangents = t;
		}

		public void SetTangents(List<Vector4> inTangents) { SetTangentArray(inTangents.ToArray()); }
		public void SetTangents(Vector4[] inTangents) { SetTangentArray((Vector4[])inTangents.Clone()); }

		public Color[] colors {
			get { return CanRead("colors") ? (Color[])m_Colors.Clone() : new Color[0]; }
			set { SetColorArray(value == null ? new Color[0] : (Color[])value.Clone()); }
		}

		public Color32[] colors32 {
			get {
				if (!CanRead("colors")) return new Color32[0];
				var r = new Color32[m_Colors.Length];
				for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i];
				return r;
			}
			set {
				var c = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < c.Length; i++) c[i] = value[i];
				SetColorArray(c);
			}
		}

		private void SetColorArray(Color[] c) {
			if (c.Length != 0 && !CheckCount("colors", c.Length)) return;
			m_Colors = c;
		}

		public void SetColors(List<Color> inColors) { SetColorArray(inColors.ToArray()); }
		public void SetColors(Color[] inColors) { SetColorArray((Color[])inColors.Clone()); }
		public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
		public void GetColors(List<Color> colors) { colors.Clear(); if (CanRead("colors")) colors.AddRange(m_Colors); }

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
		public Vector2[] uv2 { get { return GetUV2(1); } set { SetUV2(1, value); } }
		public Vector2[] uv3 { get { return GetUV2(2); } set { SetUV2(2, value); } }
		public Vector2[] uv4 { get { return GetUV2(3); } set { SetUV2(3, value); } }
		public Vector2[] uv5 { get { return GetUV2(4); } set { SetUV2(4, value); } }
		public Vector2[] uv6 { get { return GetUV2(5); } set { SetUV2(5, value); } }
		public Vector2[] uv7 { get { return GetUV2(6); } set { SetUV2(6, value); } }
		public Vector2[] uv8 { get { return GetUV2(7); } set { SetUV2(7, value); } }

		public void SetUVs(int channel, List<Vector2> uvs) { SetUV2(channel, uvs); }
		public void SetUVs(int channel, Vector2[] uvs) { SetUV2(channel, uvs); }

		public void SetUVs(int channel, List<Vector3> uvs) {
			var v = new Vector4[uvs.Count];
			for (int i = 0; i < v.Length; i++) v[i] = uvs[i];
			SetUVArray(channel, v, 3);
		}

		public void SetUVs(int channel, List<Vector4> uvs) { SetUVArray(channel, uvs.ToArray(), 4); }
		public void SetUVs(int channel, Vector4[] uvs) { SetUVArray(channel, (Vector4[])uvs.Clone(), 4); }

		public void GetUVs(int channel, List<Vector2> uvs) {
			uvs.Clear();
			uvs.AddRange(GetUV2(channel));
		}

		public void GetUVs(int channel, List<Vector3> uvs) {
			uvs.Clear();
			if (CanRead("uv")) foreach (var v in m_UVs[channel]) uvs.Add(v);
		}

		public void GetUVs(int channel, List<Vector4> uvs) {
			uvs.Clear();
			if (CanRead("uv")) uvs.AddRange(m_UVs[channel]);
		}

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

		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) {
			SetSubMesh(submesh, triangles, MeshTopology.Triangles, calculateBounds, baseVertex);
		}

		public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) {
			SetSubMesh(submesh, triangles.ToArray(), MeshTopology.Triangles, calculateBounds, baseVertex);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) {
			SetSubMesh(submesh, indices, topology, calculateBounds, baseVertex);
		}

		public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) {
			SetSubMesh(submesh, indices.ToArray(), topology, calculateBounds, baseVertex);
		}

		public int[] GetIndices(int submesh) {
			CheckSubmesh(submesh);
			return CanRead("indices") ? (int[])m_SubMeshes[submesh].indices.Clone() : new int[0];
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

		public MeshTopology GetTopology(int submesh) {
			CheckSubmesh(submesh);
			return m_SubMeshes[submesh].topology;
		}

		public uint GetIndexCount(int submesh) {
			CheckSubmesh(submesh);
			return (uint)m_SubMeshes[submesh].indices.Length;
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

		// Area-weighted average of the faces around each vertex (Unity's left-handed, clockwise winding).
		public void RecalculateNormals() {
			var n = new Vector3[m_Vertices.Length];
			for (int s = 0; s < m_SubMeshes.Length; s++) {
				var tris = GetTriangles(s);
				for (int i = 0; i + 2 < tris.Length; i += 3) {
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					var face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
					n[a] += face;
					n[b] += face;
					n[c] += face;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		public void Clear(bool keepVertexLayout = true) {
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Colors = new Color[0];
			m_UVs = NewUVs();
			m_UVDims = new int[8];
			var subs = new SubMesh[m_SubMeshes.Length];
			for (int i = 0; i < subs.Length; i++) subs[i] = new SubMesh { indices = new int[0], topology = MeshTopology.Triangles };
			m_SubMeshes = subs;
			m_Bounds = new Bounds();
		}

		public void MarkDynamic() { m_Dynamic = true; }

		// The data goes to the GPU; with markNoLongerReadable the CPU copy is dropped.
		public void UploadMeshData(bool markNoLongerReadable) {
			if (markNoLongerReadable) m_Readable = false;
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
