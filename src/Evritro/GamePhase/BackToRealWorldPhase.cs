/*
 * Runs the final phase, which fades its UI panel out and swaps the cave scenery for the credits
 * environment. It is driven by the _onStart event rather than by EnterPhase or ExitPhase, which
 * are empty. InitializePhase subscribes the handler and hides the object, and DisposePhase
 * unsubscribes it.
 */
using DG.Tweening;
using Evritro.AR;
using UnityEngine;

namespace Evritro.GamePhase
{
    public class BackToRealWorldPhase : MonoBehaviour, IGamePhase
    {
        [Header("Listen to Events")] [SerializeField]
        private Temple.GameEvents.GameEvent _onStart;


        [Header("Setup")] [SerializeField] private GameObject _uiPanel;

        private ARSceneSetup _arSceneSetup;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _arSceneSetup = arSceneSetup;
            _onStart.AddAction(this, OnStartPhase);

            HideView();
            gameObject.SetActive(false);
        }

        public void DisposePhase()
        {
            _onStart.RemoveAction(this, OnStartPhase);
        }

        public void EnterPhase(GamePhaseManager context)
        {
        }

        public void ExitPhase(GamePhaseManager context)
        {
        }

        private void OnStartPhase(Object sender)
        {
            // The object is activated first because InitializePhase left it inactive.
            gameObject.SetActive(true);
            ShowView();

            CanvasGroup canvasGroup = _uiPanel.GetComponent<CanvasGroup>();

            // The panel must carry a CanvasGroup. Its alpha fades to 0 over one second, and then
            // the panel is deactivated.
            canvasGroup.DOFade(0, 1)
                .OnComplete(HideView);

            // The cave platform and portal are removed in the same call that starts the fade, so
            // the scenery change does not wait for the UI to disappear.
            _arSceneSetup.CavePlatform.Disappear();
            _arSceneSetup.CavePortal.SetActive(false, true);
            _arSceneSetup.CreditsEnvironment.Show();
        }
        
        private void HideView()
        {
            _uiPanel.SetActive(false);
        }

        private void ShowView()
        {
            _uiPanel.SetActive(true);
        }
    }
}
