// Stand-in for the Unity engine: AnimationCurve and its Keyframe, evaluated as cubic Hermite segments.
using System;
using Newtonsoft.Json;

namespace UnityEngine {
	/// <summary>
	/// A key of an AnimationCurve: the value at a time, and the slopes (value per unit time)
	/// arriving at and leaving the key.
	/// </summary>
	[JsonObject(MemberSerialization.Fields)]
	public struct Keyframe {
		[JsonProperty("time"), SerializeField] private float m_Time;
		[JsonProperty("value"), SerializeField] private float m_Value;
		[JsonProperty("inTangent"), SerializeField] private float m_InTangent;
		[JsonProperty("outTangent"), SerializeField] private float m_OutTangent;

		public Keyframe(float time, float value) {
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	/// <summary>
	/// Curve through keyframes sorted by time. Before the first key and after the last it holds
	/// the end values (Unity's default clamp wrap mode); with no keys it evaluates to 0.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AnimationCurve {
		[SerializeField] private Keyframe[] m_Keys;

		public AnimationCurve() {
			m_Keys = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}

		/// <summary>
		/// A copy of the keys; assigning sorts a copy of the given array by time.
		/// </summary>
		[JsonProperty("keys")]
		public Keyframe[] keys {
			get { return (Keyframe[])m_Keys.Clone(); }
			set {
				var copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				// Stable sort, so keys with equal times keep their order.
				var order = new int[copy.Length];
				for (int i = 0; i < order.Length; i++) order[i] = i;
				Array.Sort(order, (a, b) => {
					int c = copy[a].time.CompareTo(copy[b].time);
					return c != 0 ? c : a.CompareTo(b);
				});
				m_Keys = new Keyframe[copy.Length];
				for (int i = 0; i < order.Length; i++) m_Keys[i] = copy[order[i]];
			}
		}

		/// <summary>
		/// Value at time: Hermite interpolation between the two keys around it, using the left
		/// key's outTangent and the right key's inTangent; an infinite tangent makes the segment a
		/// step holding the left key's value.
		/// </summary>
		public float Evaluate(float time) {
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 0;
			while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
			Keyframe lhs = m_Keys[i];
			Keyframe rhs = m_Keys[i + 1];
			float dx = rhs.time - lhs.time;
			if (dx <= 0f) return rhs.value;
			if (float.IsInfinity(lhs.outTangent) || float.IsInfinity(rhs.inTangent)) return lhs.value;
			float t = (time - lhs.time) / dx;
			float m0 = lhs.outTangent * dx;
			float m1 = rhs.inTangent * dx;
			float t2 = t * t;
			float t3 = t2 * t;
			float a = 2f * t3 - 3f * t2 + 1f;
			float b = t3 - 2f * t2 + t;
			float c = t3 - t2;
			float d = -2f * t3 + 3f * t2;
			return a * lhs.value + b * m0 + c * m1 + d * rhs.value;
		}

		/// <summary>
		/// Straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
		/// </summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			if (timeStart == timeEnd) {
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		/// <summary>
		/// S-curve with flat tangents at both ends.
		/// </summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			if (timeStart == timeEnd) {
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
