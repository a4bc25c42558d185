using UnityEngine;

public static class MathUtils {
	/// <summary>
	/// Wraps value into [min, max): max itself lands on min, min - 1 on max - 1. An empty range
	/// (max <= min) returns min.
	/// </summary>
	public static int ModWrap(int value, int min, int max) {
		var range = max - min;
		if (range <= 0) return min;
		var r = (value - min) % range;
		if (r < 0) r += range;
		return r + min;
	}

	/// <summary>
	/// Float version of ModWrap, into [min, max); an empty range (max <= min) returns min.
	/// </summary>
	public static float ModWrap(float value, float min, float max) {
		var range = max - min;
		if (!(range > 0f)) return min;
		var r = (value - min) % range;
		if (r < 0f) r += range;
		// A tiny negative remainder plus the range can round up to the range itself.
		if (r >= range) r = 0f;
		return r + min;
	}

	public static int Clamp(int value, int min, int max) {
		if (value < min) return min;
		if (value > max) return max;
		return value;
	}

	public static float Abs(float value) {
		return value < 0f ? -value : value;
	}

	/// <summary>
	/// Intersects the line through origin along direction with the horizontal plane y = planeY and
	/// writes the point into result. With onlyForward the line is a ray, so a plane behind origin
	/// is not hit. Returns false, leaving result as it was, when there is no hit (also when the
	/// direction is parallel to the plane).
	/// </summary>
	public static bool LineXZPlaneIntersection(ref Vector3 result, Vector3 origin, Vector3 direction, bool onlyForward, float planeY) {
		if (direction.y == 0f) return false;
		var t = (planeY - origin.y) / direction.y;
		if (onlyForward && t < 0f) return false;
		result = new Vector3(origin.x + direction.x * t, planeY, origin.z + direction.z * t);
		return true;
	}
}
