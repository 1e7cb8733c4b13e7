/*
 * Sends Firebase Analytics events once Firebase reports its dependencies available, and times AR
 * sessions. Start begins an async dependency check; until it succeeds, events are only written to
 * the Unity log. The AR timer records Time.time on start, and on stop sends the elapsed seconds as
 * a TIMESPENT_IN_AR event.
 */
using System;
using System.Globalization;
using Firebase;
using Firebase.Analytics;
using UnityEngine;

namespace Evritro.Analytics
{
    public class FireBaseManager : MonoSingleton<FireBaseManager>
    {
        private static FireBaseManager _instance;
        /// <summary>
        /// Becomes true only after the dependency check returns Available; every event call depends
        /// on it.
        /// </summary>
        private bool _fireBaseReady;
        private FirebaseApp _firebaseApp;

        // Start is called before the first frame update
        private void Start()
        {
            // The continuation may run off the main thread, and events sent before it completes
            // are only logged.
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                var dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    _fireBaseReady = true;
                    _firebaseApp = FirebaseApp.DefaultInstance;
                }
                else
                {
                    Debug.LogError(
                        $"Could not resolve all Firebase dependencies: {dependencyStatus}");
                }
            });
        }
        
        public void TriggerEvent(string eventName)
        {
            if (_fireBaseReady)
            {
                double latitude = 0;
                double longitude = 0;
                if (Input.location.isEnabledByUser)
                {
                    latitude = Input.location.lastData.latitude;
                    longitude = Input.location.lastData.longitude;
                }

                // Each event carries the current local time in invariant culture and the device's
                // system language.
                FirebaseAnalytics.LogEvent(eventName, new Parameter("Time_of_event", DateTime.Now.ToString(CultureInfo.InvariantCulture)),new Parameter("Telephone_Language", Application.systemLanguage.ToString()));
                Debug.Log($"Event: {eventName}");
            }
            else
            {
                Debug.Log($"Tried to Log an Event :{eventName}");
            }
        }
        
        public void TriggerTimeSpent(string eventName, double timeSpent)
        {
            if (_fireBaseReady)
            {
                double latitude = 0;
                double longitude = 0;
                if (Input.location.isEnabledByUser)
                {
                    latitude = Input.location.lastData.latitude;
                    longitude = Input.location.lastData.longitude;
                }
                
                // Same as TriggerEvent, plus the elapsed seconds as a Time_Spent parameter.
                FirebaseAnalytics.LogEvent(eventName, new Parameter("Time_of_event", DateTime.Now.ToString(CultureInfo.InvariantCulture)),new Parameter("Telephone_Language", Application.systemLanguage.ToString()),new Parameter("Time_Spent", timeSpent));
                Debug.Log($"Event: {eventName}");
            }
            else
            {
                Debug.Log($"Tried to Log an Event :{eventName}");
            }
        }

        private float _ARtimerStart;
        private bool _timerActive = false;

        /// <summary>
        /// Calling again while running restarts the timer from the current time.
        /// </summary>
        public void StartARTimer()
        {
            _ARtimerStart = Time.time;
            _timerActive = true;
        }

        public void StopARTimerAndSendEvent()
        {
            // Stopping without a matching start sends nothing and only warns.
            if (!_timerActive)
            {
                Debug.LogWarning($"AR play timer not active. Skipping Firebase events");
                return;
            }
            // For example, a start at 12.0 and a stop at 42.5 send 30.5 seconds.
            var _timePlayed = Time.time - _ARtimerStart;
            // Cleared before sending, so a second stop without a new start is skipped.
            _timerActive = false;
            TriggerTimeSpent("TIMESPENT_IN_AR", _timePlayed);
            Debug.Log($"Total secs played : {_timePlayed}");
        }
    }
}
