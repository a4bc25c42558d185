/*
 * Static interpolation and geometry helpers for floats and Vector2/Vector3. Each vector overload
 * applies the float version to each component separately.
 */
using System;
using UnityEngine;

public static class Mathfx {
	/// <summary>
	/// Cubic Bezier curve with t clamped to 0..1. At t = 0.5 the four points are weighted 1/8, 3/8,
	/// 3/8 and 1/8.
	/// </summary>
	public static Vector3 Bezierp(Vector3 startPosition, Vector3 p1, Vector3 p2, Vector3 endPosition, float t) {
		t = Mathf.Clamp01(t);
		var oneMinusT = 1f - t;
		return oneMinusT * oneMinusT * oneMinusT * startPosition +
		       3f * oneMinusT * oneMinusT * t * p1 +
		       3f * oneMinusT * t * t * p2 +
		       t * t * t * endPosition;
	}

	/// <summary>
	/// Eases with 3v² − 2v³, so 0 maps to 0, 0.5 to 0.5 and 1 to 1. Value is not clamped, so inputs
	/// outside 0..1 overshoot.
	/// </summary>
	public static float Hermite(float start, float end, float value) {
		return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
	}
	public static Vector2 Hermite(Vector2 start, Vector2 end, float value) {
		return new Vector2(Hermite(start.x, end.x, value), Hermite(start.y, end.y, value));
	}
	public static Vector3 Hermite(Vector3 start, Vector3 end, float value) {
		return new Vector3(Hermite(start.x, end.x, value),
			Hermite(start.y, end.y, value),
			Hermite(start.z, end.z, value));
	}

