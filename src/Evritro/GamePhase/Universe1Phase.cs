using Evritro.AR;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    /// <summary>
    /// Leaves the cave for the first universe, and shows the second one when the wormhole warps.
    /// </summary>
    public class Universe1Phase : MonoBehaviour, IGamePhase
    {
        [Header("Listen to Events")] [SerializeField]
        private GameEvent _onTransitionToUniverse2;

        [SerializeField] [Header("Raise Events")]
        private GameEvent _transitionToUniverse1;

        private ARSceneSetup _arSceneSetup;
        private bool _universe1Shown;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _arSceneSetup = arSceneSetup;
            gameObject.SetActive(false);
        }

        public void DisposePhase()
        {
            _onTransitionToUniverse2.RemoveAction(this, OnTransitionToUniverse2);
        }

        public void EnterPhase(GamePhaseManager context)
        {
            gameObject.SetActive(true);
            _onTransitionToUniverse2.AddAction(this, OnTransitionToUniverse2);

            // A second transition request enters this phase again; the universe is shown once.
            if (_universe1Shown)
            {
                return;
            }

            _universe1Shown = true;
            _transitionToUniverse1.Raise(this);
            _arSceneSetup.Universe1Environment.Show();
        }

        public void ExitPhase(GamePhaseManager context)
        {
            gameObject.SetActive(false);
            _onTransitionToUniverse2.RemoveAction(this, OnTransitionToUniverse2);
        }

        /// <summary>
        /// Runs at the warp, before the wormhole completes, which Universe2 waits for.
        /// </summary>
        private void OnTransitionToUniverse2(Object sender)
        {
            _onTransitionToUniverse2.RemoveAction(this, OnTransitionToUniverse2);
            _arSceneSetup.Universe2Environment.Show();
        }
    }
}
