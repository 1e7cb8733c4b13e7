/*
 * Builds a point-sprite mesh from a square position texture and keeps its material's uniforms
 * current. Init reads the texture back to the CPU once and emits a four-vertex quad for each texel
 * whose alpha is above zero. All four vertices of a quad share the texel-centre coordinate, and
 * only their UVs (the ±1 corners) differ. Update pushes the aspect ratio, transform matrix and
 * scale every frame, while the two setters let another component swap in the current and previous
 * position textures.
 */
using System;
using UnityEngine;

public class PointsRenderer : MonoBehaviour
{
    [SerializeField] private Material _material;
    [SerializeField] private Transform _transform;

    /// <summary>
    /// positionsBuffer must already hold rendered content, since its alpha alone decides which
    /// texels become particles.
    /// </summary>
    public void Init(int dim, RenderTexture positionsBuffer) {
        Debug.Log("PointsRenderer: dim: " + dim);
        
        var renderer = gameObject.AddComponent<MeshRenderer>();
        var meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = CreateParticlesMesh(dim, positionsBuffer);
        renderer.sharedMaterial = _material;
        
    }

    void Update() {
        _material.SetFloat("_AspectRatio", ((float)Screen.width)/Screen.height);
        _material.SetMatrix("_Transform", _transform.localToWorldMatrix);
        // Only the X scale is passed, so non-uniform scaling of _transform is not represented.
        _material.SetFloat("_Scale", _transform.localScale.x);
    }

    public RenderTexture PositionSource {
        set { _material.SetTexture("_Positions", value); }
    }

    public RenderTexture PositionSourceOld {
        set { _material.SetTexture("_PositionsOld", value); }
    }

    /// <summary>
    /// Copies the render texture to the CPU once; the readback format follows the source so float
    /// precision survives. The temporary Texture2D is destroyed once its pixels are read.
    /// </summary>
    private Color[] GetRTPixels(RenderTexture mask)
    {
 
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = mask;

        // Any source format other than ARGBFloat is read back as half floats.
        bool useFullFloat = mask.format == RenderTextureFormat.ARGBFloat;
        TextureFormat format = useFullFloat ? TextureFormat.RGBAFloat : TextureFormat.RGBAHalf; 
        Texture2D tex = new Texture2D(mask.width, mask.height, format, false);
        tex.ReadPixels(new Rect(0, 0, mask.width, mask.height), 0, 0);
        tex.Apply();
        // Restores the previously active target right after ReadPixels, so later rendering goes
        // where it did before.
        RenderTexture.active = currentActiveRT;
 
        Color[] pixels = tex.GetPixels(0);
        Destroy(tex);
        return pixels;
    }
    
    private Mesh CreateParticlesMesh(int _dim, RenderTexture mask)
    {
        Color[] maskPixels = GetRTPixels(mask);
        
        Mesh mesh = new();
        
        int count = _dim * _dim;
        int vertexCount = count * 4;

        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uvs = new Vector2[vertexCount];
        int[] indices = new int[vertexCount];

        int indicesIndex = 0;
        int pixelIndex = 0;
        // Rows i and columns j walk texels in the same row-by-row order GetPixels returns, so
        // pixelIndex always matches texel (j, i), even when a texel is skipped.
        for (int i = 0; i < _dim; ++i) {
            for (int j = 0; j < _dim; ++j) {
                
                
                if (maskPixels[pixelIndex++].a <= 0f) {
                    continue;
                }
                
           
                
                // Texel centre in 0–1 space, e.g. with _dim 4 and j = 1, a = 1.5 / 4 = 0.375.
                float a = (j + 0.5f) / _dim;
                float b = (i + 0.5f) / _dim;

                // The z value is random in 0–1 per particle and shared by its four vertices.
                Vector3 pos = new Vector3(a, b, UnityEngine.Random.value); //increase randomness 

                
                for (int k = 0; k < 4; ++k) {
                    indices[indicesIndex] = indicesIndex;
                    vertices[indicesIndex] = pos;
                    indicesIndex++;
                }

                
                // Steps back to the quad's first vertex to give its four vertices their corner UVs
                // in order.
                indicesIndex -= 4;
                uvs[indicesIndex++] = new Vector2(1, 1);
                uvs[indicesIndex++] = new Vector2(1, -1);
                uvs[indicesIndex++] = new Vector2(-1, -1);
                uvs[indicesIndex++] = new Vector2(-1, 1);
            }
        }

        Debug.Log("particleCount: " + ((float)indicesIndex) / 4f + ", of: " + count);
        
        mesh.Clear();
        // 32-bit indices, as four vertices per texel pass 65535 from dim 128.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        // Arrays were sized for every texel; trimming to indicesIndex drops the unused tail left
        // by transparent texels, e.g. 10000 visible texels at dim 128 leave 40000 vertices.
        Array.Resize(ref vertices, indicesIndex);
        mesh.vertices = vertices;
        Array.Resize(ref uvs, indicesIndex);
        mesh.uv = uvs;
        Array.Resize(ref indices, indicesIndex);
        mesh.SetIndices(indices, MeshTopology.Quads, 0);
        
        /* don't cull these precreated particles no matter how big 
         * will it be, otherwise there will be "holes" in rendering
         */ 
        float e = 10000; 
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(e, e, e));
        
        return mesh;
    }
}
