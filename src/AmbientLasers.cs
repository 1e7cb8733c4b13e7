/*
 * Builds a quad mesh at startup, one quad per particle, and assigns it to this object's
 * MeshFilter. It then feeds time and screen aspect ratio to the shared material every frame. Each
 * quad's vertices carry corner offsets in x and y and a random per-quad value in z. A random
 * tangent is shared by the quad's four vertices.
 */
using UnityEngine;

public class AmbientLasers : MonoBehaviour
{
    [SerializeField]
    int _particleCount = 10000;

    Material _material;

    void Start()
    {
        _material = transform.GetComponent<MeshRenderer>().sharedMaterial;

        var mesh = CreateParticlesMesh();
        // This overrides the 1000-unit bounds set inside CreateParticlesMesh, so culling uses a
        // 100-unit box around the object's origin.
        mesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(100f, 100f, 100f));

        gameObject.GetComponent<MeshFilter>().mesh = mesh;
    }

    void Update()
    {
        var time = Time.time;
        // Writing to sharedMaterial changes every renderer that uses this material, not just this
        // one.
        _material.SetFloat("_ControlledTime", time);
        _material.SetFloat("_AspectRatio", (float)Screen.width / Screen.height);
    }

    Mesh CreateParticlesMesh()
    {
        var mesh = new Mesh();

        var pos = new Vector3[_particleCount * 4];
        var tan = new Vector4[_particleCount * 4];

        var ind = new int[_particleCount * 4];

        for (var i = 0; i < _particleCount; i++)
        {
            // One random Vector4 per particle is copied into all four of its vertices, so the
            // whole quad reads the same values.
            var t = new Vector4(Random.value, Random.value, Random.value, Random.value);
            for (int j = 0; j < 4; j++)
            {
                ind[i * 4 + j] = i * 4 + j;
                tan[i * 4 + j] = t;
            }

            var speed = Random.value;
            // Corners go (1,1), (1,-1), (-1,-1), (-1,1), tracing the square in order as Quads
            // topology requires. Z holds this quad's random speed in 0..1.
            pos[i * 4 + 0] = new Vector3(1, 1, speed);
            pos[i * 4 + 1] = new Vector3(1, -1, speed);
            pos[i * 4 + 2] = new Vector3(-1, -1, speed);
            pos[i * 4 + 3] = new Vector3(-1, 1, speed);
        }


        mesh.Clear();
        mesh.vertices = pos;
        mesh.tangents = tan;
        mesh.SetIndices(ind, MeshTopology.Quads, 0);

        var limit = 1000f;
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(limit, limit, limit));

        return mesh;
    }
}
