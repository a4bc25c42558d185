/*
 * MonoBehaviour with no members; it can act only as a marker component.
 */
using UnityEngine;

public class GlobalGameObject : MonoBehaviour {
}
