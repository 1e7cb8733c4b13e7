/*
 * Covers and uncovers the screen by moving a CanvasGroup's alpha toward 1 or 0 in a coroutine,
 * then calls the caller's callback. The object starts transparent and outlives scene loads.
 * ShowScreen's fade ends by destroying it, so each instance serves one hide-and-show cycle.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Temple.SceneLoader
{
    /// <summary>
    /// Covers the screen with a CanvasGroup fade. It survives the scene loads it covers and
    /// removes itself once the screen is shown again.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class FadeSceneTransition : SceneTransitionBase
    {
        [SerializeField] private float _fadeDuration = 0.3f;

        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;
            DontDestroyOnLoad(gameObject);
        }

        public override void HideScreen(Action onHideFinished, bool immediately = false)
        {
            if (immediately)
            {
                _canvasGroup.alpha = 1f;
                onHideFinished();
                return;
            }

            StartCoroutine(FadeRoutine(1f, onHideFinished));
        }

        public override void ShowScreen(Action onShowFinished)
        {
            StartCoroutine(FadeRoutine(0f, () =>
            {
                onShowFinished();
                Destroy(gameObject);
            }));
        }

        private IEnumerator FadeRoutine(float target, Action onFinished)
        {
            var start = _canvasGroup.alpha;
            // Alpha follows the elapsed share of _fadeDuration. For example, 0.3 s at 0.1 s frames
            // lerps at t = 0, 0.1 and 0.2, and then the alpha is set to the exact target after the
            // loop. A duration of zero or less skips the loop and jumps straight to the target.
            for (float t = 0; t < _fadeDuration; t += Time.deltaTime)
            {
                _canvasGroup.alpha = Mathf.Lerp(start, target, t / _fadeDuration);
                yield return null;
            }

            _canvasGroup.alpha = target;
            onFinished();
        }
    }
}
