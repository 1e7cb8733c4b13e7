// Stand-in for the Unity engine's Mesh: real vertex and index arrays, bounds, and the readable flag.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>
    /// Unity's BoneWeight holds four bone indices and four weights; this one has no fields.
    /// </summary>
    public struct BoneWeight
    {
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private Vector4[][] m_UVs = new Vector4[8][];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private int[] m_Indices = new int[0];
        private MeshTopology m_Topology;
        private bool m_Readable = true;

        public Mesh() { }

        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }

        private T[] Read<T>(T[] data, [CallerMemberName] string member = null)
        {
            if (m_Readable) return (T[])data.Clone();
            Debug.LogError($"Not allowed to access {member} on mesh '{name}' (isReadable is false; Read/Write must be enabled in import settings)");
            return new T[0];
        }

        /// <summary>
        /// Unity logs an error and keeps the old vertices when the new array is shorter than the
        /// indices need; this setter stores any array, so existing indices can point past its end.
        /// </summary>
        public Vector3[] vertices { get => Read(m_Vertices); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => Read(m_Normals); set => m_Normals = (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => Read(m_Tangents); set => m_Tangents = (Vector4[])value.Clone(); }
        public Color[] colors { get => Read(m_Colors); set => m_Colors = (Color[])value.Clone(); }
        public Vector2[] uv { get => Read((m_UVs[0] ?? new Vector4[0]).Select(v => (Vector2)v).ToArray()); set => m_UVs[0] = value.Select(v => (Vector4)v).ToArray(); }
        public BoneWeight[] boneWeights { get => Read(m_BoneWeights); set => m_BoneWeights = (BoneWeight[])value.Clone(); }
        public Matrix4x4[] bindposes { get => Read(m_Bindposes); set => m_Bindposes = (Matrix4x4[])value.Clone(); }

        /// <summary>The indices when the mesh is made of triangles; setting them recalculates the bounds, as in Unity.</summary>
        public int[] triangles
        {
            get => Read(m_Topology == MeshTopology.Triangles ? m_Indices : new int[0]);
            set => SetIndices(value, MeshTopology.Triangles, 0);
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        public void SetTangents(List<Vector4> inTangents) => m_Tangents = inTangents.ToArray();
        public void SetColors(List<Color> inColors) => m_Colors = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.Select(v => (Vector4)v).ToArray();
        public void SetUVs(int channel, List<Vector3> uvs) => m_UVs[channel] = uvs.Select(v => (Vector4)v).ToArray();

        /// <summary>
        /// The submesh argument is ignored: every mesh here has one index list, which each call
        /// replaces.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            if (indices.Any(i => i < 0 || i >= m_Vertices.Length))
            {
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                return;
            }
            m_Indices = (int[])indices.Clone();
            m_Topology = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Hands the data to the GPU; with true the script-side copy is gone and reads fail.</summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) m_Readable = false; }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color[0];
            m_UVs = new Vector4[8][]; m_BoneWeights = new BoneWeight[0]; m_Indices = new int[0];
            m_Topology = MeshTopology.Triangles;
            bounds = default;
        }

        /// <summary>The unit meshes of GameObject.CreatePrimitive: a quad of two triangles, otherwise a box of the primitive's size.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Quad)
            {
                mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
                mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
                return mesh;
            }
            // Unity's primitives are full meshes with normals and UVs, and its sphere, capsule and
            // cylinder are round; here every type except Quad gets an 8-corner box with no normals
            // or UVs, and Plane's box is flat in y.
            var h = (type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1, 2, 1) : Vector3.one) * 0.5f;
            mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)).ToArray();
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return mesh;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
