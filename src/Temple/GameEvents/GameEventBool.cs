/*
 * Event asset with a bool payload, created from the asset menu.
 */
using UnityEngine;

namespace Temple.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - Bool")]
    public class GameEventBool : GameEventGeneric<bool>
    {
    }
}
