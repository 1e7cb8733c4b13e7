using UnityEngine;

/* it is important to disable frustum culling on meshes to be modified via shaders 
 */
public class FrustumCullingDisabler :MonoBehaviour
{
    private void Start() {
        // A 1000-unit box around the origin keeps the mesh from being culled after its vertices
        // move in the shader.
        float e = 1000; 
        GetComponent<MeshFilter>().sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(e,e,e));
    }
}
