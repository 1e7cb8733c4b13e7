/*
 * Closes GameEventGeneric over int and lists it in the Events asset-creation menu.
 */
using UnityEngine;

namespace Temple.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - Int")]
    public class GameEventInt : GameEventGeneric<int>
    {
    }
}
