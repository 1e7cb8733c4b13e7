/*
 * Keeps an Android Wi-Fi multicast lock held outside the Editor by re-acquiring it on a coroutine
 * every _acquireInterval seconds. StartAcquiringLocks sets the active flag and starts the routine.
 * The routine creates a lock through JNI, stores it in _multicastLock, and loops until the flag
 * clears or a newer routine replaces that field, then releases its own lock. While the flag stays
 * set, OnEnable restarts the routine and OnDisable releases the current lock. The static helpers
 * wrap the Java calls and log exceptions instead of throwing them.
 */
using UnityEngine;
using System.Collections;

namespace Evritro.Networking
{
	public class MultiCastLock : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("A new lock needs to be acquired repeatedly because Android releases it after a short while.")]
		private float _acquireInterval = 1;
		[SerializeField]
		private bool _autoStart = true;

		/// <summary>
		/// True from StartAcquiringLocks until StopAcquiringLocks; routines loop only while it is
		/// set, and the enable and disable handlers check it.
		/// </summary>
		private bool _acquiringActive;
		private AndroidJavaObject _multicastLock;

		// Use this for initialization
		private void Start()
		{
			if (_autoStart)
			{
				StartAcquiringLocks();
			}
		}

		private void OnEnable()
		{
			// Deactivation stopped the routine, so it starts again while acquiring stays active.
			if (_acquiringActive)
			{
				StartCoroutine(AcquireMultiCastPeriodicallyRoutine());
			}
		}

		/// <summary>
		/// Deactivation and destruction stop the routine before its release, so the lock it holds
		/// is released here.
		/// </summary>
		private void OnDisable()
		{
			if (_acquiringActive)
			{
				ReleaseMultiCastLock(_multicastLock);
			}
		}

		public void StartAcquiringLocks()
		{
			if (Application.isEditor)
			{
				return;
			}

			if (_acquiringActive)
			{
				return;
			}

			_acquiringActive = true;

			StartCoroutine(AcquireMultiCastPeriodicallyRoutine());
		}


		/// <summary>
		/// Only clears the flag. The running routine sees it when it next wakes, up to
		/// _acquireInterval seconds later, and then releases its lock.
		/// </summary>
		public void StopAcquiringLocks()
		{
			_acquiringActive = false;
		}

		private IEnumerator AcquireMultiCastPeriodicallyRoutine()
		{
			var waitForSeconds = new WaitForSeconds(_acquireInterval);

			// A routine started later replaces the lock, and this one then ends with its own.
			var multicastLock = _multicastLock = CreateMultiCastLock("unityMulticast");

			while (_acquiringActive && multicastLock == _multicastLock)
			{
				AcquireMulticastLock(multicastLock);

				yield return waitForSeconds;
			}

			ReleaseMultiCastLock(multicastLock);
		}

        /// <summary>
        /// Returns null, after logging, if any Java call throws. The wrappers for the player class,
        /// activity and Wi-Fi service are disposed on return; the returned lock wrapper is not, and
        /// stays with the caller.
        /// </summary>
        public static AndroidJavaObject CreateMultiCastLock(string lockTag)
        {
            try
            {
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject wifi =
                           activity.Call<AndroidJavaObject>("getSystemService", "wifi"))
                    {
                        var multicastLock = wifi.Call<AndroidJavaObject>("createMulticastLock", lockTag);

                        return multicastLock;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("" + e);
            }

            return null;
        }

        public static void ReleaseMultiCastLock(AndroidJavaObject multiCastLock)
        {
            try
            {
                multiCastLock.Call("release");
            }
            catch (System.Exception e)
            {
                Debug.Log("" + e);
            }
        }

        /// <summary>
        /// Returns true at once if the lock is already held; otherwise it acquires and reports
        /// isHeld afterwards. Any exception, including one from a null lock, is logged and gives
        /// false.
        /// </summary>
        public static bool AcquireMulticastLock(AndroidJavaObject multiCastLock)
        {
            try
            {
                var alreadyAcquired = multiCastLock.Call<bool>("isHeld");

                if (alreadyAcquired)
                {
                    return true;
                }

                multiCastLock.Call("acquire");
                var result = multiCastLock.Call<bool>("isHeld");

                return result;
            }
            catch (System.Exception e)
            {
                Debug.Log("" + e);
            }

            return false;
        }
	}
}
