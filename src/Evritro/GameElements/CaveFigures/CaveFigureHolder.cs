/*
 * Plays a reveal sequence for a cave figure when a matching glyph is unlocked, and removes the
 * figure afterwards. An unlock event whose glyph matches this holder's clears any current figure,
 * then starts a coroutine. The coroutine spawns a figure at the laser target and grows a laser
 * toward it with particles and sound. It then reveals the figure with a fade and a rising spiral,
 * makes it dance and activates it, raises the spawned event and schedules its removal. Every tween
 * is tagged with this component as its id, so DOTween.Kill(this) cancels them all at once. A
 * remove event, destruction or a new unlock all go through RemoveCaveFigure, which also stops a
 * sequence that has not finished.
 */
using System;
using System.Collections;
using DG.Tweening;
using Evritro.GameEvents;
using Evritro.GameElements.Glyphs;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements.CaveFigures
{
    public class CaveFigureHolder : MonoBehaviour
    {
        [Header("Listen Events")]
        [SerializeField] private GameEventGlyphSetup _onUnlock;
        [SerializeField] private GameEvent _onRemove;

        [SerializeField] [Header("Raise Events")]
        private GameEventTransform _caveFigureSpawned;
        /// <summary>
        /// When set, this transform is sent with the spawned event in place of the figure's own
        /// transform.
        /// </summary>
        [SerializeField] private Transform _optionalCaveFigureSpawnedOverride;

        [SerializeField] [Header("Glyph")]
        private GlyphSetup _glyph;
        [SerializeField] private GameObject _caveFigurePrefab;
        [SerializeField] private GlyphAnimationSettings _glyphAnimationSettings;

        [SerializeField]
        [Header("Dance!")]
        private Dance _doDance;

        [SerializeField]
        [Header("Laser")]
        private Transform _laserTarget;
        [SerializeField] private LineRenderer _lineRenderer;

        public enum Dance
        {
            None,
            Random,
            A,
            B,
            C,
            D
        }

        /// <summary>
        /// Peak width the thickness tween grows the laser to.
        /// </summary>
        private float _laserWidth = 1f;
        private CaveFigure _caveFigure;
        private ParticleSystem _laserStartParticleSystem;
        private ParticleSystem _laserEndParticleSystem;
        /// <summary>
        /// Non-null only while a sequence is running, which is how RemoveCaveFigure recognises a
        /// sequence cut short.
        /// </summary>
        private Coroutine _activateCaveFigureCoroutine;
        private AudioSource _laserSfx;
        private AudioSource _caveFigureFadeSFX;

        private void Awake()
        {
            _onUnlock.AddAction(this, OnCavePaintingUnlocked);
            // The laser starts hidden at zero width, so nothing shows before the first unlock.
            SetLaserWidth(0);
            _lineRenderer.enabled = false;
            // A single laser sound parented to the holder; SetLaserLocalPosition moves it along
            // with the laser tip.
            _laserSfx = Instantiate(_glyphAnimationSettings.LaserPewSfxPrefab, transform);
            _caveFigureFadeSFX = Instantiate(_glyphAnimationSettings.CaveFigureFadeSfxPrefab, _laserTarget.position,
                _laserTarget.rotation, transform);

            _onRemove.AddAction(this, OnRemove);
            _glyph.GlyphNode = _laserTarget;
        }

        private void OnRemove(UnityEngine.Object sender) {
            RemoveCaveFigure();
        }

        private void OnCavePaintingUnlocked(UnityEngine.Object sender, GlyphSetup cavePainting)
        {
            // All holders share the unlock event, so only the holder owning the unlocked glyph
            // reacts.
            if (cavePainting != _glyph)
            {
                return;
            }

            // Clearing first makes a repeated unlock restart the sequence instead of running a
            // second one alongside it.
            RemoveCaveFigure();
            _activateCaveFigureCoroutine = StartCoroutine(ActivateFigureCoroutine());
        }

        private void OnDestroy() {
            // Killing tweens first keeps pending delayed calls, such as the scheduled removal,
            // from running after destruction.
            DOTween.Kill(this);
            RemoveCaveFigure();
            _onRemove.RemoveAction(this, OnRemove);
            _onUnlock.RemoveAction(this, OnCavePaintingUnlocked);
        }

        /// <summary>
        /// In the editor, draws a blue line from the holder to the laser target and a short yellow
        /// line along the target's local z axis to show which way it faces.
        /// </summary>
        private void OnDrawGizmosSelected() 
        {
            if (!_laserTarget) {
                return;
            }
            
            Gizmos.color = Color.blue;
            Vector3 localEndPosition = _laserTarget.position;
            Gizmos.DrawLine(transform.position, localEndPosition);

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(localEndPosition, _laserTarget.TransformPoint(new Vector3(0, 0, 0.5f)));
        }

        private void SpawnCaveFigure() 
        {
            GameObject go = Instantiate(_caveFigurePrefab, _laserTarget.position, _laserTarget.rotation, transform);
            _caveFigure = go.GetComponent<CaveFigure>();
            _caveFigure.name = _caveFigurePrefab.name;

            // The figure starts deactivated; it is activated only at the end of the reveal.
            _caveFigure.Deactivate();
        }

        /// <summary>
        /// endPosition is in the holder's local space; the line runs from the local origin to it,
        /// and the end particles and laser sound follow the tip.
        /// </summary>
        private void SetLaserLocalPosition(Vector3 endPosition) {
            _laserSfx.transform.localPosition = endPosition;
            var laserPoints = new Vector3[] {new Vector3(0, 0, 0), endPosition};

            _lineRenderer.SetPositions(laserPoints);

            if (_laserEndParticleSystem) {
                _laserEndParticleSystem.transform.localPosition = endPosition;
            }
        }

        private float GetLaserWidth() {
            return _lineRenderer.startWidth;
        }

        private void SetLaserWidth(float width) {
            _lineRenderer.startWidth = _lineRenderer.endWidth = width;
        }

        private IEnumerator ActivateFigureCoroutine() {
            // When reached from an unlock, RemoveCaveFigure has just cleared the figure, so a
            // fresh one is spawned here.
            if (_caveFigure == null) {
                SpawnCaveFigure();
            }
            
            DOTween.Kill(this);
            _caveFigure.transform.position = _laserTarget.position;
            _caveFigure.transform.rotation = _laserTarget.rotation;
            _caveFigureFadeSFX.transform.position = _caveFigure.transform.position;

            // laser anim
            SetLaserWidth(0f);

            // The width is zeroed and one frame passes before the renderer is enabled, so the
            // laser first appears at zero width and then grows.
            yield return null;

            _laserSfx.Play();
            _lineRenderer.enabled = true;

            // first run
            if (_laserStartParticleSystem == null)
            {
                // Both particle systems are created on the first run and reused on every later
                // run.
                _laserStartParticleSystem = Instantiate(_glyphAnimationSettings.LaserStartParticleSystemPrefab,
                    transform.position, transform.rotation, transform);
            }

            _laserStartParticleSystem.Play();

            if (_laserEndParticleSystem == null)
            {
                _laserEndParticleSystem = Instantiate(_glyphAnimationSettings.LaserEndParticleSystemPrefab,
                    _laserTarget.position, _laserTarget.rotation, transform);
            }

            _laserEndParticleSystem.Play();

            // laser from 0 - laserWidth and traveling towards the parts in the local space
            float laserDuration = _glyphAnimationSettings.LaserDuration;
            // Drives the tip from the holder's origin to the target's local position; with
            // LaserDuration 2, the tip is halfway at 1 second.
            DOVirtual.Float(0, 1, laserDuration, x => SetLaserLocalPosition(Vector3.Lerp(Vector3.zero, _laserTarget.localPosition, x)))
                .SetEase(Ease.Linear)
                .SetId(this);

                // laser thickness anim
            DOVirtual.Float(0, _laserWidth, 0.5f, SetLaserWidth)
                .SetEase(Ease.OutBack)
                .SetId(this);

            // Waits until the tip has reached the target.
            yield return new WaitForSeconds(laserDuration);

            // reveal
            float revealDuration = _glyphAnimationSettings.RevealDuration;

            // The laser shrinks from 1 to 0 over 0.25 s, starting halfway through the reveal; with
            // RevealDuration 2 it starts at 1 s and ends at 1.25 s, and both laser particle
            // systems stop as it starts.
            DOVirtual.Float(1, 0, 0.25f, SetLaserWidth)
                .OnStart(() => {
                    _laserStartParticleSystem.Stop();
                    _laserEndParticleSystem.Stop();
                })
                .SetDelay(revealDuration * 0.5f)
                .SetId(this);

            // spiral
            var spiralParticleSystem = Instantiate(_glyphAnimationSettings.SpiralParticleSystemPrefab, _laserTarget.position, _laserTarget.rotation, _laserTarget);
            // The spiral is parented to the target, plays once for 80% of the reveal and destroys
            // itself when it stops.
            var spiralMain = spiralParticleSystem.main;
            spiralMain.duration = revealDuration * 0.8f;
            spiralMain.loop = false;
            spiralMain.stopAction = ParticleSystemStopAction.Destroy;

            _caveFigure.SetAudioSources(_glyph.AudioSource1, _glyph.AudioSource2);
            _caveFigure.DoFade(1, revealDuration, false);

            // After 0.2 s, the spiral rises to the figure's reveal height over the reveal
            // duration.
            spiralParticleSystem.transform
                .DOLocalMoveY(_caveFigure.RevealHeight, revealDuration)
                .SetDelay(0.2f)
                .SetId(this);
            spiralParticleSystem.Play();

            // The figure appears and the fade sound plays 0.2 s in, matching the spiral's start
            // delay.
            DOVirtual.DelayedCall(0.2f, () => {
                _caveFigure.Appear();
                _caveFigureFadeSFX.Play();
            }).SetId(this);

            yield return new WaitForSeconds(revealDuration);

            // caveFigure dance & activate
            _lineRenderer.enabled = false;

            // None (0) skips the dance; the other values shift down by one, so Random (1) calls
            // Dance(0) and A (2) calls Dance(1).
            var selectedDance = (int) _doDance;
            if (selectedDance > 0) {
                _caveFigure.Dance(selectedDance - 1);
            }
            _caveFigure.Activate();

            if (_caveFigureSpawned != null) {
                _caveFigureSpawned.Raise(this,  _optionalCaveFigureSpawnedOverride != null ? _optionalCaveFigureSpawnedOverride : _caveFigure.transform);
            }

            // Tagged like the other tweens, so an early removal or destruction cancels this
            // scheduled removal.
            DOVirtual.DelayedCall(_glyphAnimationSettings.RestoreWaitTime, RemoveCaveFigure).SetId(this);

            // Cleared so that a later RemoveCaveFigure does not treat the finished sequence as cut
            // short.
            _activateCaveFigureCoroutine = null;
        }

        private void RemoveCaveFigure()
        {
            if (_activateCaveFigureCoroutine != null) {
                // A sequence cut short leaves its laser on and its tweens queued, among them the
                // delayed appear call on the figure dropped below.
                StopCoroutine(_activateCaveFigureCoroutine);
                _activateCaveFigureCoroutine = null;
                DOTween.Kill(this);
                _lineRenderer.enabled = false;
            }
            
            // The laser particle systems are only stopped, not destroyed, because the next
            // sequence reuses them.
            if (_laserStartParticleSystem) {
                _laserStartParticleSystem.Stop();
            }
            if (_laserEndParticleSystem) {
                _laserEndParticleSystem.Stop();
            }
            if (_caveFigure) {
                _caveFigure.Remove(false);
                // The fade sound moves to the figure's last position and plays as the figure is
                // removed.
                _caveFigureFadeSFX.transform.position = _caveFigure.transform.position;
                _caveFigureFadeSFX.Play();
            }
            
            // Cleared so that the next sequence spawns a new figure.
            _caveFigure = null;
        }
    }
}
