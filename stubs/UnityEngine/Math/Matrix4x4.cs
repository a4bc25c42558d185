// Stand-in for the Unity engine: the Matrix4x4 transform type (column vectors, m<row><column> fields).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine {
	[JsonObject(MemberSerialization.Fields)]
	public struct Matrix4x4 : IEquatable<Matrix4x4> {
		// Declared column by column, as in Unity.
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3) {
			m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
			m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
			m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
			m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
		}

		public float this[int row, int column] {
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		/// <summary>
		/// Element by column-major index: index = row + column * 4.
		/// </summary>
		public float this[int index] {
			get {
				switch (index) {
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set {
				switch (index) {
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public static Matrix4x4 identity {
			get {
				var m = new Matrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		/// <summary>
		/// The inverse matrix; a singular matrix gives the zero matrix, as in Unity.
		/// </summary>
		public Matrix4x4 inverse {
			get {
				System.Numerics.Matrix4x4 inv;
				if (!System.Numerics.Matrix4x4.Invert(ToNumerics(this), out inv)) {
					return zero;
				}
				return FromNumerics(inv);
			}
		}

		/// <summary>
		/// A column index such as 4 or -1 turns into the element index 16 or -4, so the element
		/// indexer throws IndexOutOfRangeException with "Invalid matrix index!", whereas Unity's
		/// GetColumn throws the same exception type with the message "Invalid column index!".
		/// </summary>
		public Vector4 GetColumn(int index) {
			return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
		}

		public void SetRow(int index, Vector4 row) {
			this[index, 0] = row.x;
			this[index, 1] = row.y;
			this[index, 2] = row.z;
			this[index, 3] = row.w;
		}

		public Vector3 MultiplyPoint3x4(Vector3 point) {
			return new Vector3(
				m00 * point.x + m01 * point.y + m02 * point.z + m03,
				m10 * point.x + m11 * point.y + m12 * point.z + m13,
				m20 * point.x + m21 * point.y + m22 * point.z + m23);
		}

		/// <summary>
		/// Translation * rotation * scale: scales first, then rotates, then translates.
		/// </summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			var m = new Matrix4x4();
			m.m00 = (1f - (yy + zz)) * s.x;
			m.m10 = (xy + wz) * s.x;
			m.m20 = (xz - wy) * s.x;
			m.m01 = (xy - wz) * s.y;
			m.m11 = (1f - (xx + zz)) * s.y;
			m.m21 = (yz + wx) * s.y;
			m.m02 = (xz + wy) * s.z;
			m.m12 = (yz - wx) * s.z;
			m.m22 = (1f - (xx + yy)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs) {
			var res = new Matrix4x4();
			for (int r = 0; r < 4; r++) {
				for (int c = 0; c < 4; c++) {
					res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
				}
			}
			return res;
		}

		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs) {
			return lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1) &&
			       lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
		}

		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) { return !(lhs == rhs); }

		// System.Numerics uses row vectors, so its matrix is the transpose of Unity's.
		private static System.Numerics.Matrix4x4 ToNumerics(Matrix4x4 m) {
			return new System.Numerics.Matrix4x4(
				m.m00, m.m10, m.m20, m.m30,
				m.m01, m.m11, m.m21, m.m31,
				m.m02, m.m12, m.m22, m.m32,
				m.m03, m.m13, m.m23, m.m33);
		}

		private static Matrix4x4 FromNumerics(System.Numerics.Matrix4x4 n) {
			return new Matrix4x4(
				new Vector4(n.M11, n.M12, n.M13, n.M14),
				new Vector4(n.M21, n.M22, n.M23, n.M24),
				new Vector4(n.M31, n.M32, n.M33, n.M34),
				new Vector4(n.M41, n.M42, n.M43, n.M44));
		}

		public override bool Equals(object other) { return other is Matrix4x4 && Equals((Matrix4x4)other); }

		public bool Equals(Matrix4x4 other) {
			return GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1)) &&
			       GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
		}

		public override int GetHashCode() {
			return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^
			       (GetColumn(3).GetHashCode() >> 1);
		}

		public override string ToString() { return ToString(null); }

		public string ToString(string format) {
			if (string.IsNullOrEmpty(format)) format = "F5";
			var sb = new System.Text.StringBuilder();
			for (int r = 0; r < 4; r++) {
				for (int c = 0; c < 4; c++) {
					if (c > 0) sb.Append('\t');
					sb.Append(this[r, c].ToString(format, CultureInfo.InvariantCulture.NumberFormat));
				}
				sb.Append('\n');
			}
			return sb.ToString();
		}
	}
}
