using DG.Tweening;
using UnityEngine;

namespace VelviBex.UI
{
    /// <summary>
    /// The menu overlay. It opens at its first step, the pre-menu, which fades in and takes input
    /// once shown.
    /// </summary>
    public class MenuScreen : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _preMenu;
        [SerializeField] private float _fadeDuration = 0.25f;

        public void ShowPreMenu()
        {
            gameObject.SetActive(true);
            _preMenu.gameObject.SetActive(true);
            _preMenu.interactable = false;
            _preMenu.alpha = 0f;
            _preMenu.DOFade(1f, _fadeDuration).OnComplete(() => _preMenu.interactable = true);
        }
    }
}
