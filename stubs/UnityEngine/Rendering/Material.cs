// Stand-in for the Unity engine: Shader (with its global properties), Material and MaterialPropertyBlock.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	// Named shader properties keyed by Shader.PropertyToID; colours and vectors share one table,
	// and ints are kept as floats, as in Unity.
	internal sealed class PropertySheet {
		internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		internal readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
		internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

		internal void Clear() {
			floats.Clear();
			vectors.Clear();
			matrices.Clear();
			textures.Clear();
		}

		internal void CopyFrom(PropertySheet o) {
			Clear();
			foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
			foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
			foreach (var kv in o.matrices) matrices[kv.Key] = kv.Value;
			foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
		}

		internal float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }
		internal Vector4 GetVector(int id) { Vector4 v; return vectors.TryGetValue(id, out v) ? v : new Vector4(0f, 0f, 0f, 0f); }
	}

	public sealed class Shader : Object {
		private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		private static readonly List<string> s_Names = new List<string>();
		private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
		private static PropertySheet s_Globals = new PropertySheet();

		private int m_RenderQueue = 2000;

		private Shader() { }

		// Stand-in only: how a host makes a shader with its own queue (Unity's come from shader files).
		public static Shader Create(string name, int renderQueue = 2000) {
			return new Shader { name = name, m_RenderQueue = renderQueue };
		}

		public int renderQueue { get { return m_RenderQueue; } }
		public int passCount { get { return 1; } }

		// Finds (or, the first time, makes) the shader with that name; the same object comes back
		// for the same name until it is destroyed.
		public static Shader Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			Shader s;
			if (s_Found.TryGetValue(name, out s) && s != null) return s;
			s = new Shader { name = name };
			s_Found[name] = s;
			return s;
		}

		// Ids stay the same for a name for the whole run, as in Unity.
		public static int PropertyToID(string name) {
			if (name == null) throw new ArgumentNullException(nameof(name));
			int id;
			if (!s_Ids.TryGetValue(name, out id)) {
				id = s_Names.Count + 1000;
				s_Ids[name] = id;
				s_Names.Add(name);
			}
			return id;
		}

		public static void SetGlobalFloat(string name, float value) { s_Globals.floats[PropertyToID(name)] = value; }
		public static void SetGlobalFloat(int nameID, float value) { s_Globals.floats[nameID] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals.vectors[nameID] = value; }

		public static float GetGlobalFloat(string name) { return s_Globals.GetFloat(PropertyToID(name)); }

		internal static void ResetState() {
			s_Globals = new PropertySheet();
			s_Found.Clear();
		}
	}

	public class Material : Object {
		private Shader m_Shader;
		private int m_CustomRenderQueue = -1;
		// Never changed in place (each write swaps in a changed copy), so a copy made by
		// Instantiate can share it safely.
		private PropertySheet m_Props = new PropertySheet();

		private Material() { }

		public Material(Shader shader) {
			if (shader == null) throw new ArgumentNullException(nameof(shader));
			m_Shader = shader;
		}

		public Material(Material source) {
			if (source == null) throw new ArgumentNullException(nameof(source));
			m_Shader = source.m_Shader;
			m_CustomRenderQueue = source.m_CustomRenderQueue;
			m_Props = source.m_Props;
			name = source.name;
		}

		private PropertySheet Edit() {
			var s = new PropertySheet();
			s.CopyFrom(m_Props);
			m_Props = s;
			return s;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		// -1 (the default) means the shader's own queue.
		public int renderQueue {
			get {
				if (m_CustomRenderQueue >= 0) return m_CustomRenderQueue;
				return m_Shader != null ? m_Shader.renderQueue : 2000;
			}
			set { m_CustomRenderQueue = Math.Clamp(value, -1, 5000); }
		}

		public int passCount { get { return m_Shader != null ? m_Shader.passCount : 0; } }

		// Makes this the material GL immediate-mode draws use.
		public bool SetPass(int pass) {
			if (pass < 0 || pass >= passCount) return false;
			GL.SetPassMaterial(this, pass);
			return true;
		}

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { Edit().vectors[nameID] = value; }
	}

	public sealed class MaterialPropertyBlock {
		internal readonly PropertySheet sheet = new PropertySheet();

		public void Clear() { sheet.Clear(); }

		internal MaterialPropertyBlock Copy() {
			var b = new MaterialPropertyBlock();
			b.sheet.CopyFrom(sheet);
			return b;
		}

		public void SetFloat(string name, float value) { sheet.floats[Shader.PropertyToID(name)] = value; }
		public void SetVector(string name, Vector4 value) { sheet.vectors[Shader.PropertyToID(name)] = value; }
		public void SetColor(string name, Color value) { sheet.vectors[Shader.PropertyToID(name)] = value; }

		public float GetFloat(string name) { return sheet.GetFloat(Shader.PropertyToID(name)); }
		public Vector4 GetVector(string name) { return sheet.GetVector(Shader.PropertyToID(name)); }
		public Color GetColor(string name) { return sheet.GetVector(Shader.PropertyToID(name)); }
	}
}
