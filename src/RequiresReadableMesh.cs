using UnityEngine;

/// <summary>
/// Instructs the culling processor if the mesh should be marked as "Readable"
/// </summary>
public class RequiresReadableMesh : MonoBehaviour, IReadableMeshDependency
{
	public UnityEngine.Mesh[] GetAffectedMeshes()
	{
		// Throws if no MeshFilter is on this object; the returned array always has one element,
		// which is null when no mesh is assigned.
		return new Mesh[] { this.GetComponent<MeshFilter>().sharedMesh };
	}
}
