using System;
using System.Collections.Generic;
using PathCreation;
using UnityEngine;

// Main data source is a list of transforms, which can be placed in the scene to define the default path
// When a transform/gameObject is moved around the corresponding bezier point will be update
// When the path changes, the bezier curve will be be recalculated
// If desired, the sampled path can be sampled into a list of segments
public class SmoothPath : UniverseBehaviour
{
    /// <summary>
    /// Sizes of the preallocated sampled path. Which one is used is decided only when
    /// sampledPath_obj is first created.
    /// </summary>
    private const int cachePointCount = 4000;
    private const int cachePointCountExtraLong = 10000;

    private const int currentConfigVersion = 1;

    public enum Modification
    {
        None,
        // Control Points are used rotate the sampled tangent, but do not change the shape of the bezier
        CurveChangeOnly,
        // Changes that cannot be reflected in the curve only, typically controlpoints are add or removed
        OtherChange
    }

    public enum SegmentType
    {
        Curved,
        Straight,
        Manual
    }

    public enum SegmentLinkage
    {
        Unlocked,
        Locked
    }

    [Serializable]
    public class Segment
    {
        public SegmentType type = SegmentType.Curved;

        // Can also be negative or zero
        // 0: Will be a ninety degree angle
        // 1: Will be a mirror, more or less
        // >1: Will be a subdued curve 
        public float smoothIn = 2;

        public float smoothOut = 2;
    }

    public List<Transform> transforms = new List<Transform>();
    public List<Vector3> controlPoints = new List<Vector3>();
    public List<Segment> segments = new List<Segment>();
    public List<SegmentLinkage> segmentLinkage = new List<SegmentLinkage>();
    public Transform entryDirection;
    public Transform exitDirection;

    public bool flatRotation;

    public bool showGizmo = true;

    [Range(0.01f, 1f)]
    public float precision = 0.1f;

    public int configVersion;

    /// <summary>
    /// Starts dirty, so the first query builds the curve.
    /// </summary>
    private Modification dirtyState = Modification.OtherChange;

    public bool extraLong;
    bool isSamplingDirty;

    private PathCreation.BezierPath bezierPath_obj = null;
    private VertexPathPrealloc sampledPath_obj = null;

    private void Awake()
    {
        CheckInit();
        CheckAndHandleModification();
    }

    /// <summary>
    /// frac01 runs along the sampled path. The result is in world space.
    /// </summary>
    public Vector3 GetPosition(float frac01)
    {
        CheckAndHandleModification();
        return transform.TransformPoint(sampledPath_obj.GetPoint(frac01));
    }

    public Vector3 GetDirection(float frac01)
    {
        CheckAndHandleModification();
        var dir = sampledPath_obj.GetDirection(frac01);

        // Effectively removes roll (XZ), which are the symphatic rotations around the zenith
        if (flatRotation)
        {
            dir.y = 0f;
            dir.Normalize();
        }

        return transform.TransformDirection(dir);
    }

    public Quaternion GetRotation(float frac01)
    {
         CheckAndHandleModification();

        // Local rotation along the path, combined with this object's world rotation.
        var rot = flatRotation ? sampledPath_obj.GetRotationXZ(frac01) : sampledPath_obj.GetRotation(frac01);
        return transform.rotation * rot;
    }

    public float GetLength()
    {
        CheckAndHandleModification();

        if (sampledPath_obj == null)
            return 0f;

        return sampledPath_obj.length;
    }

    public void SamplePath(Vector3[] samplePoints)
    {
        CheckAndHandleModification();
        if (sampledPath_obj != null)
        {
            SamplePathRange(sampledPath_obj, samplePoints, 0f, 1f);
        }
    }

    public int GetPointCount()
    {
        CheckAndHandleModification();
        // Queries trigger the pending rebuild before they answer.
        return transforms.Count;
    }

    public Vector3 GetPointPosition_w(int i)
    {
        CheckAndHandleModification();
        return transforms[i].position;
    }

    public void SetPointPosition(int i, Vector3 pos)
    {
        // This does not register a modification. The caller must call RegisterModification for the
        // curve to follow.
        transforms[i].position = pos;
    }

    public void SetEntryDirection(Vector3 dir)
    {
        // The direction is stored as a handle transform positioned at the first point plus dir.
        entryDirection.position = transforms[0].position + dir;
        RegisterModification(Modification.CurveChangeOnly);
    }

    public void SetExitDirection(Vector3 dir)
    {
        exitDirection.position = transforms[transforms.Count - 1].position + dir;
        RegisterModification(Modification.CurveChangeOnly);
    }

