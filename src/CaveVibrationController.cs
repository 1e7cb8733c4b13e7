/*
 * Plays device haptics in response to game events: single pulses when glyph gazing starts or
 * completes, and a repeating collapse vibration driven by the magic rock gaze progress.
 * OnMagicRockGaze stores the clamped progress in _collapseVibrationProgress and starts or stops
 * CaveCollapseCoroutine. The coroutine reads that shared field on each pass to choose a haptic
 * strength and its wait time. Glyph pulses are skipped while the coroutine handle is non-null. On
 * the transition event, later progress updates are ignored, and a tween eases the progress to 0
 * over one second before stopping the loop.
 */
using DG.Tweening;
using MoreMountains.NiceVibrations;
using Temple.GameEvents;
using UnityEngine;

public class CaveVibrationController : MonoBehaviour
{
    [Header("Listen Events")]
    [SerializeField] private GameEvent _onGlyphGazeStart;
    [SerializeField] private GameEvent _onGlyphGazeComplete;
    [SerializeField] private GameEventFloat _onMagicRockGaze;
    [SerializeField] private GameEvent _onTransitionToUniverse;

    [Header("Glyph Gazing stuff")]
    [SerializeField] private HapticTypes _onGlyphGazeStartHaptic;
    [SerializeField] private HapticTypes _onGlyphGazeCompleteHaptic;

    [Header("Cave Collapse stuff")]
    [SerializeField] [Range(0.01f, 1)] private float _collapseIntervalBase = 1;
    /// <summary>
    /// Maps progress from 0 to 1 onto a wait multiplier; for example, a curve value of 0.5 at
    /// progress 0.8 with a base of 1 gives a 0.5 second gap.
    /// </summary>
    [SerializeField] private AnimationCurve _collapseIntervalCurve;
    [SerializeField] private HapticTypes _collapseLightHaptic;
    [SerializeField] private HapticTypes _collapseMediumHaptic;
    [SerializeField] private HapticTypes _collapseHeavyHaptic;

    /// <summary>
    /// Written by OnMagicRockGaze and by the transition tween, and read by the coroutine each loop,
    /// so changes take effect from the next pulse onward.
    /// </summary>
    private float _collapseVibrationProgress = 0;
    /// <summary>
    /// A null handle means no collapse loop is running; the glyph handlers and the start check rely
    /// on this.
    /// </summary>
    private Coroutine _collapseVibrateLoopCoroutine = null;

    /// <summary>
    /// Set by the transition event and not cleared anywhere in this class, so once it is set, rock
    /// gaze progress is ignored for the rest of this component's life.
    /// </summary>
    private bool _transitioningToUniverse;
    

    private void OnEnable()
    {
        _onGlyphGazeStart.AddAction(this, OnGlyphGazeStart);
        _onGlyphGazeComplete.AddAction(this, OnGlyphGazeComplete);
        _onMagicRockGaze.AddAction(this, OnMagicRockGaze, false);
        _onTransitionToUniverse.AddAction(this, OnTransitionToUniverse);
    }

    private void OnDisable()
    {
        _onGlyphGazeStart.RemoveAction(this, OnGlyphGazeStart);
        _onGlyphGazeComplete.RemoveAction(this, OnGlyphGazeComplete);
        _onMagicRockGaze.RemoveAction(this, OnMagicRockGaze);
        _onTransitionToUniverse.RemoveAction(this, OnTransitionToUniverse);
        // Clears the handle, so that after re-enabling, glyph haptics play again and a new gaze
        // can start a fresh loop.
        StopCaveCollapseVibration();
    }

    private void OnGlyphGazeStart(Object sender)
    {
        //only play if not collapsing
        if (_collapseVibrateLoopCoroutine == null)
            MMVibrationManager.Haptic(_onGlyphGazeStartHaptic);
    }

    private void OnGlyphGazeComplete(Object sender)
    {
        //only play if not collapsing
        if (_collapseVibrateLoopCoroutine == null)
            MMVibrationManager.Haptic(_onGlyphGazeCompleteHaptic);
    }

    private void OnTransitionToUniverse(Object sender)
    {
        _transitioningToUniverse = true;
        // The loop keeps running while the value falls, so pulses step down through the tiers;
        // starting from 0.9, they turn medium below 0.66 and light below 0.33, and stop once the
        // value reaches 0.
        DOVirtual.Float(_collapseVibrationProgress, 0, 1, x => _collapseVibrationProgress = x)
            .OnComplete(StopCaveCollapseVibration);
    }

    private void StopCaveCollapseVibration()
    {
        if (_collapseVibrateLoopCoroutine != null)
        {
            StopCoroutine(_collapseVibrateLoopCoroutine);
            _collapseVibrateLoopCoroutine = null;
        }
    }

    private void OnMagicRockGaze(Object sender, float progress)
    {
        if(_transitioningToUniverse)
            return;
        
        // The clamped value feeds the coroutine, but the start and stop test below uses the raw
        // argument.
        _collapseVibrationProgress = Mathf.Clamp01(progress);
        
        //start loop if not already started
        if (progress > 0.01f)
        {
            // A new coroutine starts only when the handle is null, so repeated progress events
            // above 0.01 never start a second loop.
            if (_collapseVibrateLoopCoroutine == null)
                _collapseVibrateLoopCoroutine = StartCoroutine(CaveCollapseCoroutine());
        }
        //stop loop if gazing stopped
        else
        {
            // Any progress of 0.01 or less, including negative values, ends the loop at once.
            if (_collapseVibrateLoopCoroutine != null)
            {
                StopCoroutine(_collapseVibrateLoopCoroutine);
                _collapseVibrateLoopCoroutine = null;
            }
        }
    }
    
    /// <summary>
    /// Runs until stopped: it plays one haptic, then waits, and repeats.
    /// </summary>
    private System.Collections.IEnumerator CaveCollapseCoroutine()
    {
        while (true)
        {
            //pick haptic based on progress
            if (_collapseVibrationProgress < 0.33f)
                MMVibrationManager.Haptic(_collapseLightHaptic);
            else if (_collapseVibrationProgress < 0.66f)
                MMVibrationManager.Haptic(_collapseMediumHaptic);
            else
                MMVibrationManager.Haptic(_collapseHeavyHaptic);

            //wait for duration based on progress
            float interval = _collapseIntervalCurve.Evaluate(_collapseVibrationProgress) *
                             _collapseIntervalBase;
            // Example: at progress 0.5 the medium haptic plays; with a curve value of 0.4 and a
            // base of 0.5, the next pulse comes 0.2 seconds later.
            yield return new WaitForSeconds(interval);
        }
    }
}
