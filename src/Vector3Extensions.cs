using UnityEngine;

public static class Vector3Extensions {
	/// <summary>
	/// Drops the y component, projecting onto the horizontal plane.
	/// </summary>
	public static Vector3 Flattened(this Vector3 vector) {
		return new Vector3(vector.x, 0.0f, vector.z);
	}

	/// <summary>
	/// Basically like Vector3.Distance, but ignoring the y axis
	/// </summary>
	public static float DistanceFlat(this Vector3 origin, Vector3 destination) {
		return Vector3.Distance(origin.Flattened(), destination.Flattened());
	}

	/// <summary>
	/// Difference of the two vectors, ignoring the y axis
	/// </summary>  
	public static Vector3 DirectionFlat(this Vector3 origin, Vector3 destination) {
		// The result points from destination to origin.
		return origin.Flattened() - destination.Flattened();
	}
}
