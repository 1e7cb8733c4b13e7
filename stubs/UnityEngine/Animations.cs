// Stand-in for the Unity engine's constraints (UnityEngine.Animations): plain, an AimConstraint
// keeps its sources and active flag and reports them back; it turns nothing.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public sealed class AimConstraint : Behaviour
    {
        [SerializeField] private List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public bool constraintActive { get; set; }

        public int AddSource(ConstraintSource source)
        {
            m_Sources.Add(source);
            return m_Sources.Count - 1;
        }

        public ConstraintSource GetSource(int index) => m_Sources[index];
    }
}
