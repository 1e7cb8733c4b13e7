/*
 * Game event type carrying a MultiplayerState value, creatable as an asset from the Events menu.
 */
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - MultiPlayerState")]
    public class GameEventMultiPlayerState : GameEventGeneric<MultiplayerState>
    {
    }
}
