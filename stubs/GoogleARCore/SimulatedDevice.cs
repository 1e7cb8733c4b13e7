// Stand-in for the AR device behind GoogleARCore: the host's settings for the simulated floor, session and cloud anchors.
using System.IO;
using GoogleARCore.CrossPlatform;

namespace GoogleARCore
{
    public static class SimulatedDevice
    {
        /// <summary>Metres between the camera's position at the first tracking frame and the floor below it.</summary>
        public static float FloorBelowCamera { get; set; } = 1.4f;

        /// <summary>Metres added to the floor's ExtentX and ExtentZ per second while the session tracks.</summary>
        public static float PlaneGrowthPerSecond { get; set; } = 1f;

        public static float PlaneMaxExtent { get; set; } = 5f;

        /// <summary>A status the session reports instead of Tracking (e.g. ErrorPermissionNotGranted); None: it tracks.</summary>
        public static SessionStatus SessionFailure { get; set; } = SessionStatus.None;

        /// <summary>The registry of hosted cloud anchors on this machine: one file per cloud id holding its pose.</summary>
        public static string CloudAnchorFolder { get; set; } = Path.Combine(Path.GetTempPath(), "arcore-cloud-anchors");

        /// <summary>Frames a host or resolve request takes before it completes.</summary>
        public static int CloudTaskFrames { get; set; } = 3;

        /// <summary>What hosting a tracked anchor answers; anything but Success makes hosting fail with it.</summary>
        public static CloudServiceResponse HostingResponse { get; set; } = CloudServiceResponse.Success;
    }
}
