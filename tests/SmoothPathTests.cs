/*
 * Checks that SmoothPath answers length, position, direction, rotation and sample queries in world
 * space for straight, curved and manual segments. The Path helper fills the point, segment and
 * control point lists and sets the entry and exit handles on an inactive object, and only then
 * activates it. Expected values come from the local-to-world mapping described below, or from a
 * Bezier length measured here. Later tests move or add points and check that queries keep the old
 * curve until RegisterModification is called.
 */
using UnityEngine;
using Xunit;
using Type = SmoothPath.SegmentType;

// Every path object sits at (100, 0, 0) turned 90 degrees about Y, so local (x, y, z) is world (100 + z, y, -x).
public class SmoothPathTests : EngineTest
{
	static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f)
	{
		// The check passes when the distance is below eps, and the failure message shows both
		// vectors.
		Assert.True((expected - actual).magnitude < eps, "expected " + expected + ", got " + actual);
	}

	static Transform Child(Transform parent, Vector3 local)
	{
		var t = new GameObject("point").transform;
		// Passing false keeps the local position, so points are placed relative to the path
		// object.
		t.SetParent(parent, false);
		t.localPosition = local;
		return t;
	}

	// Points and entry/exit handles are children at the given local positions; Awake builds the curve.
	static SmoothPath Path(Vector3 entry, Vector3 exit, Vector3[] points, params Type[] types)
	{
		var go = new GameObject("path");
		// The object stays inactive until every list and handle is set, because activating it is
		// what runs Awake.
		go.SetActive(false);
		go.transform.SetPositionAndRotation(new Vector3(100, 0, 0), Quaternion.Euler(0, 90, 0));
		var path = go.AddComponent<SmoothPath>();
		foreach (var p in points) path.transforms.Add(Child(go.transform, p));
		foreach (var t in types)
		{
			// Each segment gets two zeroed control points, so controlPoints holds twice as many
			// entries as segments.
			path.segments.Add(new SmoothPath.Segment { type = t });
			path.controlPoints.Add(Vector3.zero);
			path.controlPoints.Add(Vector3.zero);
		}
		path.entryDirection = Child(go.transform, entry);
		path.exitDirection = Child(go.transform, exit);
		go.SetActive(true);
		return path;
	}

	static SmoothPath Straight(Vector3 a, Vector3 b)
	{
		return Path(Vector3.zero, Vector3.zero, new[] { a, b }, Type.Straight);
	}

	/// <summary>
	/// Sums 2000 chords of the cubic as a reference length; the error is well under the two decimal
	/// places that are checked.
	/// </summary>
	static float BezierLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float length = 0f;
		var prev = p0;
		for (int i = 1; i <= 2000; i++)
		{
			float t = i / 2000f, u = 1f - t;
			var p = u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
			length += (p - prev).magnitude;
			prev = p;
		}
		return length;
	}

	[Fact]
	public void StraightPathAnswersInWorldSpace()
	{
		var path = Straight(Vector3.zero, new Vector3(10, 0, 0));

		Assert.Equal(10f, path.GetLength(), 3);
		// Local (10, 0, 0) maps to world (100, 0, -10), so the midpoint is (100, 0, -5) and the
		// direction is -z.
		Near(new Vector3(100, 0, -5), path.GetPosition(0.5f));
		Near(new Vector3(0, 0, -1), path.GetDirection(0.5f));
		var rotation = path.GetRotation(0.5f);
		Near(new Vector3(0, 0, -1), rotation * Vector3.forward);
		Near(Vector3.up, rotation * Vector3.up);
		var samples = new Vector3[4];
		path.SamplePath(samples);
		// Four samples are spread evenly from start to end: z = 0, -3.33, -6.67, -10.
		for (int i = 0; i < 4; i++) Near(new Vector3(100, 0, -10f * i / 3), samples[i]);	// start to end
	}

	[Fact]
	public void CurvedPathFollowsBezierThroughAutomaticHandlesAndEntryExit()
	{
		// Symmetric about local x = 5, so the middle anchor is halfway along.
		var path = Path(new Vector3(0, 0, 3), new Vector3(10, 0, 3),
			new[] { Vector3.zero, new Vector3(5, 0, 5), new Vector3(10, 0, 0) }, Type.Curved, Type.Curved);

		// The middle anchor's handles lie along x, each 0.3 of the distance to its neighbour.
		float handle = 0.3f * Mathf.Sqrt(50f);
		// The entry handle is the first segment's second Bezier point; the distance to the
		// neighbour is sqrt(50), about 7.07, so handle is about 2.12 and is applied along -x from
		// the middle anchor.
		float half = BezierLength(Vector3.zero, new Vector3(0, 0, 3), new Vector3(5 - handle, 0, 5), new Vector3(5, 0, 5));
		Assert.Equal(2f * half, path.GetLength(), 2);
		Near(new Vector3(100, 0, 0), path.GetPosition(0f));
		Near(new Vector3(105, 0, -5), path.GetPosition(0.5f), 0.01f);
		Near(new Vector3(100, 0, -10), path.GetPosition(1f));
		// The first direction points toward the entry handle (local +z, world +x), and the last
		// comes from the exit handle down to the end (local -z, world -x).
		Near(new Vector3(1, 0, 0), path.GetDirection(0f));
		Near(new Vector3(0, 0, -1), path.GetDirection(0.5f), 0.01f);
		Near(new Vector3(-1, 0, 0), path.GetDirection(1f));
	}

	[Fact]
	public void ManualSegmentUsesControlPointsRelativeToTheirTransforms()
	{
		var path = Path(Vector3.zero, Vector3.zero, new[] { Vector3.zero, new Vector3(10, 0, 0) }, Type.Manual);
		// The 180 degree turn flips the second control point from local (0, 0, -5) to (0, 0, 5)
		// relative to point 1.
		path.transforms[1].localRotation = Quaternion.Euler(0, 180, 0);
		path.controlPoints[0] = new Vector3(0, 0, 5);
		path.controlPoints[1] = new Vector3(0, 0, -5);
		path.RegisterModification(SmoothPath.Modification.CurveChangeOnly);

		// Handles at local (0, 0, 5) and (10, 0, 5): the cubic's middle is (5, 0, 3.75).
		Near(new Vector3(103.75f, 0, -5), path.GetPosition(0.5f), 0.01f);
		Near(new Vector3(1, 0, 0), path.GetDirection(0f));
		Near(new Vector3(0, 0, -1), path.GetDirection(0.5f), 0.01f);
	}

	[Fact]
	public void ComputedHandlesWrittenBackKeepTheShapeWhenSwitchedToManual()
	{
		var path = Path(new Vector3(0, 0, 3), new Vector3(10, 0, 3),
			new[] { Vector3.zero, new Vector3(5, 0, 5), new Vector3(10, 0, 0) }, Type.Curved, Type.Curved);
		// With configVersion at 1, the handles computed for the curved segment are expected in
		// controlPoints, so switching to Manual must reuse them and leave the point at 0.25
		// unchanged.
		path.configVersion = 1;
		path.RegisterModification(SmoothPath.Modification.CurveChangeOnly);
		var before = path.GetPosition(0.25f);

		path.segments[0].type = Type.Manual;
		path.RegisterModification(SmoothPath.Modification.CurveChangeOnly);
		Near(before, path.GetPosition(0.25f));
	}

	[Fact]
	public void QueriesFollowMovedTransformsOnlyAfterRegisterModification()
	{
		var path = Straight(Vector3.zero, new Vector3(10, 0, 0));
		// World (100, 0, -6) is local (6, 0, 0), but the length stays 10 until the change is
		// registered, and then becomes 6.
		path.SetPointPosition(1, new Vector3(100, 0, -6));
		Assert.Equal(10f, path.GetLength(), 3);
		path.RegisterModification(SmoothPath.Modification.CurveChangeOnly);
		Assert.Equal(6f, path.GetLength(), 3);

		// A third point needs a rebuild; a later CurveChangeOnly or None must not downgrade it.
		path.transforms.Add(Child(path.transform, new Vector3(6, 0, 6)));
		path.segments.Add(new SmoothPath.Segment { type = Type.Straight });
		path.RegisterModification(SmoothPath.Modification.OtherChange);
		path.RegisterModification(SmoothPath.Modification.CurveChangeOnly);
		path.RegisterModification(SmoothPath.Modification.None);
		// The new point at local (6, 0, 6) adds a 6 unit leg, so the total is 12 and the end is
		// world (106, 0, -6).
		Assert.Equal(12f, path.GetLength(), 3);
		Near(new Vector3(106, 0, -6), path.GetPosition(1f));
	}

	[Fact]
	public void FlatRotationDropsPitchAndRoll()
	{
		// Local (10, 10, 0) maps to world direction (0, 10, -10), which is (0, s, -s) once
		// normalised, so the up vector tilts to (0, s, s).
		var path = Straight(Vector3.zero, new Vector3(10, 10, 0));
		float s = Mathf.Sqrt(0.5f);
		Near(new Vector3(0, s, -s), path.GetDirection(0.5f));
		Near(new Vector3(0, s, -s), path.GetRotation(0.5f) * Vector3.forward);
		Near(new Vector3(0, s, s), path.GetRotation(0.5f) * Vector3.up);

		// With flatRotation on, both the direction and the rotation lose the vertical part,
		// leaving -z and world up.
		path.flatRotation = true;
		Near(new Vector3(0, 0, -1), path.GetDirection(0.5f));
		Near(new Vector3(0, 0, -1), path.GetRotation(0.5f) * Vector3.forward);
		Near(Vector3.up, path.GetRotation(0.5f) * Vector3.up);
	}
}
