/*
 * Drives the in-game HUD once a session is running. EnterState fades the root canvas in,
 * subscribes handlers to four game events and shows the enter-portal panel, which is hidden again
 * when the player enters a dimension. Entering the cave starts a ten-second coroutine that then
 * shows the find-glyph panel and hides the info button. A glyph unlock or a request to universe 1
 * cancels that coroutine and restores the info button. The handle in _glyphCoroutine is the shared
 * state that lets StopGlyphCheck cancel only a check that is still pending.
 */
using Evritro.Analytics;
using Evritro.GameElements.Glyphs;
using Evritro.GameEvents;
using Evritro.Networking;
using Evritro.UI;
using System.Collections;
using Temple.GameEvents;
using UnityEngine;
using VelviBex.UI;

namespace Evritro.UI.States
{
    public class PlayState : UIState
    {
        [SerializeField]
        private CanvasGroup _rootCanvas = null;
        [SerializeField]
        private MenuScreen _menu = null;
        [SerializeField]
        private MenuScreen _creditsMenu = null;
        [SerializeField]
        private HidableElement _enterPortalPanel = null;
        [SerializeField]
        private HidableElement _findGlyphPanel = null;
        [SerializeField]
        private GameObject _infoButton = null;
        [SerializeField]
        private GameObject _repositionButton = null;

        [Header("Listen to Events")]
        [SerializeField]
        private GameEventBool _onswitchDimensionPhase = null;

        [SerializeField]
        private GameEvent _onCaveEntered = null;
        [SerializeField]
        private GameEventGlyphSetup _onGlyphyUnlocked = null;

        [SerializeField]
        private GameEvent _onRequestToUniverse1 = null;

        /// <summary>
        /// Holds the pending glyph-check coroutine; it is null when none is waiting, which
        /// StopGlyphCheck relies on.
        /// </summary>
        private Coroutine _glyphCoroutine = null;

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);

            _onswitchDimensionPhase.AddAction(this, OnPlayerSwitchedDimension);
            _onCaveEntered.AddAction(this, OnCaveEntered);
            _onGlyphyUnlocked.AddAction(this, OnGlyphUnlocked);
            _onRequestToUniverse1.AddAction(this, OnRequestToUniverse1);
            // Unity null check: the portal panel is optional, and every use of it in this class is
            // guarded the same way.
            if (_enterPortalPanel)
            {
                _enterPortalPanel.Show(true);
            }

            // Reposition is offered only in single player; when MultiPlayerActive is true the
            // button is hidden.
            _repositionButton.SetActive(!EvritroNetworkManager.MultiPlayerActive);
        }

        private void OnRequestToUniverse1(Object sender)
        {
            GoBacktoPlaystate();
            StopGlyphCheck();
        }

        private void OnGlyphUnlocked(Object sender, GlyphSetup glyphSetup)
        {
            StopGlyphCheck();

            GoBacktoPlaystate();

            // Unsubscribing after the first unlock means later unlocks no longer reset the glyph
            // panel or the info button until EnterState adds the handler again.
            _onGlyphyUnlocked.RemoveAction(this, OnGlyphUnlocked);
        }

        private void OnCaveEntered(Object sender)
        {
            _glyphCoroutine = StartCoroutine(GlyphCheckRoutine());
        }

        public override void ExitState(UIStateMachine context)
        {
            UIAnimations.HideUp(_rootCanvas);

            if (_enterPortalPanel)
            {
                _enterPortalPanel.HideImmediately();
            }
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void ShowMenu()
        {
            _menu.ShowPreMenu();
        }

        public void ShowShareMenu()
        {
            _menu.ShowPreMenu();
        }

        public void ShowCreditsMenu()
        {
            _creditsMenu.ShowPreMenu();
        }

        private void OnPlayerSwitchedDimension(Object sender, bool insideDimension)
        {
            // Leaving a dimension (false) leaves the portal panel as it is; only entering one
            // hides it.
            if (!insideDimension)
            {
                return;
            }

            if (_enterPortalPanel)
            {
                _enterPortalPanel.Hide();
            }
        }

        /// <summary>
        /// Removes all four subscriptions made in EnterState so no event calls back into a
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            _onswitchDimensionPhase.RemoveAction(this, OnPlayerSwitchedDimension);
            _onCaveEntered.RemoveAction(this, OnCaveEntered);
            _onGlyphyUnlocked.RemoveAction(this, OnGlyphUnlocked);
            _onRequestToUniverse1.RemoveAction(this, OnRequestToUniverse1);
        }

        private IEnumerator GlyphCheckRoutine()
        {
            // Example: the cave is entered at t = 0 and no glyph is unlocked by t = 10 s, so the
            // find-glyph panel appears; an unlock at t = 4 s stops the routine before it gets
            // here.
            yield return new WaitForSeconds(10f);

            ShowFindGlyph();

            Debug.LogFormat("<color=magenta>Look at Glyphs</color>");

            // Clearing the handle once the routine finishes turns a later StopGlyphCheck into a
            // no-op instead of stopping a finished coroutine.
            _glyphCoroutine = null;
        }

        private void StopGlyphCheck()
        {
            if (_glyphCoroutine == null)
            {
                return;
            }

            StopCoroutine(_glyphCoroutine);
            _glyphCoroutine = null;
        }

        public void ShowFindGlyph()
        {
            _findGlyphPanel.Show(true);
            // The info button stays hidden while the find-glyph hint is up; GoBacktoPlaystate
            // shows it again.
            _infoButton.SetActive(false);
        }

        public void GoBacktoPlaystate()
        {
            _findGlyphPanel.HideImmediately();
            _infoButton.SetActive(true);
        }
    }
}
