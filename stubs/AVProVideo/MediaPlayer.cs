// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): a MediaPlayer opens its media when it
// starts, plays it for its duration with the frames and raises its events; DisplayUGUI shows it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Only None exists here, so no error is ever reported; AVPro's ErrorCode also has failure
    /// values such as LoadFailed.
    /// </summary>
    public enum ErrorCode { None }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying }
    }

    public interface IMediaControl
    {
        bool IsPlaying();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl
    {
        /// <summary>
        /// In this stub, playback lasts this fixed serialized time and no frames are decoded; AVPro
        /// takes the length from the opened media.
        /// </summary>
        [SerializeField] private float m_DurationSeconds = 5f;
        [SerializeField] private MediaPlayerEvent m_events = new MediaPlayerEvent();
        [NonSerialized] private bool m_Playing, m_FirstFrame;
        [NonSerialized] private float m_Time;

        public bool VideoOpened { get; private set; }
        public IMediaControl Control => this;
        public MediaPlayerEvent Events => m_events;

        private void Start() => Open();

        private void Open()
        {
            if (VideoOpened) return;
            VideoOpened = true;
            Raise(MediaPlayerEvent.EventType.MetaDataReady);
            Raise(MediaPlayerEvent.EventType.ReadyToPlay);
        }

        /// <summary>Plays from where it stopped, or from the start once it has finished.</summary>
        public void Play()
        {
            Open();
            if (m_Playing) return;
            if (m_Time >= m_DurationSeconds) m_Time = 0f;
            m_Playing = true;
            Raise(MediaPlayerEvent.EventType.Started);
        }

        public void Stop() => m_Playing = false;

        bool IMediaControl.IsPlaying() => m_Playing;

        private void Update()
        {
            if (!m_Playing) return;
            if (!m_FirstFrame)
            {
                m_FirstFrame = true;
                Raise(MediaPlayerEvent.EventType.FirstFrameReady);
            }
            m_Time += Time.deltaTime;
            if (m_Time < m_DurationSeconds) return;
            m_Playing = false;
            Raise(MediaPlayerEvent.EventType.FinishedPlaying);
        }

        private void Raise(MediaPlayerEvent.EventType type) => m_events.Invoke(this, type, ErrorCode.None);
    }

    public class DisplayUGUI : Graphic { }
}
