using UnityEngine;

/// <summary>
/// Common base of the project's behaviours; adds nothing to MonoBehaviour.
/// </summary>
public class UniverseBehaviour : MonoBehaviour {
}
