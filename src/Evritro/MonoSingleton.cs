using UnityEngine;

namespace Evritro
{
    /// <summary>
    /// One live instance per type, found in the loaded scenes on first use and never created.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (!_instance)
                    _instance = FindObjectOfType<T>();
                return _instance;
            }
        }

        public static bool IsSingletonAvailable => Instance;

        protected void TouchInstance()
        {
            _instance = (T) this;
        }

        public virtual void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }
    }
}
