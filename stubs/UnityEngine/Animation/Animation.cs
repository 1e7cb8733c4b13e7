// Stand-in for the Unity engine's legacy Animation, AnimationState and AnimationClip: plain, the
// states keep their time and speed and report them back; no clip is sampled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        [SerializeField] private List<AnimationState> m_States = new List<AnimationState>();
        [NonSerialized] private AnimationState m_Playing;

        public bool isPlaying => m_Playing != null;
        public AnimationState this[string name] => m_States.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState { m_Clip = clip, m_Name = newName });
        }

        /// <summary>Plays the default clip, the first one added.</summary>
        public bool Play() => m_States.Count > 0 && Play(m_States[0].name);

        public bool Play(string animation)
        {
            m_Playing = this[animation];
            return m_Playing != null;
        }

        /// <summary>Stops playing and rewinds every state to its start.</summary>
        public void Stop()
        {
            m_Playing = null;
            foreach (var state in m_States) state.time = 0f;
        }

        public void Sample() { }
    }

    [Serializable]
    public sealed class AnimationState
    {
        [SerializeField] internal AnimationClip m_Clip;
        [SerializeField] internal string m_Name;

        public string name => m_Name;
        public float length => m_Clip != null ? m_Clip.length : 0f;
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] private float m_Length;

        /// <summary>The clip's length in seconds (an asset value: the host sets m_Length).</summary>
        public float length => m_Length;
    }
}
