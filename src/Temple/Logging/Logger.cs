/*
 * Sends error messages straight to Unity's Debug.LogError, adding nothing to them.
 */
using UnityEngine;

namespace Temple.Logging
{
    public static class Logger
    {
        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
