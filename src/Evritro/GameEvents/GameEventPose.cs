/*
 * Game event type carrying a Pose value, creatable from the Events asset menu.
 */
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - Pose")]
    public class GameEventPose : GameEventGeneric<Pose>
    {
    }
}
