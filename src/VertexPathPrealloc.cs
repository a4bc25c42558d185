using System;
using PathCreation;
using UnityEngine;

/// <summary>
/// A BezierPath sampled into points evenly spaced along the curve, held in arrays allocated once, so the path can be
/// resampled while playing without garbage. Results stay in the path's own space (the owner's local space); the
/// owner turns them into world space. t runs 0..1 by distance along the samples.
/// </summary>
public class VertexPathPrealloc {
	// Fine steps per sample spacing when walking a segment to measure distance.
	private const int stepsPerSpacing = 4;
	private const int maxStepsPerSegment = 1 << 16;
	private const float minSpacing = 0.0001f;

	// The component whose local space the samples are in.
	private readonly Component owner;
	private readonly Vector3[] points;
	private readonly Vector3[] tangents;
	private readonly Vector3[] ups;
	private readonly float[] distances;
	private int count;

	/// <summary>
	/// Length of the sampled path (sum of the distances between samples).
	/// </summary>
	public float length { get; private set; }

	public VertexPathPrealloc(int maxPoints, Component owner) {
		if (maxPoints < 2) {
			throw new ArgumentOutOfRangeException(nameof(maxPoints), "a sampled path needs room for at least 2 points");
		}
		this.owner = owner;
		points = new Vector3[maxPoints];
		tangents = new Vector3[maxPoints];
		ups = new Vector3[maxPoints];
		distances = new float[maxPoints];
	}

	/// <summary>
	/// Resamples the path with one point every precision units. A path too long for the preallocated points is
	/// sampled more coarsely so that it still fits whole. The first and last anchors are always samples.
	/// </summary>
	public void Update(BezierPath path, float precision) {
		count = 0;
		length = 0f;
		if (path == null || path.NumPoints == 0) {
			return;
		}
		if (path.NumSegments == 0) {
			points[0] = path.GetPoint(0);
			tangents[0] = Vector3.forward;
			ups[0] = Vector3.up;
			distances[0] = 0f;
			count = 1;
			return;
		}

		float spacing = Mathf.Max(precision, minSpacing);
		bool full;
		float arcLength = Sample(path, spacing, out full);
		if (full) {
			// A little wider than an exact fit, since the walk measures slightly differently at the new spacing.
			Sample(path, arcLength / (points.Length - 1) * 1.01f, out full);
		}

		distances[0] = 0f;
		for (int i = 1; i < count; ++i) {
			distances[i] = distances[i - 1] + (points[i] - points[i - 1]).magnitude;
		}
		length = distances[count - 1];
		ComputeUps();
	}

	public Vector3 GetPoint(float t) {
		if (count == 0) {
			return Vector3.zero;
		}
		// Beyond the ends the path carries on straight along its end directions.
		if (t < 0f) {
			return points[0] + tangents[0] * (t * length);
		}
		if (t > 1f) {
			return points[count - 1] + tangents[count - 1] * ((t - 1f) * length);
		}
		int i;
		float f;
		Locate(t, out i, out f);
		return Vector3.Lerp(points[i], points[i + 1], f);
	}

	/// <summary>
	/// Unit tangent along the path (towards its end).
	/// </summary>
	public Vector3 GetDirection(float t) {
		if (count == 0) {
			return Vector3.forward;
		}
		int i;
		float f;
		Locate(t, out i, out f);
		var dir = Vector3.Lerp(tangents[i], tangents[i + 1], f).normalized;
		return dir.sqrMagnitude > 0f ? dir : tangents[f < 0.5f ? i : i + 1];
	}

	/// <summary>
	/// Looks along the path. Its up starts as close to Vector3.up as the start direction allows and is carried
	/// along the path without twisting (rotation-minimising frames), so a path in a horizontal plane keeps it
	/// straight up.
	/// </summary>
	public Quaternion GetRotation(float t) {
		if (count == 0) {
			return Quaternion.identity;
		}
		int i;
		float f;
		Locate(t, out i, out f);
		var up = Vector3.Lerp(ups[i], ups[i + 1], f);
		return Quaternion.LookRotation(GetDirection(t), up);
	}

	/// <summary>
	/// Heading only: looks along the path's direction flattened onto the XZ plane with Vector3.up as up, so
	/// there is neither pitch nor roll. On a vertical stretch the heading comes from the carried up vector.
	/// </summary>
	public Quaternion GetRotationXZ(float t) {
		if (count == 0) {
			return Quaternion.identity;
		}
		var dir = GetDirection(t);
		var flat = new Vector3(dir.x, 0f, dir.z);
		if (flat.sqrMagnitude < 1e-8f) {
			int i;
			float f;
			Locate(t, out i, out f);
			// Climbing, the old forward is behind the carried up; diving, in front of it.
			var up = Vector3.Lerp(ups[i], ups[i + 1], f) * (dir.y > 0f ? -1f : 1f);
			flat = new Vector3(up.x, 0f, up.z);
		}
		return Quaternion.LookRotation(flat, Vector3.up);
	}

