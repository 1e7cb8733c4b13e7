// Stand-in for GoogleARCore's session: the ARCoreSession component, its config, the static Session's status and trackables.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus
    {
        None = 0, Initializing = 1,
        Tracking = 100, LostTracking = 101, NotTracking = 102,
        FatalError = 200, ErrorApkNotAvailable = 201, ErrorPermissionNotGranted = 202,
        ErrorSessionConfigurationNotSupported = 203, ErrorCameraNotAvailable = 204, ErrorIllegalState = 205
    }

    public static class SessionStatusExtensions
    {
        public static bool IsError(this SessionStatus status) => status >= SessionStatus.FatalError;
    }

    [Flags]
    public enum DetectedPlaneFindingMode { Disabled = 0, Horizontal = 1, Vertical = 2, HorizontalAndVertical = 3 }

    public class ARCoreSessionConfig : ScriptableObject
    {
        public DetectedPlaneFindingMode PlaneFindingMode = DetectedPlaneFindingMode.HorizontalAndVertical;
    }

    /// <summary>The device session: Initializing when enabled, then tracking from its first Update, finding
    /// the floor below the camera and growing its tracked area each frame.</summary>
    public class ARCoreSession : MonoBehaviour
    {
        public ARCoreSessionConfig SessionConfig;

        [NonSerialized] internal SessionStatus Status;
        [NonSerialized] internal DetectedPlane Floor;
        [NonSerialized] private Texture _cameraImage;

        internal static ARCoreSession Current;

        internal Texture CameraImage => isActiveAndEnabled ? _cameraImage ?? (_cameraImage = new Texture2D(Screen.width, Screen.height)) : null;

        private void OnEnable()
        {
            Current = this;
            Status = SessionStatus.Initializing;
        }

        private void OnDisable()
        {
            Status = SessionStatus.NotTracking;
        }

        private void Update()
        {
            Status = SimulatedDevice.SessionFailure != SessionStatus.None ? SimulatedDevice.SessionFailure : SessionStatus.Tracking;
            // Only a horizontal floor is ever found, so a config set to Vertical alone gets no
            // plane, where ARCore would detect vertical planes.
            if (Status != SessionStatus.Tracking || SessionConfig != null && (SessionConfig.PlaneFindingMode & DetectedPlaneFindingMode.Horizontal) == 0) return;
            if (Floor == null)
            {
                var camera = Camera.main;
                var start = camera ? camera.transform.position : Vector3.zero;
                Floor = new DetectedPlane(this, start + Vector3.down * SimulatedDevice.FloorBelowCamera);
            }
            Floor.Grow(SimulatedDevice.PlaneGrowthPerSecond * Time.deltaTime, SimulatedDevice.PlaneMaxExtent);
        }
    }

    public static partial class Session
    {
        public static SessionStatus Status => ARCoreSession.Current ? ARCoreSession.Current.Status : SessionStatus.None;

        /// <summary>
        /// The filter is ignored and the list gets at most the one simulated floor, where ARCore
        /// lists every trackable of type T that it holds.
        /// </summary>
        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter) where T : Trackable
        {
            trackables.Clear();
            if (ARCoreSession.Current && ARCoreSession.Current.Floor is T floor) trackables.Add(floor);
        }
    }
}
