/*
 * Empty marker component carrying the RemoveForBuild attribute.
 */
using UnityEngine;

[RemoveForBuild]
public class GridIgnore : MonoBehaviour {
}
