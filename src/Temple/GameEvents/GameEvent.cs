using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Temple.GameEvents
{
    /// <summary>
    /// Event asset without a payload. Raise calls every action at once, over a copy of the list,
    /// so actions may add or remove actions while it runs.
    /// </summary>
    [CreateAssetMenu(menuName = "Events/GameEvent")]
    public class GameEvent : ScriptableObject
    {
        private readonly List<(Object owner, Action<Object> action)> _actions = new List<(Object, Action<Object>)>();

        public void AddAction(Object owner, Action<Object> action)
        {
            if (!_actions.Contains((owner, action)))
                _actions.Add((owner, action));
        }

        public void RemoveAction(Object owner, Action<Object> action)
        {
            _actions.Remove((owner, action));
        }

        public void Raise(Object sender)
        {
            foreach (var entry in _actions.ToArray())
                entry.action(sender);
        }
    }
}
