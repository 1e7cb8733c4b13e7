/*
 * Holds every phase keyed by its concrete runtime type and keeps at most one of them current.
 * TransitionTo exits the old phase before entering the new one. DisposePhases exits the current
 * phase, disposes all phases and empties the table.
 */
using System;
using System.Collections.Generic;
using Evritro.AR;

namespace Evritro.GamePhase
{
    public class GamePhaseManager
    {
        private IGamePhase _currentPhase;

        private readonly Dictionary<Type, IGamePhase> _phaseTable = new Dictionary<Type, IGamePhase>();

        public GamePhaseManager(IEnumerable<IGamePhase> gamePhases, ARSceneSetup arSceneSetup)
        {
            foreach (IGamePhase phase in gamePhases)
            {
                // Dictionary.Add throws on a duplicate type, so two phases of the same class
                // cannot be registered.
                _phaseTable.Add(phase.GetType(), phase);
                phase.InitializePhase(this, arSceneSetup);
            }
        }

        /// <summary>
        /// Lookup is by the exact type T, so naming a base type or interface throws even if a
        /// derived phase is registered.
        /// </summary>
        public void TransitionTo<T>() where T : IGamePhase
        {
            Type type = typeof(T);

            if (!_phaseTable.TryGetValue(type, out IGamePhase newPhase))
            {
                throw new Exception($"Not defined in phase table: {type}");
            }
            
            // On the first transition no phase is current, so only EnterPhase runs.
            _currentPhase?.ExitPhase(this);
            _currentPhase = newPhase;
            newPhase.EnterPhase(this);
        }

        public void DisposePhases()
        {
            _currentPhase?.ExitPhase(this);

            foreach (IGamePhase phase in _phaseTable.Values)
            {
                phase?.DisposePhase();
            }
            
            _phaseTable.Clear();
        }
    }
}
