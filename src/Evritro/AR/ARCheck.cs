/*
 * Checks whether ARCore can run on this device and asks for the ARCore service to be installed.
 * Each public method starts a coroutine through AsyncRunner and reports its result through a
 * callback, not a return value. The compatibility check turns the raw ApkAvailabilityStatus into
 * one of three coarse outcomes that callers can branch on.
 */
using System;
using System.Collections;
using GoogleARCore;
using Temple.System;
using Object = UnityEngine.Object;

namespace Evritro.AR
{
    using UnityEngine;

    public static class ARCheck
    {
        /// <summary>
        /// Coarse result of the availability check: Install covers both a missing ARCore service
        /// and an outdated one.
        /// </summary>
        public enum ARCompatibility
        {
            Unsupported,
            Install,
            Supported
        }

        /// <summary>
        /// Returns at once; onFinished is called later, once the availability check has completed.
        /// </summary>
        public static void CheckCompatibility(Action<ARCompatibility> onFinished)
        {
            AsyncRunner.StartRoutine(CheckARCoreCompatibilityRoutine(onFinished));
        }

        /// <summary>
        /// Returns at once; onFinished receives true only when the installation request reports
        /// Success.
        /// </summary>
        public static void RequestARCoreInstallation(Action<bool> onFinished)
        {
            AsyncRunner.StartRoutine(RequestARCoreInstallationRoutine(onFinished));
        }

        private static IEnumerator CheckARCoreCompatibilityRoutine(Action<ARCompatibility> onFinished)
        {
            // The yield on WaitForCompletion suspends the coroutine until the check completes, so
            // Result is only read after that.
            AsyncTask<ApkAvailabilityStatus> checkTask = Session.CheckApkAvailability();
            yield return checkTask.WaitForCompletion();

            var result = checkTask.Result;

            // Unsupported is the default, so every Unknown status and an incapable device leave it
            // unchanged and differ only in the logged message.
            var compatibility = ARCompatibility.Unsupported;
            switch (result)
            {
                case ApkAvailabilityStatus.UnknownChecking:
                    {
                        Debug.LogError("Unknown Checking");
                        break;
                    }
                case ApkAvailabilityStatus.UnknownError:
                    {
                        Debug.LogError("Unknown Error");
                        break;
                    }
                case ApkAvailabilityStatus.UnknownTimedOut:
                    {
                        Debug.LogError("Unknown Timed out");
                        break;
                    }
                case ApkAvailabilityStatus.UnsupportedDeviceNotCapable:
                    {
                        Debug.LogError("Unsupported Device Not Capable");
                        break;
                    }

                // An outdated ARCore service maps to Install, the same as a missing one, so the
                // caller can offer an update.
                case ApkAvailabilityStatus.SupportedApkTooOld:
                    {
                        Debug.LogError("Supported apk too old");
                        compatibility = ARCompatibility.Install;
                        break;
                    }
                case ApkAvailabilityStatus.SupportedInstalled:
                    {
                        Debug.Log("Supported and installed");
                        compatibility = ARCompatibility.Supported;
                        break;
                    }
                case ApkAvailabilityStatus.SupportedNotInstalled:
                    {
                        Debug.Log("Supported, not installed, requesting installation");
                        compatibility = ARCompatibility.Install;
                        break;     
                    }
                // A status not listed here throws inside the coroutine, so onFinished is never
                // called for it.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            onFinished(compatibility);
            yield break;
        }

        private static IEnumerator RequestARCoreInstallationRoutine(Action<bool> onFinished)
        {
            // The request passes false as its flag and is awaited in the same way as the
            // availability check.
            AsyncTask<ApkInstallationStatus> task = Session.RequestApkInstallation(false);
            
            yield return task.WaitForCompletion();

            var result = task.Result;
            Debug.Log($"Installation result: {result}");
            
            // Any status other than Success, including a user decline, counts as failure.
            bool succeeded = result == ApkInstallationStatus.Success;
            onFinished(succeeded);
            
            
            yield break;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        private static bool IsArKitSupported()
        {
            return false;
        }
    }
}