	// Sample i and the fraction f towards sample i+1 at t (clamped to 0..1). With one sample, i+1 is i.
	private void Locate(float t, out int i, out float f) {
		if (count < 2) {
			i = 0;
			f = 0f;
			return;
		}
		float d = Mathf.Clamp01(t) * length;
		int lo = 0;
		int hi = count - 2;
		// Last sample index in 0..count-2 whose distance is <= d.
		while (lo < hi) {
			int mid = (lo + hi + 1) / 2;
			if (distances[mid] <= d) {
				lo = mid;
			} else {
				hi = mid - 1;
			}
		}
		i = lo;
		float span = distances[i + 1] - distances[i];
		f = span > 0f ? Mathf.Clamp01((d - distances[i]) / span) : 0f;
	}

	// Walks the curve in fine steps and places a sample every spacing units of distance. Stops placing (full = true)
	// when only the slot for the end point is left, but still returns the whole distance walked.
	private float Sample(BezierPath path, float spacing, out bool full) {
		full = false;
		count = 0;
		int segments = path.NumSegments;
		AddSample(path, 0, 0f);

		float arcLength = 0f;
		float need = spacing;
		for (int seg = 0; seg < segments; ++seg) {
			var p0 = path.GetSegmentPoint(seg, 0);
			var p1 = path.GetSegmentPoint(seg, 1);
			var p2 = path.GetSegmentPoint(seg, 2);
			var p3 = path.GetSegmentPoint(seg, 3);
			float controlNet = (p1 - p0).magnitude + (p2 - p1).magnitude + (p3 - p2).magnitude;
			int steps = Mathf.Clamp(Mathf.CeilToInt(controlNet / spacing * stepsPerSpacing), 1, maxStepsPerSegment);

			var prev = p0;
			float prevT = 0f;
			for (int k = 1; k <= steps; ++k) {
				float t = (float)k / steps;
				var pos = Bezier(p0, p1, p2, p3, t);
				float d = (pos - prev).magnitude;
				float used = 0f;
				while (d - used >= need) {
					used += need;
					need = spacing;
					if (count < points.Length - 1) {
						AddSample(path, seg, prevT + (t - prevT) * (used / d));
					} else {
						full = true;
					}
				}
				need -= d - used;
				arcLength += d;
				prev = pos;
				prevT = t;
			}
		}

		// A sample that landed on the end is replaced by the exact end point.
		if (!full && count > 1 && spacing - need < spacing * 0.01f) {
			--count;
		}
		AddSample(path, segments - 1, 1f);
		return arcLength;
	}

	private void AddSample(BezierPath path, int seg, float t) {
		var p0 = path.GetSegmentPoint(seg, 0);
		var p1 = path.GetSegmentPoint(seg, 1);
		var p2 = path.GetSegmentPoint(seg, 2);
		var p3 = path.GetSegmentPoint(seg, 3);
		points[count] = Bezier(p0, p1, p2, p3, t);

		var tangent = BezierDerivative(p0, p1, p2, p3, t);
		if (tangent.sqrMagnitude < 1e-12f) {
			// A handle on its anchor: the direction the curve leaves in.
			tangent = Bezier(p0, p1, p2, p3, Mathf.Min(t + 0.001f, 1f)) - Bezier(p0, p1, p2, p3, Mathf.Max(t - 0.001f, 0f));
		}
		if (tangent.sqrMagnitude < 1e-12f) {
			tangent = count > 0 ? tangents[count - 1] : Vector3.forward;
		}
		tangents[count] = tangent.normalized;
		++count;
	}

	// Rotation-minimising frames by double reflection (Wang et al. 2008).
	private void ComputeUps() {
		var t0 = tangents[0];
		var up = Vector3.ProjectOnPlane(Vector3.up, t0);
		if (up.sqrMagnitude < 1e-8f) {
			// Starting straight up (or down): up points back (or forward), as if pitched from level.
			up = Vector3.ProjectOnPlane(t0.y > 0f ? Vector3.back : Vector3.forward, t0);
		}
		ups[0] = up.normalized;

		for (int i = 1; i < count; ++i) {
			var r = ups[i - 1];
			var tPrev = tangents[i - 1];
			var v1 = points[i] - points[i - 1];
			float c1 = Vector3.Dot(v1, v1);
			if (c1 > 1e-12f) {
				r -= v1 * (2f / c1 * Vector3.Dot(v1, r));
				tPrev -= v1 * (2f / c1 * Vector3.Dot(v1, tPrev));
			}
			var v2 = tangents[i] - tPrev;
			float c2 = Vector3.Dot(v2, v2);
			if (c2 > 1e-12f) {
				r -= v2 * (2f / c2 * Vector3.Dot(v2, r));
			}
			r = Vector3.ProjectOnPlane(r, tangents[i]).normalized;
			ups[i] = r.sqrMagnitude > 0f ? r : ups[i - 1];
		}
	}

	private static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		float u = 1f - t;
		return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
	}

	private static Vector3 BezierDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		float u = 1f - t;
		return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
	}
}