    // Optional flag can be passed so that we don't need to rebuild the bezier curve when this control point has been got rid of
    public void RegisterModification(Modification modification)
    {
        // Dirty states only escalate. CurveChangeOnly never downgrades a pending OtherChange, and
        // None is ignored.
        switch (modification)
        {
            case Modification.CurveChangeOnly:
                if (dirtyState == Modification.None)
                {
                    dirtyState = Modification.CurveChangeOnly;
                }
                break;
            case Modification.OtherChange:
                dirtyState = Modification.OtherChange;
                break;
        }
    }

    public void Resample()
    {
        isSamplingDirty = true;
    }

    public void HandleModification(Modification modification)
    {
        if (modification == Modification.OtherChange)
        {
            CheckInit();
            var transformCount = transforms.Count;

            // One anchor per transform plus two handles per segment. Example: 4 transforms give
            // (4-1)*3+1 = 10 points.
            bezierPath_obj.Reinit((transformCount - 1) * 3 + 1);

            UpdateBezierPath();
            sampledPath_obj.Update(bezierPath_obj, precision);
            isSamplingDirty = true;
        }
        else if (modification == Modification.CurveChangeOnly)
        {
            UpdateBezierPath();
            sampledPath_obj.Update(bezierPath_obj, precision);
            isSamplingDirty = true;
        }

        // Cleared on every path, including None.
        dirtyState = Modification.None;
    }

    // Will populate serialized transforms and controlpoints if missing (i.e. older versions)
    private void CheckInit()
    {
        if (bezierPath_obj == null)
        {
            bezierPath_obj = new BezierPath(Vector3.zero, false, PathSpace.xyz);
        }

        if (transforms == null)
        {
            transforms = new List<Transform>();
        }

        var transformCount = transforms.Count;
        if (controlPoints == null)
        {
            controlPoints = new List<Vector3>(transformCount * 2);
        }

        // Runs every time, so the point count always matches transforms.Count. With no transforms
        // this is (0-1)*3+1 = -2.
        bezierPath_obj.Reinit((transformCount - 1) * 3 + 1);

        if (sampledPath_obj == null) {
            int cnt = extraLong ? cachePointCountExtraLong : cachePointCount;

            // Fairly costly, avoid tripping it during playback on bump into updates to the paths, they're much more cost effective in the editor
            sampledPath_obj = new VertexPathPrealloc(cnt, this);
        }
    }

    private void CheckAndHandleModification()
    {
        if (dirtyState != Modification.None)
        {
            HandleModification(dirtyState);
        }
    }

    // !! Space Agnostic in range (default is worldspace), can be negative or outside 0/1 to extrapolate check sample count
    private void SamplePathRange(VertexPathPrealloc vPath, Vector3[] points, float rangeStart01, float rangeEnd01)
    {
        var pointCount = points.Length;
        for (int i = 0; i < pointCount; ++i)
        {
            var frac = rangeStart01 + (float)i / Mathf.Max(pointCount - 1, 1) * (rangeEnd01 - rangeStart01);
            var p = vPath.GetPoint(frac);
            points[i] = transform.TransformPoint(p);
        }
    }

