// Stand-in for the Unity engine: UnityEngine.Random, the engine's global xorshift128 random generator.
using System;

namespace UnityEngine {
	/// <summary>
	/// Global random generator, seeded differently on every run until InitState is called; the
	/// same seed gives the same sequence.
	/// </summary>
	public static class Random {
		private static uint s0, s1, s2, s3;

		static Random() {
			InitState(Guid.NewGuid().GetHashCode());
		}

		public static void InitState(int seed) {
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		private static uint NextUInt() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = (s3 ^ (s3 >> 19)) ^ (t ^ (t >> 8));
			return s3;
		}

		// Uniform in 0..1, both ends included.
		private static float NextFloat() {
			return (NextUInt() & 0x007FFFFFu) * (1f / 8388607f);
		}

		/// <summary>
		/// Random float in 0..1, both ends included.
		/// </summary>
		public static float value { get { return NextFloat(); } }

		/// <summary>
		/// Random float between minInclusive and maxInclusive, both ends included.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive) {
			float t = NextFloat();
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		/// <summary>
		/// Uniformly distributed point inside or on the circle of radius 1.
		/// </summary>
		public static Vector2 insideUnitCircle {
			get {
				float theta = Range(0f, 2f * Mathf.PI);
				float radius = (float)Math.Sqrt(Range(0f, 1f));
				return new Vector2(radius * (float)Math.Cos(theta), radius * (float)Math.Sin(theta));
			}
		}
	}
}
