/*
 * Plays a sprite sequence on the sibling Image by swapping its sprite every _frameTime seconds in
 * a coroutine. The image stays hidden until playback starts and is hidden again by Stop. Enabling
 * the component auto-plays it when _autoPlay is set, and disabling it stops playback.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Temple.UI
{
    [RequireComponent(typeof(Image))]
    public class ImageAnimator : MonoBehaviour
    {
        [SerializeField] private Sprite[] _sprites;
        [SerializeField] private bool _autoPlay = true;
        [SerializeField] private float _frameTime = 0.05f;

        private Image _image;
        private Coroutine _animationRoutine;

        private void Awake()
        {
            GetImage().enabled = false;
        }

        private void OnEnable()
        {
            if (_autoPlay)
                Play();
        }
        
        private void OnDisable()
        {
            Stop();
        }

        private IEnumerator AnimationRoutine()
        {
            GetImage().enabled = true;

            int spriteIndex = 0;
            // Loops until the Image component is destroyed or the coroutine is stopped.
            while (_image)
            {
                // The index wraps with modulo; with 3 sprites, frames 0 to 5 show sprites 0, 1, 2,
                // 0, 1, 2.
                Sprite newFrame = _sprites[spriteIndex % _sprites.Length];
                if (newFrame)
                {
                    _image.enabled = true;
                    _image.sprite = newFrame;
                }
                else
                {
                    // A null entry hides the image for that frame, giving a blank frame.
                    _image.enabled = false;
                }

                spriteIndex++;
                yield return new WaitForSeconds(_frameTime);
            }
        }

        private void OnDestroy()
        {
            if (_animationRoutine == null)
                return;

            StopCoroutine(_animationRoutine);
            _animationRoutine = null;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public void Play()
        {
            // Guards against running two routines at once; the handle is cleared only by Stop or
            // OnDestroy.
            if (_animationRoutine != null)
                return;

            _animationRoutine = StartCoroutine(AnimationRoutine());
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public void Stop()
        {
            if (_animationRoutine == null)
                return;

            StopCoroutine(_animationRoutine);
            _animationRoutine = null;
            GetImage().enabled = false;
        }

        private Image GetImage()
        {
            if (_image)
                return _image;

            _image = GetComponent<Image>();
            return _image;
        }
    }
}