    // Called when a transform moves or is added,
    // Or when the control point array was recreated since the component was serialized
    private void UpdateBezierPath()
    {
        var segmentCount = segments.Count;
        var pointCount = transforms.Count;
        // Expected layout: either no points and no segments, or exactly one more point than
        // segments.
        bool transformsAndSegmentsValid = segmentCount == 0 && pointCount == 0 || pointCount == segmentCount + 1;
        System.Diagnostics.Debug.Assert(transformsAndSegmentsValid);

        if (segmentCount != 0)
        {
            var entryIdx = 1;
            // Indices 1 and NumPoints-2 are the handles next to the first and last anchors.
            var exitIdx = bezierPath_obj.NumPoints -2;

            // Anchors are moved under Automatic mode so their handles follow them. Everything
            // after is set under Free mode so handles are placed exactly.
            bezierPath_obj.ControlPointMode =  BezierPath.ControlMode.Automatic;

            // 1. Move transform controlpoints of old path while retaining corner controlpoints
            for (int tIdx = 0; tIdx < pointCount; ++tIdx)
            {
                var loc_pos = transforms[tIdx].localPosition;
                // Anchor for transform tIdx sits at index tIdx*3.
                bezierPath_obj.MovePoint(tIdx * 3 + 0, loc_pos);  // transform
            }

            // 2. Add the entry/exit controlpoints
            var entryPos = transform.InverseTransformPoint(entryDirection.position);
            var exitPos = transform.InverseTransformPoint(exitDirection.position);
            bezierPath_obj.ControlPointMode = BezierPath.ControlMode.Free;
            bezierPath_obj.MovePoint(entryIdx, entryPos);  // entry
            bezierPath_obj.MovePoint(exitIdx, exitPos);   // exit

            // 3. Add corner controlpoints
            for (int cIdx = 0; cIdx < segmentCount; ++cIdx)
            {
                var tPos = transforms[cIdx].localPosition;
                var tNext = transforms[cIdx+1];
                var segment = segments[cIdx];

                if (segment.type == SegmentType.Straight)
                {
                    Vector3 tV = tPos;
                    var tNextV = tNext.localPosition;

                    var dir = (tNextV - tV).normalized;

                    // Straight segments put each handle one unit inward along the chord. This
                    // keeps the curve between the two anchors on the line.
                    var start = tV + dir;
                    var end = tNextV - dir;
                    // ! Index argument is misleading ! (p0 is at agg,
                    //   p1 and p2 are custom controlpoints of cIdx
                    //   p3 is default endpoint of cIdx)
                    bezierPath_obj.MovePoint(cIdx * 3 + 1, start);
                    bezierPath_obj.MovePoint(cIdx * 3 + 2, end);
                }
                else if (segment.type == SegmentType.Curved)
                {
                    Vector3 startI = Vector3.zero; 
                    Vector3 endI = Vector3.zero;

                    // Extend next point to extrapolate curvature at the tail of the straight
                    if (cIdx < segmentCount -1 && segments[cIdx+1].type == SegmentType.Straight)
                    {
                        var v0 = transforms[cIdx+1].localPosition;
                        var v1 = transforms[cIdx+2].localPosition;

                        var dir = (v1-v0).normalized;
                        var vel = dir;
                        endI = v0 - vel * segments[cIdx+1].smoothIn;

                        bezierPath_obj.MovePoint(cIdx * 3 + 2, v0 - vel * segments[cIdx+1].smoothIn);
                    }
                    // Extend previous point to extrapolate curvature following the turn off
                    if (cIdx > 0 && segments[cIdx-1].type == SegmentType.Straight)
                    {
                        var v0 = transforms[cIdx].localPosition;
                        var v1 = transforms[cIdx-1].localPosition;

                        var dir = (v1-v0).normalized;
                        var vel = dir;
                        startI = v0 - vel * segments[cIdx-1].smoothOut;

                        bezierPath_obj.MovePoint(cIdx * 3 + 1, v0 - vel * segments[cIdx-1].smoothOut);
                    }
                }
                else if (segment.type == SegmentType.Manual)
                {
                    var cP0 = GetControlPoint_w(cIdx, 0);
                    var cP1 = GetControlPoint_w(cIdx, 1);

                    bezierPath_obj.MovePoint(cIdx * 3 + 1, transform.InverseTransformPoint(cP0));
                    bezierPath_obj.MovePoint(cIdx * 3 + 2, transform.InverseTransformPoint(cP1));
                }

                // From configVersion 1 on, the computed handles are written back so that switching
                // a segment to Manual starts from the current shape.
                if (configVersion > 0 && segment.type != SegmentType.Manual)
                {
                    this.SetControlPoint(cIdx, 0, transform.TransformPoint(bezierPath_obj.GetPoint(cIdx * 3 + 1)));
                    this.SetControlPoint(cIdx, 1, transform.TransformPoint(bezierPath_obj.GetPoint(cIdx * 3 + 2)));
                }
            }
        }
    }

    /// <summary>
    /// Editor Utility
    /// </summary>
    public bool hasSampledPathEditor { get { return this.sampledPath_obj != null; } }

    public void SetControlPoint(int segmentIdx, int segmentControlPointIdx, Vector3 pos_w)
    {
        // Two control points per segment. The first is stored relative to the segment's start
        // transform and the second relative to its end transform. Example: segment 2 uses slots 4
        // and 5, relative to transforms 2 and 3.
        var arrIdx = segmentIdx * 2 + segmentControlPointIdx;
        var transformIdx = segmentIdx + segmentControlPointIdx;
        var transform = transforms[transformIdx];
        controlPoints[arrIdx] = transform.InverseTransformPoint(pos_w);
    }

    public Vector3 GetControlPoint_w(int segmentIdx, int segmentControlPointIdx)
    {
        var arrIdx = segmentIdx * 2 + segmentControlPointIdx;
        var transformIdx = segmentIdx + segmentControlPointIdx;
        return transforms[transformIdx].TransformPoint(controlPoints[arrIdx]);
    }
}
