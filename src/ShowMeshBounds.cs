/*
 * Replaces the shared mesh's bounds with a cube centred on the local origin, BoundsMultiplier
 * units per side, and draws the renderer's world bounds when the object is selected.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShowMeshBounds : MonoBehaviour
{
    public float BoundsMultiplier;
    public Color color = Color.green;
    private Renderer rend;

    void Start()
    {
        rend = GetComponent<Renderer>();
        SetMeshBounds();
    }

    //draw the mesh outline in a seperate view
    private void OnDrawGizmosSelected()
    {
        var t = rend.bounds.center;

        Gizmos.color = color;

        Gizmos.DrawWireCube(t, rend.bounds.extents * 2);
    }

    void SetMeshBounds()
    {
        float size = 1 * BoundsMultiplier;
        Bounds newBound = new Bounds(Vector3.zero, new Vector3(size, size, size));
        var sharedMesh = GetComponent<MeshFilter>().sharedMesh;
        // sharedMesh is the mesh asset, so every object using it gets these bounds.
        sharedMesh.bounds = newBound;
    }
}
