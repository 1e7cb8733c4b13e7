/*
 * Animates one text element in and out. Enter fades it from transparent to opaque while it rises
 * from a quarter of its height below its rest position. Exit fades it out while it rises a further
 * quarter above that position. Init must run first to record the rest position and offsets, and
 * Reset parks the text at the build-in start. Each run is a coroutine that takes its values from
 * SetBuildIn or SetBuildOut and calls UpdatePosAndColor every frame, and _busy makes Enter and
 * Exit ignore calls while a run plays.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Evritro.UI
{
    public class NotificationTray : MonoBehaviour
    {
        /// <summary>
        /// Length of one run in seconds. It divides the elapsed time, so it must be above zero for
        /// the ratio to run from 0 to 1.
        /// </summary>
        [SerializeField] private float _totalAnimTime = 1f;
        [SerializeField] private TextMeshProUGUI _textElement = default;
        [SerializeField] private AnimationCurve _buildInEasing = default;
        [SerializeField] private AnimationCurve _buildOutEasing = default;

        private Color _startColor;
        private Color _endColor;
        private Color _visibleColor;
        private Color _invisibleColor;

        private Coroutine _animationCoroutine;
        private float _animTimer;
        private float _animFloat;

        /// <summary>
        /// _initPos is the rest position that Init records. Until Init runs it stays at zero, so
        /// every pose would be placed relative to the anchor origin.
        /// </summary>
        private Vector2 _startPos;
        private Vector2 _endPos;
        private Vector2 _initPos;

        private Vector2 _buildInStartOffset;
        private Vector2 _buildInEndOffset;

        private Vector2 _buildOutStartOffset;
        private Vector2 _buildOutEndOffset;

        private AnimationCurve _easing;

        private bool _busy;

        private void Awake()
        {
            // All four colors take the text's RGB as it is at Awake. Only the alpha of the visible
            // and invisible pair is changed afterwards.
            _startColor = _endColor = _visibleColor = _invisibleColor = _textElement.color;
            _invisibleColor.a = 0f;
            _visibleColor.a = 1f;
        }

        /// <summary>
        /// Deactivation stops the animation coroutine before it clears the flag, so it is cleared
        /// here and later Enter and Exit calls run again.
        /// </summary>
        private void OnDisable()
        {
            _busy = false;
        }

        public void Init()
        {
            _initPos = _textElement.rectTransform.anchoredPosition;
            float rectHeight = _textElement.rectTransform.rect.height;

            // For a rect 80 units tall, the build-in starts 20 below rest and ends at rest. The
            // build-out starts at rest and ends 20 above it.
            _buildInStartOffset = new Vector2(0f, rectHeight * -0.25f);
            _buildInEndOffset = _buildOutStartOffset = Vector2.zero;
            _buildOutEndOffset = new Vector2(0f, rectHeight * 0.25f);
        }

        public void Reset()
        {
            // This matches the first frame of an Enter run, so calling Reset before Enter avoids a
            // visible jump.
            _textElement.rectTransform.anchoredPosition = _initPos + _buildInStartOffset;
            _textElement.color = _invisibleColor;
        }

        public void Enter()
        {
            if (!isActiveAndEnabled) return;
            // A run that is already playing is never interrupted; the new call is dropped.
            if (_busy) return;

            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
            }

            _animationCoroutine = StartCoroutine(DoAnim(true));
        }

        public void Exit()
        {
            if (_busy) return;
            
            if ( _animationCoroutine != null )
            {
                StopCoroutine(_animationCoroutine);
            }

            _animationCoroutine = StartCoroutine(DoAnim(false));
        }

        private void AnimateTheShitOutOfThis(bool entering)
        {
            _textElement.DOKill();

            if (entering)
            {
                _textElement.color = _invisibleColor;
                _textElement.DOColor(_visibleColor, 1f);
            }
            else
            {
                _textElement.color = _visibleColor;
                _textElement.DOColor(_invisibleColor, 1f);
            }
        }

        private System.Collections.IEnumerator DoAnim(bool entering)
        {
            _busy = true;
            _animTimer = 0f;

            if (entering)
            {
                SetBuildIn();
                while (_animTimer <= _totalAnimTime)
                {
                    // Example for a 1 second run at 60 frames per second: the ratio steps 0,
                    // 0.017, 0.033 and so on, up to about 0.98, while the timer stays at or below
                    // 1.
                    _animFloat = _animTimer / _totalAnimTime;
                    UpdatePosAndColor(_animFloat);
                    _animTimer += Time.deltaTime;
                    yield return null;
                }

                // The loop's last sample can fall short of 1, so the end pose is applied
                // explicitly.
                UpdatePosAndColor(1f);
            }
            else
            {
                SetBuildOut();
                while (_animTimer <= _totalAnimTime)
                {
                    _animFloat = _animTimer / _totalAnimTime;
                    UpdatePosAndColor(_animFloat);
                    _animTimer += Time.deltaTime;
                    yield return null;
                }

                UpdatePosAndColor(1f);
            }

            _busy = false;
        }

        private void SetBuildIn()
        {
            _startPos = _initPos + _buildInStartOffset;
            _endPos = _initPos + _buildInEndOffset;
            _startColor = _invisibleColor;
            _endColor = _visibleColor;
            _easing = _buildInEasing;
        }

        private void SetBuildOut()
        {
            _startPos = _initPos + _buildOutStartOffset;
            _endPos = _initPos + _buildOutEndOffset;
            _startColor = _visibleColor;
            _endColor = _invisibleColor;
            _easing = _buildOutEasing;
        }

        private void UpdatePosAndColor(float timer)
        {
            // One eased value drives both position and color. Lerp clamps it to 0..1, so a curve
            // that overshoots holds at the end pose instead of passing it.
            _textElement.rectTransform.anchoredPosition = Vector2.Lerp(
                _startPos, 
                _endPos, 
                _easing.Evaluate(timer));

            _textElement.color = Color.Lerp(
                _startColor, 
                _endColor, 
                _easing.Evaluate(timer));
        }
    }
}
