/*
 * Manages the inside-cave phase. On entry it announces the player's arrival locally and, in
 * multiplayer, to the server. It then counts first-time glyph unlocks until six have occurred, at
 * which point it spawns Solrivex once. The stop event is subscribed for the whole lifetime from
 * initialization to disposal, and it moves the game to Universe1Phase. The glyph and debug-skip
 * handlers are subscribed only between EnterPhase and ExitPhase.
 */
using ExtensionMethods;
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.GameElements.Glyphs;
using Evritro.Networking;
using Evritro.UI;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    public class InsideCavePhase : MonoBehaviour, IGamePhase
    {
        [Header("Listen to Events")] [SerializeField]
        private GameEventGlyphSetup _onGlyphUnlocked;

        [SerializeField] private GameEvent _onStopPhase;

        [SerializeField] [Header("Raise Events")]
        private GameEvent _playerEnteredCave;
        [SerializeField] private GameEvent _spawnSolrivex;

        [SerializeField] [Header("Debug")] private GameEvent _debugSkipClicked;
        [SerializeField] private GameEvent _requestTransitionToUniverse1;

        private ARSceneSetup _arSceneSetup;
        private GamePhaseManager _gamePhaseManager;

        /// <summary>
        /// Counts glyphs unlocked for the first time. It is never reset, so re-entering the phase
        /// continues from the earlier total.
        /// </summary>
        private int _numberOfGlyphsUnlocked;
        private Coroutine _nextPhaseWaitRoutine;
        private bool _solrivexUnlocked;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _gamePhaseManager = context;
            gameObject.SetActive(false);
            _arSceneSetup = arSceneSetup;
            
            // This subscription stays active even while another phase is current, so a raised stop
            // event always requests the transition to Universe1Phase.
            _onStopPhase.AddAction(this, OnTransitionToUniverse1);
        }

        /// <summary>
        /// Unity calls this on destruction, so the handlers bound to this component are removed
        /// even if DisposePhase was never called.
        /// </summary>
        void OnDestroy()
        {
            DisposePhase();
        }

        public void DisposePhase()
        {
            _onGlyphUnlocked.RemoveAction(this, OnGlyphUnlocked);
            _onStopPhase.RemoveAction(this, OnTransitionToUniverse1);
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
        }

        public void EnterPhase(GamePhaseManager context)
        {
            _debugSkipClicked.AddAction(this, OnDebugButtonClicked);
            _onGlyphUnlocked.AddAction(this, OnGlyphUnlocked, false);
            _playerEnteredCave.Raise(this);
            RemoteRaiseEnteredCave();
        }

        private void RemoteRaiseEnteredCave()
        {
            // In single player the local _playerEnteredCave event is the only notification.
            if (!EvritroNetworkManager.MultiPlayerActive)
            {
                return;
            }

            EvritroNetworkManager.Instance.LocalPlayer.CallCmdEnteredCave();
        }

        public void ExitPhase(GamePhaseManager context)
        {
            _onGlyphUnlocked.RemoveAction(this, OnGlyphUnlocked);
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
        }
        
        private void OnTransitionToUniverse1(Object sender)
        {
            _gamePhaseManager.TransitionTo<Universe1Phase>();
        }

        private void OnGlyphUnlocked(Object sender, GlyphSetup glyph)
        {
            // Repeat unlocks of an already unlocked glyph are ignored.
            if (!glyph.IsFirstUnlock)
            {
                return;
            }

            _numberOfGlyphsUnlocked++;

            // Example: the sixth first-time unlock raises the count to 6, which removes this
            // handler and spawns Solrivex. The first five unlocks only increment the count.
            if (_numberOfGlyphsUnlocked != 6)
            {
                return;
            }

            _onGlyphUnlocked.RemoveAction(this, OnGlyphUnlocked);

            UnlockSolrivex();
        }

        private void UnlockSolrivex()
        {
            // Guards against spawning Solrivex more than once per component instance.
            if (_solrivexUnlocked)
            {
                return;
            }

            _solrivexUnlocked = true;
            _spawnSolrivex.Raise(this);
        }

        public void OnDebugButtonClicked(Object sender)
        {
            // Unsubscribing before raising makes the skip request fire at most once per
            // EnterPhase.
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
            _requestTransitionToUniverse1.Raise(this);
        }
    }
}
