using UnityEngine;

/// <summary>
/// Attach to floor to change mesh topology to line.
/// </summary>
public class WireFrame : MonoBehaviour
{
    public MeshTopology MeshTopologyType = MeshTopology.LineStrip;

    public void Start()
    {
        var mf = GetComponent<MeshFilter>();
        // Reads submesh 0's indices and redraws them with the chosen topology. Reading mf.mesh
        // gives this object its own mesh copy, so the shared asset is left unchanged.
        mf.mesh.SetIndices(mf.mesh.GetIndices(0), MeshTopologyType, 0); // Change topology of mesh to the specified type.
    }

    public void Reset()
    {
        var mf = GetComponent<MeshFilter>();
        // Reset puts submesh 0 back to triangles.
        mf.mesh.SetIndices(mf.mesh.GetIndices(0), MeshTopology.Triangles, 0);
    }
}
