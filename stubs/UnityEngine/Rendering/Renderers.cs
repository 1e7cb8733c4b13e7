// Stand-in for the Unity engine's renderers and MeshFilter: materials (with the per-renderer instance), meshes, bounds, line and trail settings; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_Material;
        [NonSerialized] private bool m_OwnsMaterial;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_OwnsMaterial = false; } }

        /// <summary>This renderer's own copy of its material, made on first access as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_OwnsMaterial = true;
                }
                return m_Material;
            }
            set => sharedMaterial = value;
        }

        /// <summary>World-space box around the mesh's bounds, or an empty box at the object's position.</summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var e = local.Value.extents;
                var size = new Vector3(Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z) * 2f;
                return new Bounds(m.MultiplyPoint3x4(local.Value.center), size);
            }
        }

        /// <summary>
        /// Only mesh and skinned mesh renderers give local bounds here. Any other renderer reports
        /// a zero-size box at its position, while Unity measures its sprite, line, trail or
        /// particles.
        /// </summary>
        internal virtual Bounds? LocalBounds => null;
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; if (value != null) localBounds = value.bounds; } }
        public Bounds localBounds { get; set; }
        internal override Bounds? LocalBounds => localBounds;
    }

    public class SpriteRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        public Vector3 GetPosition(int index) => m_Positions[index];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        [NonSerialized] private bool m_OwnsMesh;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_OwnsMesh = false; } }

        /// <summary>This filter's own copy of its mesh, made on first access as Unity does; setting it assigns it.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_OwnsMesh && m_Mesh != null) { m_Mesh = Instantiate(m_Mesh); m_OwnsMesh = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_OwnsMesh = true; }
        }
    }
}
