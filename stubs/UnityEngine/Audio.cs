// Stand-in for the Unity engine's audio: AudioClip (a blank named placeholder), AudioSource (keeps
// its values; plays on the DSP clock), AudioSettings.dspTime (advances with the frames) and
// UnityEngine.Audio's AudioMixerSnapshot.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        internal float m_Length;
        public float length => m_Length;
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.time;
    }

    public sealed class AudioSource : Behaviour
    {
        private double m_StartTime = -1;
        private double m_EndTime = double.MaxValue;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        /// <summary>True from a (scheduled) play until Stop or the scheduled end time.</summary>
        public bool isPlaying => m_StartTime >= 0 && AudioSettings.dspTime < m_EndTime;

        /// <summary>Seconds played since the (scheduled) start; 0 before it and when not playing.</summary>
        public float time => isPlaying && AudioSettings.dspTime > m_StartTime ? (float)(AudioSettings.dspTime - m_StartTime) : 0f;

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            if (clip == null) return;
            m_StartTime = time;
            m_EndTime = double.MaxValue;
        }

        public void SetScheduledEndTime(double time) => m_EndTime = time;

        public void Stop() => m_StartTime = -1;

        /// <summary>No sound is rendered, so the spectrum is silent.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => System.Array.Clear(samples, 0, samples.Length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        /// <summary>The snapshot last transitioned to.</summary>
        internal static AudioMixerSnapshot Current;

        public void TransitionTo(float timeToReach) => Current = this;
    }
}
