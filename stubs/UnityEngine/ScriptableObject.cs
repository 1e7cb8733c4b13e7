// Stand-in for the Unity engine's ScriptableObject and StateMachineBehaviour base.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Register();
            return so;
        }

        internal void Register()
        {
            World.ScriptableObjects.Add(this);
            World.Send(this, "Awake");
            World.Send(this, "OnEnable");
        }
    }
}
