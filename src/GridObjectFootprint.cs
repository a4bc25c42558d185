/*
 * Holds an axis-aligned rectangle as min and max on two float axes, which the paired getters
 * report either as X/Z or as X/Y. SnapScale rounds the width and height to whole units, at least
 * 1, while keeping the center in place. GetGridOffsetXZ then reports how far the rectangle sits
 * from whole-unit positions. For invisible objects it measures the center shifted by half a cell,
 * and for other objects it measures the min corner. Contains and IntersectsWith treat the bounds
 * as closed.
 */
using UnityEngine;

public class GridObjectFootprint
{
    public float min0;
    public float min1;
    public float max0;
    public float max1;
    public bool isInvisibleObject;

    public GridObjectFootprint()
    {
        this.min0 = this.min1 = this.max0 = this.max1 = 0.0f;
    }

    public void Reset(float min0, float min1, float max0, float max1, bool isInvisibleObject)
    {
        this.min0 = min0;
        this.min1 = min1;
        this.max0 = max0;
        this.max1 = max1;
        this.isInvisibleObject = isInvisibleObject;
    }

    // Extent may only span subpositions until snapped
    public void SnapScale()
    {
        // Example: min0 0.2 and max0 1.9 give w 1.7 and cx 1.05. w rounds to 2, so the range
        // becomes 0.05 to 2.05. A width of 0.3 would round to 0 and be raised to 1.
        var w = max0 - min0;
        var h = max1 - min1;

        var cx = min0 + w * 0.5f;
        var cz = min1 + h * 0.5f;

        w = Mathf.Max(1, Mathf.Round(w));
        h = Mathf.Max(1, Mathf.Round(h));

        min0 = cx - w * 0.5f;
        max0 = cx + w * 0.5f;
        min1 = cz - h * 0.5f;
        max1 = cz + h * 0.5f;
    }

    // Only valid after snapped
    public Vector3 GetGridOffsetXZ()
    {
        // Invisible objects are rendered on a scaled grid
        if (isInvisibleObject) { 
            // 0.5f is added for the subgrid, see IRenderObject.InitInvisibleObject
            var cntr = GetCenterXZ() + new Vector3(0.5f, 0f, 0.5f);
            // The result on each axis is the distance to the nearest integer, between -0.5 and
            // 0.5. Example: a center x of 2.3 becomes 2.8, which rounds to 3, giving an offset of
            // -0.2.
            var offs = new Vector3(cntr.x - Mathf.Round(cntr.x), 0f, cntr.z - Mathf.Round(cntr.z));
            return offs;
        }
        // Example: min0 0.05 rounds to 0, so the x offset is 0.05.
        return new Vector3(min0 - Mathf.Round(min0), 0f, min1 - Mathf.Round(min1));
    }

    public Vector3 GetScaleXZ()
    {
        return new Vector3(max0 - min0, 0f, max1 - min1);
    }

    public Vector3 GetScaleXY()
    {
        return new Vector3(max0 - min0, max1 - min1, 0f);
    }

    public bool Contains(float p0, float p1)
    {
        // The edges are inclusive, so a point exactly on max0 or max1 counts as inside.
        return (min0 <= p0 && max0 >= p0 && min1 <= p1 && max1 >= p1);
    }

    public bool IntersectsWith(float amin0, float amin1, float amax0, float amax1)
    {
        // Each axis overlaps when an endpoint of either range lies within the other range. Because
        // the tests use >= and <=, rectangles that only share an edge or a corner count as
        // intersecting.
        var xInt = (amin0 >= min0 && amin0 <= max0) || (amax0 >= min0 && amax0 <= max0) || (min0 >= amin0 && min0 <= amax0) || (max0 >= amin0 && max0 <= amax0);
        var yInt = (amin1 >= min1 && amin1 <= max1) || (amax1 >= min1 && amax1 <= max1) || (min1 >= amin1 && min1 <= amax1) || (max1 >= amin1 && max1 <= amax1);
        var intersect = xInt && yInt;
        return intersect;
    }

    public bool IntersectsWith(GridObjectFootprint other)
    {
        return IntersectsWith(other.min0, other.min1, other.max0, other.max1);
    }

    public float GetArea()
    {
        return (max0-min0) * (max1-min1);
    }

    public Vector3 GetCenterXY()
    {
        var w = max0 - min0;
        var h = max1 - min1;

        var cx = min0 + w * 0.5f;
        var cy = min1 + h * 0.5f;
        return new Vector3(cx, cy, 0f);
    }

    public Vector3 GetCenterXZ()
    {
        var w = max0 - min0;
        var h = max1 - min1;

        var cx = min0 + w * 0.5f;
        var cz = min1 + h * 0.5f;
        return new Vector3(cx, 0f, cz);
    }

    public string ToDebugString()
    {
        return $"({min0:0.0},{min1:0.0})->({max0:0.0},{max1:0.0})";
    }
}
