/*
 * Keeps a pool of registered transforms and finds the ones within a maximum distance of a
 * position. Analyze2Closest filters them by squared distance into objInfo, sorts that cache by
 * distance, and returns the two nearest through out parameters. objInfo is kept between calls, so
 * ToDebugString reports the result of the most recent Analyze2Closest.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistanceAnalyzer {
	private struct ObjectCache {
		public float sqrDistPlayer;
		/// <summary>
		/// Index into objs at the time of the analysis, not a stored reference.
		/// </summary>
		public int objIdx;
	}

	private ReferencePool<Transform> objs = new ReferencePool<Transform>(256);
	private ValuePool<ObjectCache> objInfo = new ValuePool<ObjectCache>(256);

	private DistanceComparison compareByDistance = new DistanceComparison();

	private class DistanceComparison : Comparer<ObjectCache> {
		public override int Compare(ObjectCache x, ObjectCache y) {
			return x.sqrDistPlayer.CompareTo(y.sqrDistPlayer);
		}
	}
	
	public void Register(Transform obj) {
		objs.Add(obj);	
	}

	public void Unregister(Transform obj) {
		objs.Remove(obj);
	}

	public int Analyze2Closest(Vector3 playerPos, float maxDistance, out Transform closest, out Transform secondClosest) {
		var objInRangeCount = 0;
		closest = null;
		secondClosest = null;

		// Squared distances are compared to avoid a square root: maxDistance 3 gives a limit of 9.
		var sqrMaxDist = maxDistance * maxDistance;

		objInfo.Clear();
		ObjectCache obji = default;
		for (int i = 0, n = objs.count; i < n; i++) {
			var objPos = objs.Get(i).position;
			var sqrDist = (playerPos - objPos).sqrMagnitude;
			// The test is inclusive, so an object exactly at maxDistance counts as in range.
			if (sqrDist <= sqrMaxDist) {
				obji.objIdx = i;
				obji.sqrDistPlayer = sqrDist;
				objInfo.Add(obji);
				objInRangeCount++;
			}
		}
		// Ascending order, so data[0] is the nearest and data[1] the second nearest.
		objInfo.Sort_SLOW(compareByDistance);

		if (objInRangeCount == 0) return objInRangeCount;

		if (objInRangeCount == 1) {
			var closestIdx = objInfo.data[0].objIdx;
			closest = objs.Get(closestIdx);
		} else if (objInRangeCount > 1) {
			var closestIdx = objInfo.data[0].objIdx;
			var seconIdx = objInfo.data[1].objIdx;
			closest = objs.Get(closestIdx);
			secondClosest = objs.Get(seconIdx);
		}

		return objInRangeCount;
	}

	public string ToDebugString() {
		var c = objInfo.count;
		var s = $"Objects closer than max distance: {c}";
		for (var i = 0; i < c; i++) {
			var idx = objInfo.data[i].objIdx;
			// The cache holds squared distances, so the square root is taken here for display.
			var d = Mathf.Sqrt(objInfo.data[i].sqrDistPlayer);
			var tra = objs.Get(idx);
			s += $"\n{i}. {ObjectUtils.ObjectName(tra)} dist:{d}";
		}
		return s;
	}
}
