// Stand-in for the Unity engine: the Vector2, Vector3 and Vector4 value types.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine {
	[JsonObject(MemberSerialization.Fields)]
	public struct Vector2 : IEquatable<Vector2>, IFormattable {
		public const float kEpsilon = 0.00001f;

		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public Vector2 normalized {
			get {
				var v = new Vector2(x, y);
				v.Normalize();
				return v;
			}
		}

		public void Normalize() {
			float mag = magnitude;
			if (mag > kEpsilon) {
				this = this / mag;
			} else {
				this = zero;
			}
		}

		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

		public static bool operator ==(Vector2 lhs, Vector2 rhs) {
			float dx = lhs.x - rhs.x;
			float dy = lhs.y - rhs.y;
			return dx * dx + dy * dy < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector2 lhs, Vector2 rhs) { return !(lhs == rhs); }

		public override bool Equals(object other) { return other is Vector2 && Equals((Vector2)other); }
		public bool Equals(Vector2 other) { return x == other.x && y == other.y; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }

		public override string ToString() { return ToString(null, null); }
		public string ToString(string format) { return ToString(format, null); }

		public string ToString(string format, IFormatProvider formatProvider) {
			if (string.IsNullOrEmpty(format)) format = "F2";
			if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ")";
		}
	}

	[JsonObject(MemberSerialization.Fields)]
	public struct Vector3 : IEquatable<Vector3>, IFormattable {
		public const float kEpsilon = 0.00001f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public Vector3 normalized { get { return Normalize(this); } }

		public void Normalize() {
			this = Normalize(this);
		}

		public static Vector3 Normalize(Vector3 value) {
			float mag = Magnitude(value);
			if (mag > kEpsilon) {
				return value / mag;
			}
			return zero;
		}

		public static float Magnitude(Vector3 vector) { return (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z); }
		public static float Dot(Vector3 lhs, Vector3 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }

		public static Vector3 Cross(Vector3 lhs, Vector3 rhs) {
			return new Vector3(
				lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.x * rhs.y - lhs.y * rhs.x);
		}

		public static float Distance(Vector3 a, Vector3 b) {
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			float dz = a.z - b.z;
			return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3 Min(Vector3 lhs, Vector3 rhs) { return new Vector3(Mathf.Min(lhs.x, rhs.x), Mathf.Min(lhs.y, rhs.y), Mathf.Min(lhs.z, rhs.z)); }
		public static Vector3 Max(Vector3 lhs, Vector3 rhs) { return new Vector3(Mathf.Max(lhs.x, rhs.x), Mathf.Max(lhs.y, rhs.y), Mathf.Max(lhs.z, rhs.z)); }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) {
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Interpolates the direction along the great circle and the length linearly; t is clamped.
		/// </summary>
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Vector3 SlerpUnclamped(Vector3 a, Vector3 b, float t) {
			float aMag = a.magnitude;
			float bMag = b.magnitude;
			if (aMag < kEpsilon || bMag < kEpsilon) {
				return LerpUnclamped(a, b, t);
			}
			float lerpedMagnitude = aMag + (bMag - aMag) * t;
			float dot = Dot(a, b) / (aMag * bMag);
			if (dot > 1f - kEpsilon) {
				return LerpUnclamped(a, b, t);
			}
			Vector3 aNorm = a / aMag;
			Vector3 axis;
			float angle;
			if (dot < -1f + kEpsilon) {
				axis = OrthoNormalVectorFast(aNorm);
				angle = Mathf.PI * t;
			} else {
				axis = Normalize(Cross(a, b));
				angle = (float)Math.Acos(dot) * t;
			}
			return RotateAroundAxis(aNorm, axis, angle) * lerpedMagnitude;
		}

		public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) {
			float sqrMag = Dot(planeNormal, planeNormal);
			if (sqrMag < Mathf.Epsilon) {
				return vector;
			}
			float dot = Dot(vector, planeNormal);
			return new Vector3(
				vector.x - planeNormal.x * dot / sqrMag,
				vector.y - planeNormal.y * dot / sqrMag,
				vector.z - planeNormal.z * dot / sqrMag);
		}

		// Unit vector perpendicular to the unit vector n.
		private static Vector3 OrthoNormalVectorFast(Vector3 n) {
			if (Math.Abs(n.z) > 0.70710678f) {
				float k = 1f / (float)Math.Sqrt(n.y * n.y + n.z * n.z);
				return new Vector3(0f, -n.z * k, n.y * k);
			}
			float k2 = 1f / (float)Math.Sqrt(n.x * n.x + n.y * n.y);
			return new Vector3(-n.y * k2, n.x * k2, 0f);
		}

		// Rodrigues rotation of v about the unit axis by angle radians, in the same sense as Quaternion.AngleAxis.
		private static Vector3 RotateAroundAxis(Vector3 v, Vector3 axis, float angle) {
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			return v * c + Cross(axis, v) * s + axis * (Dot(axis, v) * (1f - c));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		public static bool operator ==(Vector3 lhs, Vector3 rhs) {
			float dx = lhs.x - rhs.x;
			float dy = lhs.y - rhs.y;
			float dz = lhs.z - rhs.z;
			return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector3 lhs, Vector3 rhs) { return !(lhs == rhs); }

		public override bool Equals(object other) { return other is Vector3 && Equals((Vector3)other); }
		public bool Equals(Vector3 other) { return x == other.x && y == other.y && z == other.z; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

		public override string ToString() { return ToString(null, null); }
		public string ToString(string format) { return ToString(format, null); }

		public string ToString(string format, IFormatProvider formatProvider) {
			if (string.IsNullOrEmpty(format)) format = "F2";
			if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", " +
			       z.ToString(format, formatProvider) + ")";
		}
	}

	[JsonObject(MemberSerialization.Fields)]
	public struct Vector4 : IEquatable<Vector4>, IFormattable {
		public const float kEpsilon = 0.00001f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }

		public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
		public float sqrMagnitude { get { return Dot(this, this); } }

		public static float Dot(Vector4 a, Vector4 b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }

		public static bool operator ==(Vector4 lhs, Vector4 rhs) {
			return (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector4 lhs, Vector4 rhs) { return !(lhs == rhs); }

		public static implicit operator Vector4(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
		public static implicit operator Vector4(Vector2 v) { return new Vector4(v.x, v.y, 0f, 0f); }

		public override bool Equals(object other) { return other is Vector4 && Equals((Vector4)other); }
		public bool Equals(Vector4 other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

		public override string ToString() { return ToString(null, null); }
		public string ToString(string format) { return ToString(format, null); }

		public string ToString(string format, IFormatProvider formatProvider) {
			if (string.IsNullOrEmpty(format)) format = "F2";
			if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", " +
			       z.ToString(format, formatProvider) + ", " + w.ToString(format, formatProvider) + ")";
		}
	}
}
