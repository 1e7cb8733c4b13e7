// Stand-in for the Unity engine's Android Java bridge (AndroidJavaObject, AndroidJavaClass): a
// plain object model. Setters and putExtra keep their values, getters return the same child object
// each time, acquire/release hold a lock until released, and they and startActivity are written to the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, AndroidJavaObject> Statics = new Dictionary<string, AndroidJavaObject>();
        private readonly string m_ClassName;
        private readonly object[] m_Args;
        private readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
            m_Args = args ?? new object[0];
        }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Invoke(methodName, args) is T result ? result : default;
        public T Get<T>(string fieldName) => m_Fields.TryGetValue(fieldName, out var value) && value is T result ? result : default;
        /// <summary>
        /// Does nothing here; the real Dispose frees the JNI reference to the Java object.
        /// </summary>
        public void Dispose() { }

        private object Invoke(string method, object[] args)
        {
            args = args ?? new object[0];
            string key = method + "(" + string.Join(", ", args) + ")";
            switch (method)
            {
                case "acquire":
                case "release": m_Fields["Held"] = method == "acquire"; Debug.Write("Android", $"{method} {this}"); return null;
                case "startActivity": Debug.Write("Android", $"startActivity {string.Join(", ", args)}"); return null;
            }
            if ((method.StartsWith("set") || method.StartsWith("put")) && args.Length > 0)
            {
                m_Fields[args.Length == 1 ? method.Substring(3) : args[0].ToString()] = args[args.Length - 1];
                return this;
            }
            if (method.StartsWith("is")) return m_Fields.TryGetValue(method.Substring(2), out var flag) ? flag : false;
            if (method.StartsWith("get"))
                return m_Fields.TryGetValue(key, out var child) ? child : m_Fields[key] = new AndroidJavaObject(key);
            return new AndroidJavaObject(method, args);
        }

        /// <summary>A static member of this class: constants read as their qualified name, objects stay the same one.</summary>
        internal T GetStaticField<T>(string fieldName)
        {
            string key = m_ClassName + "." + fieldName;
            if (key is T name) return name;
            if (!Statics.TryGetValue(key, out var obj)) Statics[key] = obj = new AndroidJavaObject(key);
            return obj is T result ? result : default;
        }

        public override string ToString()
        {
            var values = m_Fields.Where(f => !(f.Value is AndroidJavaObject)).Select(f => f.Key + "=" + f.Value).ToList();
            return m_ClassName + (m_Args.Length > 0 ? "(" + string.Join(", ", m_Args) + ")" : "") + (values.Count > 0 ? " {" + string.Join(", ", values) + "}" : "");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) => GetStaticField<T>(fieldName);
        /// <summary>
        /// Goes through the same Invoke as instance calls, so it reads and writes this object's own
        /// fields; the real one calls the Java class's static method.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args) => Call<T>(methodName, args);
    }
}
