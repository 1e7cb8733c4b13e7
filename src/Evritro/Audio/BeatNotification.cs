/*
 * Turns music playback into beat events. It lives on the MusicManager's object and listens for its
 * start and stop events. Starting playback launches a coroutine that compares the network-synced
 * clock with a running beat schedule and notifies listeners with flags marking bars, half phrases
 * and phrases. Stopping playback ends the coroutine and resets the beat count. Listeners register
 * through static methods that do nothing when no singleton is available.
 */
using System;
using System.Collections;
using Evritro.Audio.Network;
using UnityEngine;

namespace Evritro.Audio
{
    [RequireComponent(typeof(MusicManager))]
    public class BeatNotification : MonoSingleton<BeatNotification>
    {
        private MusicManager _musicManager;
        private Action<BeatType> _onBeat;
        private int _numBeat;

        private Coroutine _beatCheckRoutine;

        private void Awake()
        {
            TouchInstance();
            _musicManager = GetComponent<MusicManager>();

            if (!_musicManager)
            {
                throw new Exception($"{nameof(BeatNotification)} not attached to {nameof(MusicManager)}");
            }

            _musicManager.AddStartPlayListener(OnStartPlay);
            _musicManager.AddStopPlayListener(OnStopPlay);
        }

        public override void OnDestroy()
        {
            _musicManager.RemoveStartPlayListener(OnStartPlay);
            _musicManager.RemoveStopPlayListener(OnStopPlay);

            StopBeatCheckRoutine();
            _onBeat = null;

            base.OnDestroy();
        }

        /// <summary>
        /// When no singleton exists, the action is dropped and is not added later.
        /// </summary>
        public static void AddListener(Action<BeatType> action)
        {
            if (!IsSingletonAvailable)
            {
                return;
            }

            Instance._onBeat += action;
        }

        public static void RemoveListener(Action<BeatType> action)
        {
            if (!IsSingletonAvailable)
            {
                return;
            }

            Instance._onBeat -= action;
        }

        private void OnStartPlay(double startTime)
        {
            _beatCheckRoutine = StartCoroutine(BeatCheckRoutine(startTime));
        }

        private void OnStopPlay()
        {
            StopBeatCheckRoutine();
            
            // Resetting the count makes the first beat of the next playback count as beat 1 again.
            _numBeat = 0;
        }

        private void StopBeatCheckRoutine()
        {
            if (_beatCheckRoutine == null)
            {
                return;
            }

            StopCoroutine(_beatCheckRoutine);
            _beatCheckRoutine = null;
        }

        private IEnumerator BeatCheckRoutine(double startTime)
        {
            // At 0.6 seconds per beat and 48000 samples per second, the period is 28800 samples; a
            // start time of 2 seconds puts the first beat at sample 96000.
            var samplePeriod = AudioConstants.TimeBetweenBeats * AudioConstants.Frequency;
            var nextBeatSample = startTime * AudioConstants.Frequency;

            while (true)
            {
                var currentSample = NetworkTimeManager.SyncedTime * AudioConstants.Frequency;

                // At most one beat fires per frame. If a frame arrives more than a beat late, the
                // schedule catches up over the following frames.
                if (currentSample >= nextBeatSample)
                {
                    NotifyBeat();

                    nextBeatSample += samplePeriod;
                }

                yield return null;
            }
        }

        private void NotifyBeat()
        {
            // The count is 1-based. Beats 1, 5, 9 and 13 get Bar, beats 1 and 9 get HalfPhrase,
            // and beats 1 and 17 get Phrase, so beat 1 carries all four flags.
            _numBeat++;
            var beatType = BeatType.Beat;

            if ((_numBeat - 1) % AudioConstants.BeatsPerBar == 0)
            {
                beatType |= BeatType.Bar;
            }
            
            if ((_numBeat - 1) % 8 == 0)
            {
                beatType |= BeatType.HalfPhrase;
            }

            if ((_numBeat - 1) % 16 == 0)
            {
                beatType |= BeatType.Phrase;
            }

            _onBeat?.Invoke(beatType);
        }
    }
}
