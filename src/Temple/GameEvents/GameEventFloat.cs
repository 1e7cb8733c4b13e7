/*
 * Event asset with a float payload, created from the asset menu.
 */
using UnityEngine;

namespace Temple.GameEvents
{
    [CreateAssetMenu(menuName = "Events/GameEvent - Float")]
    public class GameEventFloat : GameEventGeneric<float>
    {
    }
}
