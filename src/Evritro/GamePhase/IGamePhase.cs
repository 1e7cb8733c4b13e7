using Evritro.AR;

namespace Evritro.GamePhase
{
    /// <summary>
    /// A step of the game that GamePhaseManager initializes once, enters, exits and disposes.
    /// </summary>
    public interface IGamePhase
    {
        void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup);
        void EnterPhase(GamePhaseManager context);
        void ExitPhase(GamePhaseManager context);
        void DisposePhase();
    }
}
