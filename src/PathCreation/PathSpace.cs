/*
 * Selects the axes a path uses: all three, the XY plane, or the XZ plane.
 */
using UnityEngine;

namespace PathCreation
{
    public enum PathSpace
    {
        xyz,
        xy,
        xz
    }
}
