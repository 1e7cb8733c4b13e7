/*
 * Closes GameEventGeneric over Transform and lists it in the Events asset-creation menu.
 */
using UnityEngine;

namespace Temple.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - Transform")]
    public class GameEventTransform : GameEventGeneric<UnityEngine.Transform>
    {
    }
}
