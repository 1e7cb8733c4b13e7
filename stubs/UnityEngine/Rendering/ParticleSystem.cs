// Stand-in for the Unity engine's ParticleSystem: module settings kept, particles counted and aged with the frames, play/stop states and stop action.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5, Mesh = 6, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // Settings (Unity's defaults for a new system); modules read and write them here.
        private float m_Duration = 5f, m_SimulationSpeed = 1f;
        private bool m_Loop = true, m_PlayOnAwake = true, m_InheritVelocity;
        private int m_MaxParticles = 1000;
        private MinMaxCurve m_StartLifetime = 5f, m_StartSize = 1f, m_RateOverTime = 10f;
        private ParticleSystemStopAction m_StopAction;
        private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        /// <summary>
        /// Unlike Unity, which uses the shape, orbital and inherit-velocity settings to place and
        /// move particles, these settings are only stored here and nothing in the simulation reads
        /// them.
        /// </summary>
        private float m_Radius = 1f, m_RandomPositionAmount, m_OrbitalX, m_OrbitalZ;
        private MeshRenderer m_ShapeMeshRenderer;
        private SkinnedMeshRenderer m_ShapeSkinnedMeshRenderer;

        // Runtime state: not copied by Instantiate.
        [NonSerialized] private bool m_Playing, m_Emitting, m_WasActive, m_StoppedBeforeAwake;
        [NonSerialized] private float m_Time, m_EmitDue;
        [NonSerialized] private List<Particle> m_Particles = new List<Particle>();

        public ParticleSystem() => EngineHost.NextFrame(Tick);

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public InheritVelocityModule inheritVelocity => new InheritVelocityModule(this);

        public bool isPlaying => m_Playing;
        public bool isStopped => !m_Playing;
        public int particleCount => m_Particles.Count;

        /// <summary>Plays this system and those below it.</summary>
        public void Play()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Begin();
        }

        private void Begin()
        {
            if (m_Playing && m_Emitting) return;
            m_Playing = m_Emitting = true;
            m_Time = m_EmitDue = 0f;
        }

        /// <summary>Stops emitting here and below; each system stays playing until its particles have died.</summary>
        public void Stop()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) { ps.m_Emitting = false; ps.m_StoppedBeforeAwake = !ps.m_WasActive; }
        }

        public void Emit(int count)
        {
            // Each particle starts at the transform's position with the midpoint of the start size
            // and start lifetime (two constants 2 and 4 give 3). Unity places it within the shape
            // and picks a random value between the two constants.
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
                m_Particles.Add(new Particle { position = transform.position, startSize = m_StartSize.Middle, remainingLifetime = m_StartLifetime.Middle });
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < Math.Min(size, particles.Length); i++) m_Particles.Add(particles[i]);
        }

        /// <summary>One simulation step per frame while the object is active: play on awake, ageing, emission, end of a non-looping run, stop action.</summary>
        private void Tick()
        {
            if (m_Destroyed) return;
            EngineHost.NextFrame(Tick);
            bool active = gameObject != null && !gameObject.IsAsset && gameObject.activeInHierarchy;
            if (active && !m_WasActive && m_PlayOnAwake && !m_StoppedBeforeAwake) Begin();
            m_WasActive = active;
            m_StoppedBeforeAwake = false;
            if (!active) return;
            float step = Time.deltaTime * m_SimulationSpeed;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                // Particles only age here and never move, while Unity also moves each one along
                // its velocity.
                p.remainingLifetime -= step;
                if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i); else m_Particles[i] = p;
            }
            if (!m_Playing) return;
            m_Time += step;
            if (m_Emitting)
            {
                m_EmitDue += m_RateOverTime.Middle * step;
                Emit((int)m_EmitDue);
                m_EmitDue -= (int)m_EmitDue;
                if (!m_Loop && m_Time >= m_Duration) m_Emitting = false;
            }
            if (m_Emitting || m_Particles.Count > 0) return;
            m_Playing = false;
            // The Callback stop action does nothing here, while Unity sends
            // OnParticleSystemStopped to the object's scripts.
            if (m_StopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
            else if (m_StopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the single-constant and two-constant modes exist here, while Unity's MinMaxCurve
        /// also has curve modes.
        /// </summary>
        public struct MinMaxCurve
        {
            private bool m_TwoConstants;
            private float m_ConstantMin, m_ConstantMax;

            public MinMaxCurve(float constant) { m_TwoConstants = false; m_ConstantMin = 0f; m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) { m_TwoConstants = true; m_ConstantMin = min; m_ConstantMax = max; }

            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            internal float Middle => m_TwoConstants ? (m_ConstantMin + m_ConstantMax) * 0.5f : m_ConstantMax;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Color startColor { get; set; }
            public float startSize { get; set; }
            public float remainingLifetime { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public float simulationSpeed { get => m_System.m_SimulationSpeed; set => m_System.m_SimulationSpeed = value; }
            public ParticleSystemStopAction stopAction { get => m_System.m_StopAction; set => m_System.m_StopAction = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public float startSizeMultiplier { get => m_System.m_StartSize.constantMax; set => m_System.m_StartSize.constantMax = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
            public float rateOverTimeMultiplier { get => m_System.m_RateOverTime.constantMax; set => m_System.m_RateOverTime.constantMax = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public ParticleSystemShapeType shapeType { get => m_System.m_ShapeType; set => m_System.m_ShapeType = value; }
            public MeshRenderer meshRenderer { get => m_System.m_ShapeMeshRenderer; set => m_System.m_ShapeMeshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => m_System.m_ShapeSkinnedMeshRenderer; set => m_System.m_ShapeSkinnedMeshRenderer = value; }
            public float radius { get => m_System.m_Radius; set => m_System.m_Radius = value; }
            public float randomPositionAmount { get => m_System.m_RandomPositionAmount; set => m_System.m_RandomPositionAmount = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal VelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public float orbitalXMultiplier { get => m_System.m_OrbitalX; set => m_System.m_OrbitalX = value; }
            public float orbitalZMultiplier { get => m_System.m_OrbitalZ; set => m_System.m_OrbitalZ = value; }
        }

        public struct InheritVelocityModule
        {
            private readonly ParticleSystem m_System;
            internal InheritVelocityModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_InheritVelocity; set => m_System.m_InheritVelocity = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
    }
}
