// Stand-in for the Unity engine's Animator: plain, it keeps the parameters (by name hash), layer
// weights, look-at values and played states set on it and reports them back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, float> m_Parameters = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        [NonSerialized] private Vector3 m_LookAtPosition;
        [NonSerialized] private float[] m_LookAtWeights = new float[5];

        public float speed { get; set; } = 1f;

        /// <summary>A stable hash of the name (FNV-1a), the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer, float normalizedTime) => m_States[layer] = new AnimatorStateInfo { m_NormalizedTime = normalizedTime };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_States.TryGetValue(layerIndex, out var info) ? info : default;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Parameters[id] = 1f;
        public void SetBool(int id, bool value) => m_Parameters[id] = value ? 1f : 0f;
        public bool GetBool(int id) => GetFloat(id) != 0f;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Parameters[id] = value;
        public int GetInteger(int id) => (int)GetFloat(id);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Parameters[id] = value;
        public float GetFloat(int id) => m_Parameters.TryGetValue(id, out var value) ? value : 0f;

        /// <summary>Moves the parameter toward the value, by the share of the damp time that deltaTime covers.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            SetFloat(id, dampTime <= 0f ? value : current + (value - current) * (1f - Mathf.Exp(-deltaTime / dampTime)));
        }

        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => m_LayerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
            => m_LookAtWeights = new[] { weight, bodyWeight, headWeight, eyesWeight, clampWeight };
        public void SetLookAtPosition(Vector3 lookAtPosition) => m_LookAtPosition = lookAtPosition;
    }

    /// <summary>The state a layer plays; no clips are loaded, so its length is 0.</summary>
    public struct AnimatorStateInfo
    {
        internal float m_NormalizedTime;

        public float length => 0f;
        public float normalizedTime => m_NormalizedTime;
    }

    /// <summary>A script on an animator state; the plain Animator runs no state machine, so nothing calls these.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
