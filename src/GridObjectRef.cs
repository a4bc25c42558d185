/*
 * Attaches a GridObject reference to a GameObject, and is tagged RemoveForBuild.
 */
using UnityEngine;

[RemoveForBuild]
public class GridObjectRef : MonoBehaviour
{
    public GridObject gridObject;
}
