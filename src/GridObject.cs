/*
 * Empty marker component marked RemoveForBuild that also runs in edit mode.
 */
using UnityEngine;

[RemoveForBuild]
[ExecuteInEditMode]
public class GridObject : MonoBehaviour {
}
