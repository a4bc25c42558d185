using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation {
	/// <summary>
	/// A path of cubic Bezier segments. Points are laid out anchor, handle, handle, anchor, ... so an open path of
	/// n segments holds 3n+1 points and anchor k sits at index 3k. A closed path holds 3n points; its last segment runs
	/// from the last anchor back to point 0.
	/// </summary>
	public class BezierPath {
		public enum ControlMode {
			// Moving an anchor places the handles around it and its neighbours; handles cannot be moved by hand.
			Automatic,
			// Every point is set exactly where it is moved.
			Free
		}

		/// <summary>
		/// Fraction of the distance to the neighbouring anchor at which automatic handles are placed.
		/// </summary>
		private const float autoControlLength = 0.3f;

		private readonly List<Vector3> points = new List<Vector3>();
		private readonly bool isClosed;
		private readonly PathSpace space;

		public ControlMode ControlPointMode { get; set; } = ControlMode.Automatic;

		public int NumPoints { get { return points.Count; } }

		/// <summary>
		/// Starts as one straight segment through centre, four units long, along x.
		/// </summary>
		public BezierPath(Vector3 centre, bool isClosed, PathSpace space) {
			this.isClosed = isClosed;
			this.space = space;
			points.Add(Flatten(centre + Vector3.left * 2f));
			points.Add(Flatten(centre + Vector3.left));
			points.Add(Flatten(centre + Vector3.right));
			if (!isClosed) {
				points.Add(Flatten(centre + Vector3.right * 2f));
			}
		}

		/// <summary>
		/// Resizes the path to hold numPoints points (negative counts as zero). Points that exist keep their position;
		/// new ones start on the last existing point (or the origin), ready to be moved.
		/// </summary>
		public void Reinit(int numPoints) {
			numPoints = Math.Max(numPoints, 0);
			if (points.Count > numPoints) {
				points.RemoveRange(numPoints, points.Count - numPoints);
			}
			var fill = points.Count > 0 ? points[points.Count - 1] : Vector3.zero;
			while (points.Count < numPoints) {
				points.Add(fill);
			}
		}

		public Vector3 GetPoint(int i) {
			return points[i];
		}

		/// <summary>
		/// Free mode sets point i. Automatic mode sets anchors only (handles are ignored) and then places the handles
		/// of that anchor, of its neighbouring anchors and of the path's ends.
		/// </summary>
		public void MovePoint(int i, Vector3 pos) {
			bool isAnchor = i % 3 == 0;
			if (ControlPointMode == ControlMode.Automatic && !isAnchor) {
				return;
			}
			points[i] = Flatten(pos);
			if (ControlPointMode == ControlMode.Automatic) {
				for (int a = i - 3; a <= i + 3; a += 3) {
					if (isClosed || (a >= 0 && a < points.Count)) {
						AutoSetAnchorHandles(LoopIndex(a));
					}
				}
				AutoSetEndHandles();
			}
		}

		internal int NumSegments {
			get {
				if (isClosed) {
					return points.Count >= 3 ? points.Count / 3 : 0;
				}
				return points.Count >= 4 ? (points.Count - 1) / 3 : 0;
			}
		}

		/// <summary>
		/// Point k (0..3) of segment seg; the closed path's last segment ends on point 0.
		/// </summary>
		internal Vector3 GetSegmentPoint(int seg, int k) {
			return points[LoopIndex(seg * 3 + k)];
		}

		private int NumAnchors { get { return isClosed ? points.Count / 3 : (points.Count + 2) / 3; } }

		private int LoopIndex(int i) {
			return (i % points.Count + points.Count) % points.Count;
		}

		/// <summary>
		/// The anchor's two handles lie on one line, along the direction from the previous towards the next anchor
		/// (the difference of the unit directions to both neighbours), each at autoControlLength of the distance
		/// to its own neighbour.
		/// </summary>
		private void AutoSetAnchorHandles(int anchorIndex) {
			var anchor = points[anchorIndex];
			var dir = Vector3.zero;
			float prevDistance = 0f;
			float nextDistance = 0f;
			bool hasPrev = isClosed || anchorIndex - 3 >= 0;
			bool hasNext = isClosed || anchorIndex + 3 < points.Count;
			if (hasPrev) {
				var offset = points[LoopIndex(anchorIndex - 3)] - anchor;
				dir += offset.normalized;
				prevDistance = offset.magnitude;
			}
			if (hasNext) {
				var offset = points[LoopIndex(anchorIndex + 3)] - anchor;
				dir -= offset.normalized;
				nextDistance = offset.magnitude;
			}
			dir = dir.normalized;

			// dir points towards the previous anchor.
			if (hasPrev) {
				points[LoopIndex(anchorIndex - 1)] = anchor + dir * prevDistance * autoControlLength;
			}
			if (hasNext) {
				points[LoopIndex(anchorIndex + 1)] = anchor - dir * nextDistance * autoControlLength;
			}
		}

		/// <summary>
		/// An open path's end handles point towards the neighbouring handle: halfway there. With only two anchors
		/// the handles sit at a third and two thirds of the way, so the segment is straight.
		/// </summary>
		private void AutoSetEndHandles() {
			if (isClosed || points.Count < 4) {
				return;
			}
			int last = points.Count - 1;
			if (NumAnchors == 2) {
				points[1] = points[0] + (points[3] - points[0]) / 3f;
				points[2] = points[3] + (points[0] - points[3]) / 3f;
			} else {
				points[1] = (points[0] + points[2]) * 0.5f;
				points[last - 1] = (points[last] + points[last - 2]) * 0.5f;
			}
		}

		private Vector3 Flatten(Vector3 p) {
			if (space == PathSpace.xy) {
				p.z = 0f;
			} else if (space == PathSpace.xz) {
				p.y = 0f;
			}
			return p;
		}
	}
}
