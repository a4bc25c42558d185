// Stand-in for the Unity engine: GL immediate mode, its vertices recorded into RenderLog.glBatches.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public static class GL {
		public const int QUADS = 7;

		private static readonly Stack<KeyValuePair<Matrix4x4, Matrix4x4>> s_Stack = new Stack<KeyValuePair<Matrix4x4, Matrix4x4>>();
		private static Matrix4x4 s_ModelView = Matrix4x4.identity;
		private static Matrix4x4 s_Projection = Matrix4x4.identity;
		private static Material s_Material;
		private static int s_Pass;
		private static int s_Mode = -1;
		private static List<Vector3> s_Vertices;
		private static List<Color> s_Colors;
		private static List<Vector3> s_TexCoords;
		private static Color s_Color = new Color(1f, 1f, 1f, 1f);
		private static Vector3 s_TexCoord;

		internal static void SetPassMaterial(Material material, int pass) {
			s_Material = material;
			s_Pass = pass;
		}

		public static void PushMatrix() { s_Stack.Push(new KeyValuePair<Matrix4x4, Matrix4x4>(s_ModelView, s_Projection)); }

		public static void PopMatrix() {
			if (s_Stack.Count == 0) return;
			var top = s_Stack.Pop();
			s_ModelView = top.Key;
			s_Projection = top.Value;
		}

		// x and y 0..1 across the screen, z -1..100 (Unity's ortho setup).
		public static void LoadOrtho() {
			s_ModelView = Matrix4x4.identity;
			var p = new Matrix4x4();
			p.m00 = 2f;
			p.m03 = -1f;
			p.m11 = 2f;
			p.m13 = -1f;
			p.m22 = -2f / 101f;
			p.m23 = -99f / 101f;
			p.m33 = 1f;
			s_Projection = p;
		}

		public static void Begin(int mode) {
			s_Mode = mode;
			s_Vertices = new List<Vector3>();
			s_Colors = new List<Color>();
			s_TexCoords = new List<Vector3>();
		}

		// Outside Begin/End a vertex goes nowhere, as in Unity.
		public static void Vertex3(float x, float y, float z) {
			if (s_Vertices == null) return;
			s_Vertices.Add(new Vector3(x, y, z));
			s_Colors.Add(s_Color);
			s_TexCoords.Add(s_TexCoord);
		}

		public static void End() {
			if (s_Vertices == null) return;
			// Unlike Unity's GL.End, which draws the vertices, this only stores them as a batch
			// with the current material, pass and both matrices.
			RenderLog.AddGL(new GLBatch {
				mode = s_Mode, material = s_Material, pass = s_Pass, modelView = s_ModelView, projection = s_Projection,
				vertices = s_Vertices, colors = s_Colors, texCoords = s_TexCoords, frame = Time.frameCount
			});
			s_Vertices = null;
			s_Colors = null;
			s_TexCoords = null;
			s_Mode = -1;
		}

		internal static void ResetState() {
			s_Stack.Clear();
			s_ModelView = Matrix4x4.identity;
			s_Projection = Matrix4x4.identity;
			s_Material = null;
			s_Pass = 0;
			s_Mode = -1;
			s_Vertices = null;
			s_Colors = null;
			s_TexCoords = null;
			s_Color = new Color(1f, 1f, 1f, 1f);
			s_TexCoord = Vector3.zero;
		}
	}
}
