/*
 * Closes GameEventGeneric over string and lists it in the Events asset-creation menu.
 */
using UnityEngine;

namespace Temple.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - String")]
    public class GameEventString : GameEventGeneric<string>
    {
    }
}
