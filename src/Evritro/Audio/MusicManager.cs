/*
 * Plays layered music loops against a shared clock, then hands over to a main track. Once the
 * asset bundle has finished loading, Initialize creates two muted, playing AudioSources per layer.
 * Update then schedules one source of every layer at each loop boundary, switching between the two
 * so the next loop can be queued while the current one still plays. Game events start the loops,
 * unmute layers as glyphs unlock, set the beam layer's volume and switch mixer snapshots. Schedule
 * and mute requests go through the server in multiplayer and are applied locally otherwise; a song
 * request fades the loops out until the track starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using Evritro.Audio.Network;
using Evritro.AR;
using Evritro.CMS;
using Evritro.GameEvents;
using Evritro.GameElements.Glyphs;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Audio;
using Logger = Temple.Logging.Logger;
using Object = UnityEngine.Object;

namespace Evritro.Audio {
    public class MusicManager : MonoSingleton<MusicManager> {
        /// <summary>
        /// Needs exactly one entry per AudioLayer value, or Initialize logs an error and returns
        /// before any loop source exists.
        /// </summary>
        [SerializeField] private AudioLayerClip[] _layerClips;
        /// <summary>
        /// The layer that is unmuted as soon as the loops start.
        /// </summary>
        [SerializeField] private AudioLayer _startClip = AudioLayer.Claps;
        /// <summary>
        /// Seconds between a song request and the main track's start.
        /// </summary>
        [SerializeField] private float _trackStartDelay = 3f;
        [SerializeField] private AudioMixerSnapshot _outsideCaveMix;
        [SerializeField] private AudioMixerSnapshot _insideCaveMix;
        [SerializeField] private ARSceneSetup _arSceneSetup;
        /// <summary>
        /// Every layer volume set through SetLayerVolume is multiplied by this, and it is also each
        /// source's starting volume.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _loopsMasterVolume = 1f;

        [Header("Main Track Setup")]
        [SerializeField] private AudioSource _trackAudioSource;

        [Header("Layer Loops Setup")]
        [SerializeField] private GameObject _loopAudioSourcePrefab;

        [Header("Laser Beam")]
        [SerializeField] private AudioLayer _laserBeamClip = AudioLayer.Claps;
        /// <summary>
        /// The number of human glyph unlocks at which the beam layer reaches _laserBeamMaxVolume.
        /// </summary>
        [SerializeField] private int _laserBeamVolumeSteps = 8;
        [SerializeField, Range(0f, 1f)] private float _laserBeamMaxVolume = 0.5f;

        [Header("Raise Events")]
        [SerializeField] private GameEvent _musicTrackStart;

        [Header("Listen to Events")]
        [SerializeField] private GameEventPose _onStartLoop;
        [SerializeField] private GameEventBool _onSwitchDimension;
        [SerializeField] private GameEventGlyphSetup _onGlyphUnlocked;

        [SerializeField] private GameEvent _onStartMusicRequest;

        private AudioAssets _assets;

        /// <summary>
        /// Loaded audio track clips.
        /// </summary>
        private AudioClip _trackClip;
        /// <summary>
        /// DSP (digital signal process) time when next loop will start.
        /// </summary>
        private double _nextLoopTime;
        /// <summary>
        /// Readonly! AudioSources for each clip. Indexing is as follows:
        /// At index i*2 and i*2+1 are the two sources of layer i.
        /// </summary>
        private AudioSource[] _loopAudioSources;
        /// <summary>
        /// Every loop, one audio source is overwritten. Keeping the current
        /// source here is a way to keep track of which AudioSource is next.
        /// </summary>
        private int _sourceNum;

        /// <summary>
        /// Counts only first unlocks of human glyphs; CalculateBeamVolume scales the beam layer by
        /// it.
        /// </summary>
        private int _humanGlyphsUnlocked;

        private double _startTime;

        /// <summary>
        /// Set by ClientScheduleLoops and cleared when the song fade reaches the track start; it
        /// gates both Update and the fade loop.
        /// </summary>
        private bool _isLoopsPlaying;

        /// <summary>
        /// Start listeners get a start time twice: once when the loops are scheduled and again when
        /// the main track begins.
        /// </summary>
        private Action<double> _onStartPlay;
        private Action _onStopPlay;

        /// <summary>
        /// Stays false until the start-loop pose event arrives, so Update schedules nothing before
        /// then.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// The frame rate is pinned at startup, and each event subscription here is removed again
        /// in OnDestroy.
        /// </summary>
        private void Awake() {
            Application.targetFrameRate = AudioConstants.FrameRate;

            _onStartLoop.AddAction(this, StartLoops);
            _onSwitchDimension.AddAction(this, OnSwitchDimension);
            _onStartMusicRequest.AddAction(this, OnStartMusicRequest);
            _onGlyphUnlocked.AddAction(this, OnGlyphUnlocked);
        }

        /// <summary>
        /// Initialize needs the loaded audio bundle, so it runs at once if loading has already
        /// completed and otherwise waits for OnComplete.
        /// </summary>
        private void Start() {
            if (!AssetBundleManager.Instance.GetStatus().Completed) {
                AssetBundleManager.Instance.OnComplete += Initialize;
            } else {
                Initialize(AssetBundleManager.Instance.GetStatus());
            }
        }

        public override void OnDestroy() {
            _onStartLoop.RemoveAction(this, StartLoops);
            _onSwitchDimension.RemoveAction(this, OnSwitchDimension);
            _onStartMusicRequest.RemoveAction(this, OnStartMusicRequest);
            _onGlyphUnlocked.RemoveAction(this, OnGlyphUnlocked);
            // The OnComplete handler is removed only while the asset bundle singleton is still
            // available.
            if (AssetBundleManager.IsSingletonAvailable) {
                AssetBundleManager.Instance.OnComplete -= Initialize;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Loop times are kept on the server clock: the check uses SyncedTime, and each scheduled
        /// time has ServerTimeOffset subtracted before it goes to the local DSP scheduler.
        /// </summary>
        private void Update() {
            if (!_isLoopsPlaying || !_isActive) {
                return;
            }
            var time = NetworkTimeManager.SyncedTime;
            // One loop lasts 16 beats.
            var loopLength = AudioConstants.TimeBetweenBeats * 16;
            // Work starts one second before the boundary, so the scheduled start still lies in the
            // future when the DSP scheduler receives it.
            if (time + 1 > _nextLoopTime) {
                var clipCount = Enum.GetNames(typeof(AudioLayer)).Length;
                for (var i = 0; i < clipCount; i++) {
                    // _sourceNum picks which of the layer's two sources to use; for example, layer
                    // 2 with _sourceNum 1 uses index 5.
                    var audioSource = _loopAudioSources[i * 2 + _sourceNum];
                    audioSource.PlayScheduled(_nextLoopTime - NetworkTimeManager.ServerTimeOffset);
                    audioSource.SetScheduledEndTime(_nextLoopTime + loopLength - NetworkTimeManager.ServerTimeOffset);
                }
                // Flips between 0 and 1, so the other source of each pair is used at the next
                // boundary.
                _sourceNum = 1 - _sourceNum;
                _nextLoopTime += loopLength;
            }
        }

        /// <summary>
        /// Only the first call fetches the assets; LoadAudioAssets then swaps asset clips into the
        /// layer entries before the sources are built.
        /// </summary>
        private void Initialize(AssetBundleManager.Status cmsStatus) {
            if (_assets == null) {
                _assets = AssetBundleManager.Instance.AudioBundle.AudioAssets;
            }

            LoadAudioAssets(_assets);

            var portal = _arSceneSetup.CavePortal.OuterPortal.Portal.transform;
            var layerCount = Enum.GetNames(typeof(AudioLayer)).Length;
            if (layerCount != _layerClips.Length) {
                Logger.LogError("Not all layers have been set up!");
                return;
            }

            // Setup Audio Sources
            _loopAudioSources = new AudioSource[_layerClips.Length * 2];
            for (var i = 0; i < _layerClips.Length; i++) {
                var layerClip = _layerClips[i];
                for (var j = 0; j < 2; j++) {
                    // Each source lives on its own child object so it can be moved on its own
                    // later: the Claps layer is moved to the portal, and other layers move to
                    // glyph or beam positions.
                    var audioSourceObject = Instantiate(_loopAudioSourcePrefab, transform.position, Quaternion.identity, transform);
                    audioSourceObject.name = $"AudioSource_{layerClip.Layer} [{j}]";

                    var audioSource = audioSourceObject.GetComponent<AudioSource>();
                    audioSource.clip = layerClip.Clip;
                    audioSource.volume = _loopsMasterVolume;
                    // Sources start playing but muted, so unmuting a layer makes it heard without
                    // calling Play.
                    audioSource.mute = true;
                    audioSource.Play();

                    // Slots are taken from the enum's integer value, not from the array order, so
                    // each layer's pair sits at index value*2 and value*2+1.
                    var index = (int) layerClip.Layer;
                    _loopAudioSources[index * 2 + j] = audioSource;

                    // Claps sources are moved onto the portal and made fully 3D, fading out
                    // linearly to silence at 20 units.
                    if (layerClip.Layer == AudioLayer.Claps) {
                        audioSourceObject.transform.SetParent(portal, false);

                        audioSource.spatialBlend = 1f;
                        audioSource.rolloffMode = AudioRolloffMode.Linear;
                        audioSource.minDistance = 0f;
                        audioSource.maxDistance = 20f;
                    }
                }
            }
            _trackAudioSource.clip = _trackClip;

        }

        public void AddStartPlayListener(Action<double> startPlay) {
            _onStartPlay += startPlay;
        }

        public void RemoveStartPlayListener(Action<double> startPlay) {
            _onStartPlay -= startPlay;
        }

        public void AddStopPlayListener(Action stopPlay) {
            _onStopPlay += stopPlay;
        }

        public void RemoveStopPlayListener(Action stopPlay) {
            _onStopPlay -= stopPlay;
        }

        /// <summary>
        /// Places the manager at the portal pose, asks for the loops to be scheduled and unmutes
        /// the start layer.
        /// </summary>
        private void StartLoops(Object sender, Pose portalPose) {
            _isActive = true;
            transform.SetPose(portalPose);
            RequestScheduleLoops();
            RequestSetLayerIsMuted(_startClip, false);
        }

        private void OnStartMusicRequest(Object sender) {
            RequestScheduleSong();
        }

        /// <summary>
        /// Repeat unlocks and non-human glyphs change nothing.
        /// </summary>
        private void OnGlyphUnlocked(Object sender, GlyphSetup glyph) {
            if (!glyph.IsFirstUnlock) {
                return;
            }

            if (!glyph.IsHuman) {
                return;
            }

            _humanGlyphsUnlocked++;

            foreach (var clip in _layerClips) {
                // Each layer that this glyph unlocks is moved to the glyph's node, unmuted after 4
                // seconds, and its two sources are given to the glyph.
                if (clip.UnlockGlyphLayers.Contains(glyph)) {
                    SetLayerLocation(clip.Layer, glyph.GlyphNode.position);
                    StartCoroutine(SetLayerIsMutedCoroutine(clip.Layer, false, 4f));

                    glyph.AudioSource1 = _loopAudioSources[(int) clip.Layer * 2];
                    glyph.AudioSource2 = _loopAudioSources[(int) clip.Layer * 2 + 1];
                }
            }

            // The beam is adjusted after every counted unlock because its volume depends on
            // _humanGlyphsUnlocked.
            AdjustBeamVolume();
        }

        private void OnSwitchDimension(Object sender, bool insideCave) {
            var transitionTime = 0.5f;
            if (insideCave) {
                _insideCaveMix.TransitionTo(transitionTime);
            } else {
                _outsideCaveMix.TransitionTo(transitionTime);
            }
        }

        private IEnumerator SetLayerIsMutedCoroutine(AudioLayer layer, bool isMuted, float delay) {
            yield return new WaitForSeconds(delay);
            RequestSetLayerIsMuted(layer, isMuted);
        }

        /// <summary>
        /// Clamps the volume to 0..1 before applying the master volume; for example, 0.5 with a
        /// master of 0.8 gives 0.4 on both sources.
        /// </summary>
        private void SetLayerVolume(AudioLayer layerClipLayer, float volume) {
            volume = Mathf.Clamp01(volume);
            var i = (int) layerClipLayer;
            var audioSource1 = _loopAudioSources[i * 2];
            var audioSource2 = _loopAudioSources[i * 2 + 1];
            audioSource1.volume = volume * _loopsMasterVolume;
            audioSource2.volume = volume * _loopsMasterVolume;
        }

        private void SetLayersVolume(float volume) {
            foreach (var clip in _layerClips) {
                // The beam layer keeps its glyph-based cap, so during the fade it plays at the
                // fade level times CalculateBeamVolume.
                if (clip.Layer == AudioLayer.BeamLoop) {
                    SetLayerVolume(clip.Layer, volume * CalculateBeamVolume());
                } else {
                    SetLayerVolume(clip.Layer, volume);
                }
            }
        }

        /// <summary>
        /// With no human glyph unlocked, the beam is silenced and muted; otherwise it is unmuted,
        /// placed at the cave's beam root and given its scaled volume.
        /// </summary>
        private void AdjustBeamVolume() {
            if (_humanGlyphsUnlocked == 0) {
                SetLayerVolume(_laserBeamClip, 0f);
                RequestSetLayerIsMuted(_laserBeamClip, true);
                return;
            }

            RequestSetLayerIsMuted(_laserBeamClip, false);
            SetLayerLocation(_laserBeamClip, _arSceneSetup.CaveEnvironment.BeamRoot.position);
            SetLayerVolume(_laserBeamClip, CalculateBeamVolume());
        }

        private float CalculateBeamVolume() {
            // Rises linearly with unlocks and is capped at the maximum; with 8 steps and 0.5 max,
            // 2 unlocks give 0.125 and 10 unlocks give 0.5.
            return Mathf.Min((float) _humanGlyphsUnlocked / _laserBeamVolumeSteps * _laserBeamMaxVolume, _laserBeamMaxVolume);
        }

        private void SetLayerLocation(AudioLayer layerClipLayer, Vector3 worldPosition) {
            var i = (int) layerClipLayer;
            var audioSource1 = _loopAudioSources[i * 2];
            var audioSource2 = _loopAudioSources[i * 2 + 1];

            audioSource1.transform.position = worldPosition;
            audioSource2.transform.position = worldPosition;
        }

        /// <summary>
        /// localStartTime is on the local DSP clock. Ending every loop source there and starting
        /// the track there makes the hand-over at one instant.
        /// </summary>
        private void ScheduleSong(double localStartTime) {
            foreach (var audioSource in _loopAudioSources) {
                audioSource.SetScheduledEndTime(localStartTime);
            }
            _trackAudioSource.PlayScheduled(localStartTime);

            // The coroutine fades the loops over the remaining time and notifies listeners at the
            // start moment.
            StartCoroutine(ScheduleSongRoutine(localStartTime));
        }

        /// <summary>
        /// The parameter is the track's start time, which is also where the loops end.
        /// </summary>
        private IEnumerator ScheduleSongRoutine(double scheduledEndTime) {
            var fromValue = (float) NetworkTimeManager.CurrentTime;
            var toValue = (float) scheduledEndTime;
            // If the loops are not playing, the body never runs, and the loops are stopped and
            // listeners notified at once.
            while (_isLoopsPlaying) {
                var currentTime = (float) NetworkTimeManager.CurrentTime;
                // A linear fade from 1 to 0 between the call and the start; for example, called at
                // 100 with the start at 103, the volume is 0.5 at 101.5.
                var layersVolume = 1 - Mathf.InverseLerp(fromValue, toValue, currentTime);
                SetLayersVolume(layersVolume);
                if (currentTime >= scheduledEndTime) {
                    _isLoopsPlaying = false;
                }
                yield return null;
            }

            foreach (var audioSource in _loopAudioSources) {
                audioSource.Stop();
            }

            _onStopPlay?.Invoke();
            // Listeners receive the track's start time on the host clock, as the loops' start time.
            _onStartPlay?.Invoke(scheduledEndTime + NetworkTimeManager.ServerTimeOffset);

            _musicTrackStart.Raise(this);
        }

        private void LoadAudioAssets(AudioAssets assets) {
            _trackClip = assets.MainTrack;

            foreach (var clip in _layerClips) {
                // Layers not marked LoadFromAsset keep their serialized clip, as do layers for
                // which the assets return no loop.
                if (!clip.LoadFromAsset) {
                    continue;
                }

                var loopClip = assets.GetLoop(clip.Layer);
                if (loopClip != null) {
                    clip.Clip = loopClip;
                }
            }
        }

        /// <summary>
        /// In multiplayer only the server acts, through its host object, and clients return; alone,
        /// the loops start one second ahead on the local clock.
        /// </summary>
        private void RequestScheduleLoops() {
            if (EvritroNetworkManager.MultiPlayerActive) {
                if (!EvritroNetworkManager.IsServer) {
                    return;
                }
                EvritroNetworkManager.Instance.LocalHost.ServerScheduleLoops();
                return;
            }
            ClientScheduleLoops(NetworkTimeManager.CurrentTime + 1);
        }

        public void ClientScheduleLoops(double startTime) {
            // Both fields are set so that Update schedules the first loop exactly at startTime.
            _startTime = _nextLoopTime = startTime;
            _isLoopsPlaying = true;

            _onStartPlay?.Invoke(_startTime);
        }

        /// <summary>
        /// Same routing as RequestScheduleLoops: in multiplayer only the server forwards the mute,
        /// and single player applies it directly.
        /// </summary>
        private void RequestSetLayerIsMuted(AudioLayer layer, bool isMuted) {
            if (EvritroNetworkManager.MultiPlayerActive) {
                if (!EvritroNetworkManager.IsServer) {
                    return;
                }

                EvritroNetworkManager.Instance.LocalHost.ServerSetLayerIsMuted(layer, isMuted);
                return;
            }
            LocalSetLayerIsMuted(layer, isMuted);
        }

        /// <summary>
        /// Mutes or unmutes both sources of the layer together so that either alternate stays in
        /// step.
        /// </summary>
        public void LocalSetLayerIsMuted(AudioLayer layer, bool isMuted) {
            var audioSource1 = _loopAudioSources[(int) layer * 2];
            var audioSource2 = _loopAudioSources[(int) layer * 2 + 1];
            audioSource1.mute = isMuted;
            audioSource2.mute = isMuted;
        }

        private void RequestScheduleSong() {
            if (EvritroNetworkManager.MultiPlayerActive) {
                if (!EvritroNetworkManager.IsServer) {
                    return;
                }
                EvritroNetworkManager.Instance.LocalHost.ServerScheduleSong(_trackStartDelay);
            } else {
                // We're not connected to a server and just need to play it unsynced.
                ClientScheduleUnsynced();
            }
        }

        public void ClientScheduleSongSynced(double startTimeAtServer) {
            // Only a Private connection converts the server start time to the local clock; for
            // example, a server time of 50 with offset 2 starts at local 48. Any other connection
            // plays unsynced.
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkManager.NetworkConnectionType.Private) {
                // Time is synced with server.
                var scheduledAt = startTimeAtServer - NetworkTimeManager.ServerTimeOffset;
                ScheduleSong(scheduledAt);
            } else {
                ClientScheduleUnsynced();
            }
        }

        /// <summary>
        /// Starts the track _trackStartDelay seconds after the current local DSP time, with no
        /// server adjustment.
        /// </summary>
        public void ClientScheduleUnsynced() {
            var scheduledAt = NetworkTimeManager.CurrentTime + _trackStartDelay;
            ScheduleSong(scheduledAt);
        }
    }
}