	/// <summary>
	/// Quarter sine wave gives an ease-out: fast at 0 and flat at 1. For example, value 0.5 gives a
	/// weight of about 0.707.
	/// </summary>
	public static float Sinerp(float start, float end, float value) {
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
	public static Vector2 Sinerp(Vector2 start, Vector2 end, float value) {
		return new Vector2(
			Mathf.Lerp(start.x, end.x, Mathf.Sin(value * Mathf.PI * 0.5f)),
			Mathf.Lerp(start.y, end.y, Mathf.Sin(value * Mathf.PI * 0.5f)));
	}
	public static Vector3 Sinerp(Vector3 start, Vector3 end, float value) {
		return new Vector3(
			Mathf.Lerp(start.x, end.x, Mathf.Sin(value * Mathf.PI * 0.5f)),
			Mathf.Lerp(start.y, end.y, Mathf.Sin(value * Mathf.PI * 0.5f)),
			Mathf.Lerp(start.z, end.z, Mathf.Sin(value * Mathf.PI * 0.5f)));
	}

	/// <summary>
	/// 1 − cos over a quarter wave gives an ease-in: flat at 0 and fast at 1.
	/// </summary>
	public static float Coserp(float start, float end, float value) {
		return Mathf.Lerp(start, end, 1.0f - Mathf.Cos(value * Mathf.PI * 0.5f));
	}
	public static Vector2 Coserp(Vector2 start, Vector2 end, float value) {
		return new Vector2(Coserp(start.x, end.x, value), Coserp(start.y, end.y, value));
	}
	public static Vector3 Coserp(Vector3 start, Vector3 end, float value) {
		return new Vector3(Coserp(start.x, end.x, value),
			Coserp(start.y, end.y, value),
			Coserp(start.z, end.z, value));
	}

	/// <summary>
	/// Value is clamped, then bent so the curve swings past end before settling. At value 0 the
	/// result is start, and at value 1 the sine term is multiplied by zero, so the result is
	/// exactly end.
	/// </summary>
	public static float Berp(float start, float end, float value) {
		value = Mathf.Clamp01(value);
		value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) +
		         value) *
		        (1f + (1.2f * (1f - value)));
		return start + (end - start) * value;
	}
	public static Vector2 Berp(Vector2 start, Vector2 end, float value) {
		return new Vector2(Berp(start.x, end.x, value), Berp(start.y, end.y, value));
	}
	public static Vector3 Berp(Vector3 start, Vector3 end, float value) {
		return new Vector3(Berp(start.x, end.x, value),
			Berp(start.y, end.y, value),
			Berp(start.z, end.z, value));
	}

	/// <summary>
	/// x is clamped to min..max and normalised. For example, x 5 with min 0 and max 10 gives v 0.5,
	/// and −2(0.125) + 3(0.25) = 0.5.
	/// </summary>
	public static float SmoothStep(float x, float min, float max) {
		x = Mathf.Clamp(x, min, max);
		var v1 = (x - min) / (max - min);
		var v2 = (x - min) / (max - min);
		return -2 * v1 * v1 * v1 + 3 * v2 * v2;
	}
	public static Vector2 SmoothStep(Vector2 vec, float min, float max) {
		return new Vector2(SmoothStep(vec.x, min, max), SmoothStep(vec.y, min, max));
	}
	public static Vector3 SmoothStep(Vector3 vec, float min, float max) {
		return new Vector3(SmoothStep(vec.x, min, max), SmoothStep(vec.y, min, max), SmoothStep(vec.z, min, max));
	}

	/// <summary>
	/// Not clamped, so value 2 extrapolates past end.
	/// </summary>
	public static float Lerp(float start, float end, float value) {
		return ((1.0f - value) * start) + (value * end);
	}

	/// <summary>
	/// Projects point onto the infinite line through both points, so the result can lie outside the
	/// segment.
	/// </summary>
	public static Vector3 NearestPoint(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
		var lineDirection = Vector3.Normalize(lineEnd - lineStart);
		var closestPoint = Vector3.Dot(point - lineStart, lineDirection);
		return lineStart + (closestPoint * lineDirection);
	}

	/// <summary>
	/// Same projection, but clamped to the distance between 0 and the segment length, so the result
	/// stays between lineStart and lineEnd.
	/// </summary>
	public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
		var fullDirection = lineEnd - lineStart;
		var lineDirection = Vector3.Normalize(fullDirection);
		var closestPoint = Vector3.Dot(point - lineStart, lineDirection);

		return lineStart +
		       (Mathf.Clamp(closestPoint, 0.0f, Vector3.Magnitude(fullDirection)) * lineDirection);
	}

	/// <summary>
	/// The absolute sine means the result never goes below zero, and the (1 − x) factor shrinks the
	/// bounces to 0 at x = 1.
	/// </summary>
	public static float Bounce(float x) {
		return Mathf.Abs(Mathf.Sin(6.28f * (x + 1f) * (x + 1f)) * (1f - x));
	}
	public static Vector2 Bounce(Vector2 vec) {
		return new Vector2(Bounce(vec.x), Bounce(vec.y));
	}
	public static Vector3 Bounce(Vector3 vec) {
		return new Vector3(Bounce(vec.x), Bounce(vec.y), Bounce(vec.z));
	}

	/// <summary>
	/// Strict comparison: a difference exactly equal to range does not count as approximate.
	/// </summary>
	public static bool Approx(float val, float about, float range) {
		return (Mathf.Abs(val - about) < range);
	}
	public static bool Approx(Vector3 val, Vector3 about, float range) {
		// Would've used Vector3.Distance, but it uses a square root, which we're trying to avoid
		return ((val - about).sqrMagnitude < (range * range));
	}

	/// <summary>
	/// Interpolates angles in degrees along the shorter way around 360. For start 350 and end 10,
	/// end − start = −340 &lt; −180, so diff = (360 − 350 + 10)·value = 20·value. At 0.5 this gives
	/// 360, which is not wrapped back into 0..360.
	/// </summary>
	public static float Clerp(float start, float end, float value) {
		const float min = 0.0f;
		const float max = 360.0f;
		var half = Mathf.Abs((max - min) / 2.0f);
		float retval;
		float diff;
		if (end - start < -half) {
			diff = (max - start + end) * value;
			retval = start + diff;
		} else if (end - start > half) {
			diff = -(max - end + start) * value;
			retval = start + diff;
		} else {
			retval = start + (end - start) * value;
		}
		return retval;
	}
}
