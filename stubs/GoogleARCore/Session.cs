// Stand-in for ARCore's Session (APK availability check and install request) and AsyncTask<T>.
// The device's ARCore status is a setting; tasks complete on the next frame.
using UnityEngine;

namespace GoogleARCore
{
    public enum ApkAvailabilityStatus
    {
        UnknownChecking,
        UnknownError,
        UnknownTimedOut,
        UnsupportedDeviceNotCapable,
        SupportedApkTooOld,
        SupportedInstalled,
        SupportedNotInstalled
    }

    public enum ApkInstallationStatus { Success, Error, ErrorDeviceNotCompatible, ErrorUserDeclined }

    public static partial class Session
    {
        /// <summary>Setting: what the device's ARCore reports (default supported and installed).</summary>
        public static ApkAvailabilityStatus ApkAvailability { get; set; } = ApkAvailabilityStatus.SupportedInstalled;

        /// <summary>Setting: how an install request ends; Success makes ARCore installed.</summary>
        public static ApkInstallationStatus InstallationOutcome { get; set; } = ApkInstallationStatus.Success;

        public static AsyncTask<ApkAvailabilityStatus> CheckApkAvailability()
        {
            var task = new AsyncTask<ApkAvailabilityStatus>();
            EngineHost.NextFrame(() => task.Complete(ApkAvailability));
            return task;
        }

        public static AsyncTask<ApkInstallationStatus> RequestApkInstallation(bool userRequested)
        {
            var task = new AsyncTask<ApkInstallationStatus>();
            EngineHost.NextFrame(() =>
            {
                if (InstallationOutcome == ApkInstallationStatus.Success)
                    ApkAvailability = ApkAvailabilityStatus.SupportedInstalled;
                task.Complete(InstallationOutcome);
            });
            return task;
        }
    }

    public class AsyncTask<T>
    {
        public bool IsComplete { get; private set; }
        public T Result { get; private set; }

        internal void Complete(T result)
        {
            Result = result;
            IsComplete = true;
        }

        public CustomYieldInstruction WaitForCompletion() => new WaitForTask(this);

        private sealed class WaitForTask : CustomYieldInstruction
        {
            private readonly AsyncTask<T> m_Task;
            public WaitForTask(AsyncTask<T> task) { m_Task = task; }
            public override bool keepWaiting => !m_Task.IsComplete;
        }
    }
}
