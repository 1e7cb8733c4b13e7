/*
 * Shared DOTween fade-and-slide animations, each lasting 0.25 seconds, that the UI states apply to
 * their root CanvasGroup. Show fades the group in and re-enables input when the fade ends.
 * HideDown and HideUp fade it out while sliding it 200 units down or up, then deactivate the
 * object when the fade completes.
 */
using DG.Tweening;
using UnityEngine;
using VelviBex.UI;

namespace Evritro.UI
{
    public static class UIAnimations
    {
        public static void Show(CanvasGroup rootCanvas)
        {
            // A hide still running is killed, so its callback cannot deactivate the panel shown
            // again and its slide cannot move it off.
            rootCanvas.DOKill();
            rootCanvas.transform.DOKill();
            rootCanvas.gameObject.SetActive(true);

            // Alpha is reset to 0 so the fade always starts from invisible, even when Show
            // interrupts a half-finished hide.
            rootCanvas.alpha = 0f;
            rootCanvas.DOFade(1f, 0.25f).OnComplete(() =>
            {
                rootCanvas.interactable = true;
            });

            // Snaps back to the origin, because a hide slid the panel to y = 200 or y = -200.
            rootCanvas.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        }

        public static void HideDown(CanvasGroup rootCanvas)
        {
            // Input is cut at the start so the fading panel cannot be tapped; Show restores input
            // only after its own fade ends.
            rootCanvas.interactable = false;
            rootCanvas.DOFade(0f, 0.25f).OnComplete(() =>
            {
                rootCanvas.gameObject.SetActive(false);
            });

            rootCanvas.transform.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, -200f), 0.25f).SetEase(Ease.OutCubic);
        }

        public static void HideUp(CanvasGroup rootCanvas)
        {
            rootCanvas.interactable = false;
            rootCanvas.DOFade(0f, 0.25f).OnComplete(() =>
            {
                rootCanvas.gameObject.SetActive(false);
            });

            rootCanvas.transform.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, 200f), 0.25f).SetEase(Ease.OutCubic);
        }
    }
}
