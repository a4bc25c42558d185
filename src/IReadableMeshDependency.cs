/*
 * Lets an object report, as an array, the meshes it depends on.
 */
using UnityEngine;

public interface IReadableMeshDependency
{
    Mesh[] GetAffectedMeshes();
}
