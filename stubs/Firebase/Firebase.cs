// Stand-in for Firebase (Firebase, Firebase.Analytics): the dependency check answers the host's
// setting (default: available) and every analytics event is written to the log with its parameters.
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        private static FirebaseApp s_DefaultInstance;

        public static FirebaseApp DefaultInstance => s_DefaultInstance ?? (s_DefaultInstance = new FirebaseApp());

        /// <summary>The host's setting: what the dependency check answers.</summary>
        public static DependencyStatus DependencyStatusOnDevice { get; set; } = DependencyStatus.Available;

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatusOnDevice);
    }
}

namespace Firebase.Analytics
{
    public sealed class Parameter
    {
        private readonly string m_Name;
        private readonly object m_Value;

        public Parameter(string parameterName, string parameterValue) { m_Name = parameterName; m_Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { m_Name = parameterName; m_Value = parameterValue; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}={1}", m_Name, m_Value);
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters) =>
            Debug.Write("Analytics", name + (parameters.Length > 0 ? " " + string.Join<Parameter>(", ", parameters) : ""));
    }
}
