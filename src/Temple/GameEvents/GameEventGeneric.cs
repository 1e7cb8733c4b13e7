using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Temple.GameEvents
{
    /// <summary>
    /// Event asset with a payload. It keeps the last raised value and sender, which a new action
    /// can be called with at once when it is added.
    /// </summary>
    public abstract class GameEventGeneric<T> : ScriptableObject
    {
        private readonly List<(Object owner, Action<Object, T> action)> _actions = new List<(Object, Action<Object, T>)>();
        private bool _raised;
        private Object _lastSender;
        private T _lastValue;

        public void AddAction(Object owner, Action<Object, T> action, bool invokeWithLastValue = false)
        {
            if (!_actions.Contains((owner, action)))
                _actions.Add((owner, action));

            if (invokeWithLastValue && _raised)
                action(_lastSender, _lastValue);
        }

        public void RemoveAction(Object owner, Action<Object, T> action)
        {
            _actions.Remove((owner, action));
        }

        public void Raise(Object sender, T value)
        {
            _raised = true;
            _lastSender = sender;
            _lastValue = value;

            foreach (var entry in _actions.ToArray())
                entry.action(sender, value);
        }
    }
}
