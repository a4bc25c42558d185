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

		internal bool isEmpty {
			get { return floats.Count == 0 && vectors.Count == 0 && matrices.Count == 0 && textures.Count == 0; }
		}

		internal bool Has(int id) {
			return floats.ContainsKey(id) || vectors.ContainsKey(id) || matrices.ContainsKey(id) || textures.ContainsKey(id);
		}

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
		internal Matrix4x4 GetMatrix(int id) { Matrix4x4 v; return matrices.TryGetValue(id, out v) ? v : Matrix4x4.identity; }
		internal Texture GetTexture(int id) { Texture v; return textures.TryGetValue(id, out v) ? v : null; }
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
		public bool isSupported { get { return true; } }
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

		internal static string IdToName(int id) {
			int i = id - 1000;
			return i >= 0 && i < s_Names.Count ? s_Names[i] : null;
		}

		public static void SetGlobalFloat(string name, float value) { s_Globals.floats[PropertyToID(name)] = value; }
		public static void SetGlobalFloat(int nameID, float value) { s_Globals.floats[nameID] = value; }
		public static void SetGlobalInt(string name, int value) { s_Globals.floats[PropertyToID(name)] = value; }
		public static void SetGlobalInt(int nameID, int value) { s_Globals.floats[nameID] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_Globals.vectors[PropertyToID(name)] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals.vectors[nameID] = value; }
		public static void SetGlobalColor(string name, Color value) { s_Globals.vectors[PropertyToID(name)] = value; }
		public static void SetGlobalColor(int nameID, Color value) { s_Globals.vectors[nameID] = value; }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals.matrices[PropertyToID(name)] = value; }
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_Globals.matrices[nameID] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_Globals.textures[PropertyToID(name)] = value; }
		public static void SetGlobalTexture(int nameID, Texture value) { s_Globals.textures[nameID] = value; }

		public static float GetGlobalFloat(string name) { return s_Globals.GetFloat(PropertyToID(name)); }
		public static float GetGlobalFloat(int nameID) { return s_Globals.GetFloat(nameID); }
		public static int GetGlobalInt(string name) { return (int)s_Globals.GetFloat(PropertyToID(name)); }
		public static int GetGlobalInt(int nameID) { return (int)s_Globals.GetFloat(nameID); }
		public static Vector4 GetGlobalVector(string name) { return s_Globals.GetVector(PropertyToID(name)); }
		public static Vector4 GetGlobalVector(int nameID) { return s_Globals.GetVector(nameID); }
		public static Color GetGlobalColor(string name) { return s_Globals.GetVector(PropertyToID(name)); }
		public static Color GetGlobalColor(int nameID) { return s_Globals.GetVector(nameID); }
		public static Matrix4x4 GetGlobalMatrix(string name) { return s_Globals.GetMatrix(PropertyToID(name)); }
		public static Matrix4x4 GetGlobalMatrix(int nameID) { return s_Globals.GetMatrix(nameID); }
		public static Texture GetGlobalTexture(string name) { return s_Globals.GetTexture(PropertyToID(name)); }
		public static Texture GetGlobalTexture(int nameID) { return s_Globals.GetTexture(nameID); }

		internal static void ResetState() {
			s_Globals = new PropertySheet();
			s_Found.Clear();
		}
	}

	public class Material : Object {
		private static readonly int s_ColorId = Shader.PropertyToID("_Color");
		private static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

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

		internal PropertySheet properties { get { return m_Props; } }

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

		public Color color { get { return GetColor(s_ColorId); } set { SetColor(s_ColorId, value); } }
		public Texture mainTexture { get { return GetTexture(s_MainTexId); } set { SetTexture(s_MainTexId, value); } }
		public int passCount { get { return m_Shader != null ? m_Shader.passCount : 0; } }

		// Makes this the material GL immediate-mode draws use.
		public bool SetPass(int pass) {
			if (pass < 0 || pass >= passCount) return false;
			GL.SetPassMaterial(this, pass);
			return true;
		}

		public void CopyPropertiesFromMaterial(Material mat) {
			if (mat == null) throw new ArgumentNullException(nameof(mat));
			m_Props = mat.m_Props;
		}

		public bool HasProperty(string name) { return m_Props.Has(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return m_Props.Has(nameID); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { Edit().floats[nameID] = value; }
		public void SetInt(string name, int value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { Edit().vectors[nameID] = value; }
		public void SetColor(string name, Color value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { SetVector(nameID, value); }
		public void SetMatrix(string name, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(name), value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { Edit().matrices[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { Edit().textures[nameID] = value; }

		public float GetFloat(string name) { return m_Props.GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return m_Props.GetFloat(nameID); }
		public int GetInt(string name) { return (int)m_Props.GetFloat(Shader.PropertyToID(name)); }
		public int GetInt(int nameID) { return (int)m_Props.GetFloat(nameID); }
		public Vector4 GetVector(string name) { return m_Props.GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return m_Props.GetVector(nameID); }
		public Color GetColor(string name) { return m_Props.GetVector(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return m_Props.GetVector(nameID); }
		public Matrix4x4 GetMatrix(string name) { return m_Props.GetMatrix(Shader.PropertyToID(name)); }
		public Matrix4x4 GetMatrix(int nameID) { return m_Props.GetMatrix(nameID); }
		public Texture GetTexture(string name) { return m_Props.GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return m_Props.GetTexture(nameID); }
	}

	public sealed class MaterialPropertyBlock {
		internal readonly PropertySheet sheet = new PropertySheet();

		public bool isEmpty { get { return sheet.isEmpty; } }

		public void Clear() { sheet.Clear(); }

		internal MaterialPropertyBlock Copy() {
			var b = new MaterialPropertyBlock();
			b.sheet.CopyFrom(sheet);
			return b;
		}

		public bool HasProperty(string name) { return sheet.Has(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return sheet.Has(nameID); }
		public bool HasFloat(string name) { return sheet.floats.ContainsKey(Shader.PropertyToID(name)); }
		public bool HasFloat(int nameID) { return sheet.floats.ContainsKey(nameID); }
		public bool HasVector(string name) { return sheet.vectors.ContainsKey(Shader.PropertyToID(name)); }
		public bool HasVector(int nameID) { return sheet.vectors.ContainsKey(nameID); }
		public bool HasColor(string name) { return HasVector(name); }
		public bool HasColor(int nameID) { return HasVector(nameID); }

		public void SetFloat(string name, float value) { sheet.floats[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { sheet.floats[nameID] = value; }
		public void SetInt(string name, int value) { sheet.floats[Shader.PropertyToID(name)] = value; }
		public void SetInt(int nameID, int value) { sheet.floats[nameID] = value; }
		public void SetVector(string name, Vector4 value) { sheet.vectors[Shader.PropertyToID(name)] = value; }
		public void SetVector(int nameID, Vector4 value) { sheet.vectors[nameID] = value; }
		public void SetColor(string name, Color value) { sheet.vectors[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { sheet.vectors[nameID] = value; }
		public void SetMatrix(string name, Matrix4x4 value) { sheet.matrices[Shader.PropertyToID(name)] = value; }
		public void SetMatrix(int nameID, Matrix4x4 value) { sheet.matrices[nameID] = value; }
		public void SetTexture(string name, Texture value) { sheet.textures[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int nameID, Texture value) { sheet.textures[nameID] = value; }

		public float GetFloat(string name) { return sheet.GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return sheet.GetFloat(nameID); }
		public int GetInt(string name) { return (int)sheet.GetFloat(Shader.PropertyToID(name)); }
		public int GetInt(int nameID) { return (int)sheet.GetFloat(nameID); }
		public Vector4 GetVector(string name) { return sheet.GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return sheet.GetVector(nameID); }
		public Color GetColor(string name) { return sheet.GetVector(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return sheet.GetVector(nameID); }
		public Matrix4x4 GetMatrix(string name) { return sheet.GetMatrix(Shader.PropertyToID(name)); }
		public Matrix4x4 GetMatrix(int nameID) { return sheet.GetMatrix(nameID); }
		public Texture GetTexture(string name) { return sheet.GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return sheet.GetTexture(nameID); }
	}
}
