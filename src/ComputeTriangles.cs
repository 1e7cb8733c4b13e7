/*
 * Splits the input mesh into separate per-triangle corners and builds a point-topology mesh for
 * the skinned renderer. Each corner carries its triangle's centroid in UV1, a random target
 * position in UV2 and a small random jitter in UV7, for the renderer's shader to read. Awake
 * copies the mesh and caches the renderer, so CalculateCenters must run after Awake.
 * CalculateCenters also sets originPos, which Update sends each frame as _Origin along with the
 * beam's world position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ComputeTriangles : MonoBehaviour
{
    /// <summary>
    /// Chooses how GenerateTargetPosition picks each triangle's target; as the first member, Beam
    /// is the default value.
    /// </summary>
    private enum TargetModeEnum
    {
        Beam,
        Star
    }


    [SerializeField]
    private SkinnedMeshRenderer SkinMesh;
    [SerializeField]
    private Transform Beam;
    [SerializeField]
    private Mesh mesh;
    [SerializeField]
    private TargetModeEnum targetMode;

    /// <summary>
    /// Runtime copy of mesh made in Awake; CalculateCenters reads all geometry from it.
    /// </summary>
    private Mesh InputMesh;
    private Renderer renderer;
    /// <summary>
    /// These lists run in parallel: entry k of each belongs to output vertex k, and they grow by
    /// three per source triangle.
    /// </summary>
    List<Vector3> positions;
    List<Vector3> normals;
    List<Vector3> centers;
    List<Vector3> offSets;
    List<Vector3> localPositions;
    List<Vector3> worldTarget;
    /// <summary>
    /// Half the height of the skinned renderer's local bounds on y, with x and z zero; bounds y
    /// from -1 to 3 give (0, 2, 0).
    /// </summary>
    Vector3 originPos;
    Vector3 targetPos;
    List<Vector4> tangents;
    List<Vector2> uvs;
    List<Color> colors;
    List<BoneWeight> boneWeights;

    //The Dimensions of the tube the particles will travel on
    [SerializeField]
    private float beamHeight;
    [SerializeField]
    private float beamRadius;
    [SerializeField]
    private float sphereRadius;

    private void Awake()
    {
        InputMesh = Instantiate(mesh);
        // Update writes shader values through this renderer's material.
        renderer = SkinMesh.GetComponent<Renderer>();
    }

    void CalculateCenters()
    {
        // Three indices per triangle, so the loop below steps by 3.
        int[] tris = InputMesh.triangles;

        positions = new List<Vector3>();
        normals = new List<Vector3>();
        centers = new List<Vector3>();
        uvs = new List<Vector2>();
        tangents = new List<Vector4>();
        colors = new List<Color>();
        boneWeights = new List<BoneWeight>();
        offSets = new List<Vector3>();
        localPositions = new List<Vector3>();
        worldTarget = new List<Vector3>();

        // Mesh array properties are read once into locals, since each property read returns a new
        // array.
        Vector3[] vertices = InputMesh.vertices;
        Vector3[] normal = InputMesh.normals;
        Vector2[] UV = InputMesh.uv;
        Color[] color = new Color[InputMesh.vertices.Length];
        Vector4[] tangent = InputMesh.tangents;
        // The mesh must supply normals, colors, tangents, uvs and bone weights for every vertex,
        // since each is indexed below by the triangle's vertex indices.
        color = InputMesh.colors;
        BoneWeight[] bone = InputMesh.boneWeights;
        Bounds samp = SkinMesh.localBounds;

        originPos = new Vector3(0, 0, 0);
        targetPos = new Vector3(0, 0, 0);

        originPos.y = (samp.max.y - samp.min.y) * 0.5f;

        float one3rd = 1.0f / 3.0f;
        float numTriangles = 1.0f / tris.Length;

        // Each source triangle becomes three unshared corners, so a vertex shared by several
        // triangles is written once per triangle.
        for (int i = 0; i < tris.Length; i += 3)
        {
            int index0 = tris[i];
            int index1 = tris[i + 1];
            int index2 = tris[i + 2];

            Vector3 pointA = vertices[index0];
            Vector3 pointB = vertices[index1];
            Vector3 pointC = vertices[index2];

            positions.Add(pointA);
            positions.Add(pointB);
            positions.Add(pointC);

            // Centroid as the mean of the three corners; (0,0,0), (3,0,0), (0,3,0) give (1,1,0).
            float cx = (pointA.x + pointB.x + pointC.x) * one3rd;
            float cy = (pointA.y + pointB.y + pointC.y) * one3rd;
            float cz = (pointA.z + pointB.z + pointC.z) * one3rd;
            Vector3 center = new Vector3(cx, cy, cz);

            centers.Add(center);
            centers.Add(center);
            centers.Add(center);

            // Corner offsets from the centroid; for the example above they are (-1,-1,0), (2,-1,0)
            // and (-1,2,0), and centroid plus offset gives back the corner.
            Vector3 l = (pointA - center);
            Vector3 m = (pointB - center);
            Vector3 n = (pointC - center);
            localPositions.Add(l);
            localPositions.Add(m);
            localPositions.Add(n);

            // One target per triangle, repeated for its three corners so they share the same
            // destination.
            targetPos = GenerateTargetPosition();
            worldTarget.Add(targetPos);
            worldTarget.Add(targetPos);
            worldTarget.Add(targetPos);

            //Wiggle Code:
            //Random offsets for each vertex of the input face
            float x_1 = Random.value * 2 - 1;
            float y_1 = Random.value * 2 - 1;
            float z_1 = Random.value * 2 - 1;
            float x_2 = Random.value * 2 - 1;
            float y_2 = Random.value * 2 - 1;
            float z_2 = Random.value * 2 - 1;
            float x_3 = Random.value * 2 - 1;
            float y_3 = Random.value * 2 - 1;
            float z_3 = Random.value * 2 - 1;

            Vector3 offSetPosA = new Vector3(x_1, y_1, z_1) * 0.01f;
            Vector3 offSetPosB = new Vector3(x_2, y_2, z_2) * 0.01f;
            Vector3 offSetPosC = new Vector3(x_3, y_3, z_3) * 0.01f;

            offSets.Add(offSetPosA);
            offSets.Add(offSetPosB);
            offSets.Add(offSetPosC);

            // Attributes are copied through the original indices so each duplicated corner keeps
            // its source vertex's data.
            normals.Add(normal[index0]);
            normals.Add(normal[index1]);
            normals.Add(normal[index2]);
            uvs.Add(UV[index0]);
            uvs.Add(UV[index1]);
            uvs.Add(UV[index2]);
            tangents.Add(tangent[index0]);
            tangents.Add(tangent[index1]);
            tangents.Add(tangent[index2]);
            colors.Add(color[index0]);
            colors.Add(color[index1]);
            colors.Add(color[index2]);
            boneWeights.Add(bone[index0]);
            boneWeights.Add(bone[index1]);
            boneWeights.Add(bone[index2]);

        }

        // Index buffer 0..n-1, so every corner is drawn as its own point.
        int[] stack = Enumerable.Range(0, positions.Count).ToArray();

        Mesh msh = new Mesh();
        // 32-bit indices, as three vertices per triangle pass 65535 from about 21845 triangles.
        msh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        msh.SetVertices(positions);
        msh.SetNormals(normals);
        msh.SetColors(colors);
        msh.SetTangents(tangents);
        msh.SetUVs(0, uvs);
        // Vector3 lists keep three components per UV channel: UV1 holds centroids, UV2 targets and
        // UV7 jitter offsets.
        msh.SetUVs(1, centers);
        msh.SetUVs(2, worldTarget);
        msh.SetUVs(7, offSets);
        // Bind poses and per-corner bone weights carry over so the new vertices are skinned like
        // their source vertices.
        msh.bindposes = InputMesh.bindposes;
        msh.boneWeights = boneWeights.ToArray();
        msh.SetIndices(stack, MeshTopology.Points, 0);
        msh.RecalculateBounds();
        // Passing true releases the CPU-side copy, so the mesh data can no longer be read back
        // from script.
        msh.UploadMeshData(true);
        SkinMesh.sharedMesh = msh;

    }

    private void Start()
    {
        ApplyParticles();
    }

    private void ApplyParticles()
    {
    }

    /// <summary>
    /// Beam: radius uniform in [0, beamRadius] around the y axis at a random angle, and height
    /// sin(u·π)·beamHeight in [0, beamHeight], with u = 0.5 giving the full height. Star: a uniform
    /// point inside a sphere of sphereRadius. Any other mode returns the origin.
    /// </summary>
    private Vector3 GenerateTargetPosition()
    {
        Vector3 pos = new Vector3(0, 0, 0);

        switch (targetMode)
        {
            case TargetModeEnum.Beam:
                float radius = Random.value * beamRadius;
                float angle = Random.value * (2 * Mathf.PI);
                float x = Mathf.Cos(angle) * radius;
                float y = Mathf.Sin(Random.value * Mathf.PI) * beamHeight;
                float z = Mathf.Sin(angle) * radius;
                pos.Set(x, y, z);
                break;
            case TargetModeEnum.Star:
                pos = Random.insideUnitSphere * sphereRadius;
                break;
        }

        return pos;
    }

    public void Update()
    {
        if (Beam)
        {
            // Renderer.material yields this renderer's own material instance, so these values
            // don't reach other renderers sharing the asset.
            renderer.material.SetVector("_BeamPosition", Beam.position);
            renderer.material.SetVector("_Origin", originPos);
        }
    }


}
