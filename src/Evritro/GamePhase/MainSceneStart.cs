using System.Collections;
using Evritro.AR;
using Evritro.Environment;
using Evritro.Onboarding;
using UnityEngine;

namespace Evritro.GamePhase
{
    /// <summary>
    /// The main scene's start. It sets up the scene registry and the AR session before any
    /// environment starts, then runs the game phases, which are its children, from the intro.
    /// </summary>
    public class MainSceneStart : MonoBehaviour
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private ARManager _arManager;
        [SerializeField] private DimensionSetup _dimensionSetup;
        [SerializeField] private OuterCavePortal _outerCavePortal;
        [SerializeField] private InnerCavePortal _innerCavePortal;

        private GamePhaseManager _gamePhaseManager;

        private void Awake()
        {
            // The environments register with the setup in their Start, so it is initialized here.
            _arSceneSetup.Initialize(_arManager, _dimensionSetup, _outerCavePortal, _innerCavePortal);
            _arManager.StartArSession();

            // Each phase deactivates itself when initialized, so inactive phases are gathered too.
            _gamePhaseManager = new GamePhaseManager(GetComponentsInChildren<IGamePhase>(true), _arSceneSetup);
        }

        private IEnumerator Start()
        {
            // One frame later every Start has run, the screen state machine's too, so the intro
            // finds its screens initialized.
            yield return null;
            _gamePhaseManager.TransitionTo<IntroPhase>();
        }

        private void OnDestroy()
        {
            _gamePhaseManager.DisposePhases();
        }
    }
}
