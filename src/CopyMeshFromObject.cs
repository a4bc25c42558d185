using UnityEngine;

public class CopyMeshFromObject : MonoBehaviour
{
    public MeshFilter copyFrom;

    // Start is called before the first frame update
    void Start()
    {
        // Reading .mesh gives the source object its own mesh instance, and this object shares that
        // instance.
        GetComponent<MeshFilter>().sharedMesh = copyFrom.mesh;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
