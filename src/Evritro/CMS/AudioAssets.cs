/*
 * Holds a main music track and one loop clip per audio layer in a ScriptableObject that is created
 * from the asset menu and filled in the inspector. GetLoop maps an AudioLayer value onto its field
 * through a switch. IsValid reports whether the main track and all nine loops are assigned.
 */
using Evritro.Audio;
using UnityEngine;

namespace Evritro.CMS
{
    [CreateAssetMenu(menuName = "Evritro AR/CMS AudioAssets")]
    public class AudioAssets : ScriptableObject
    {
        [SerializeField]
        [Header("Music Track")]
        private AudioClip _mainTrack;

        [Header("Audio Loops")]
        [Space]
        [SerializeField]
        private AudioClip _baseLoop;
        [SerializeField]
        private AudioClip _clapsLoop;
        [SerializeField]
        private AudioClip _drumsLoop;
        [SerializeField]
        private AudioClip _keysLoop;
        [SerializeField]
        private AudioClip _midDrumLoop;
        [SerializeField]
        private AudioClip _organLoop;
        [SerializeField]
        private AudioClip _percussionLoop;
        [SerializeField]
        private AudioClip _sampleSoundsLoop;
        [SerializeField]
        private AudioClip _tablaLoop;

        public AudioClip MainTrack => _mainTrack;


        /// <summary>
        /// Returns null both when a layer has no case here, which also logs an error, and when a
        /// matching field was left unassigned.
        /// </summary>
        public AudioClip GetLoop(AudioLayer layer)
        {
            AudioClip result = null;
            switch (layer)
            {
                case AudioLayer.Bass:
                    result = _baseLoop;
                    break;
                case AudioLayer.Claps:
                    result = _clapsLoop;
                    break;
                case AudioLayer.Drums:
                    result = _drumsLoop;
                    break;
                case AudioLayer.Keys:
                    result = _keysLoop;
                    break;
                case AudioLayer.Organs:
                    result = _organLoop;
                    break;
                case AudioLayer.Tabla:
                    result = _tablaLoop;
                    break;
                case AudioLayer.Percussion:
                    result = _percussionLoop;
                    break;
                case AudioLayer.SampleSounds:
                    result = _sampleSoundsLoop;
                    break;
                case AudioLayer.Middrum:
                    result = _midDrumLoop;
                    break;
                default:
                    Debug.LogError($"Layer {layer} not defined in {nameof(AudioAssets)}");
                    break;
            }

            return result;
        }

        public bool IsValid()
        {
            // Unity's Object bool conversion is false for null or destroyed objects, so a single
            // missing clip makes the result false.
            return _mainTrack && _baseLoop && _clapsLoop && _drumsLoop && _keysLoop && _organLoop && _tablaLoop &&
                   _percussionLoop && _sampleSoundsLoop && _midDrumLoop;
        }
    }
}
