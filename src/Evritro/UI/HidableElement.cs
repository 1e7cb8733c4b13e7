using DG.Tweening;
using UnityEngine;

namespace Evritro.UI
{
    /// <summary>
    /// A panel that fades in and out on its own CanvasGroup and is deactivated once hidden.
    /// Showing a shown element or hiding a hidden one changes nothing, so both may be called every
    /// frame.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class HidableElement : MonoBehaviour
    {
        [SerializeField] private float _fadeDuration = 0.25f;

        private CanvasGroup _canvasGroup;
        private Tween _fade;
        private bool _hiding;

        private CanvasGroup Group => _canvasGroup ? _canvasGroup : _canvasGroup = GetComponent<CanvasGroup>();

        /// <summary>
        /// Fades in from where it is, or appears at once when immediately is true. It takes input
        /// once fully shown.
        /// </summary>
        public void Show(bool immediately)
        {
            if (gameObject.activeSelf && !_hiding)
            {
                return;
            }

            _fade.Kill();
            if (!gameObject.activeSelf)
            {
                Group.alpha = 0f;
            }

            _hiding = false;
            gameObject.SetActive(true);

            if (immediately)
            {
                Group.alpha = 1f;
                Group.interactable = true;
                return;
            }

            _fade = Group.DOFade(1f, _fadeDuration).OnComplete(() => Group.interactable = true);
        }

        public void Hide()
        {
            if (!gameObject.activeSelf || _hiding)
            {
                return;
            }

            // Input is cut before the fade, so a leaving panel cannot be tapped.
            _hiding = true;
            _fade.Kill();
            Group.interactable = false;
            _fade = Group.DOFade(0f, _fadeDuration).OnComplete(() =>
            {
                _hiding = false;
                gameObject.SetActive(false);
            });
        }

        public void HideImmediately()
        {
            _fade.Kill();
            _hiding = false;
            Group.alpha = 0f;
            Group.interactable = false;
            gameObject.SetActive(false);
        }

        public void SetHidden(bool hidden)
        {
            if (hidden)
            {
                Hide();
            }
            else
            {
                Show(false);
            }
        }
    }
}
