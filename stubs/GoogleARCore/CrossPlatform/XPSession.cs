// Stand-in for GoogleARCore.CrossPlatform cloud anchors: hosted and resolved by id in a registry folder on this machine.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GoogleARCore.CrossPlatform
{
    public enum CloudServiceResponse
    {
        Success, ErrorNotSupportedByConfiguration, ErrorNotTracking, ErrorServiceUnreachable, ErrorNotAuthorized,
        ErrorApiCapacityExceeded, ErrorHostingDatasetProcessingFailed, ErrorCloudIdNotFound, ErrorResolvingSdkTooOld,
        ErrorResolvingSdkTooNew, ErrorHostingServiceUnavailable
    }

    public struct CloudAnchorResult
    {
        public CloudServiceResponse Response;
        public XPAnchor Anchor;
    }

    public class XPAnchor : MonoBehaviour
    {
        public string CloudId { get; internal set; }
    }

    public static class XPSession
    {
        /// <summary>Gives the anchor's pose a new cloud id in the registry and a new XPAnchor at it.</summary>
        public static AsyncTask<CloudAnchorResult> CreateCloudAnchor(Anchor anchor) => AfterFrames(() =>
        {
            // The session config is not checked here, where ARCore answers
            // ErrorNotSupportedByConfiguration when cloud anchors are not enabled in it.
            if (!anchor || Session.Status != SessionStatus.Tracking) return Failure(CloudServiceResponse.ErrorNotTracking);
            if (SimulatedDevice.HostingResponse != CloudServiceResponse.Success) return Failure(SimulatedDevice.HostingResponse);
            var id = Guid.NewGuid().ToString("N");
            var p = anchor.transform.position;
            var r = anchor.transform.rotation;
            Directory.CreateDirectory(SimulatedDevice.CloudAnchorFolder);
            File.WriteAllText(Path.Combine(SimulatedDevice.CloudAnchorFolder, id),
                string.Join(" ", new[] { p.x, p.y, p.z, r.x, r.y, r.z, r.w }.Select(v => v.ToString(CultureInfo.InvariantCulture))));
            return Success(id, p, r);
        });

        /// <summary>A new XPAnchor at the pose the registry holds for the id; ErrorCloudIdNotFound if none.</summary>
        public static AsyncTask<CloudAnchorResult> ResolveCloudAnchor(string cloudAnchorId) => AfterFrames(() =>
        {
            var file = Path.Combine(SimulatedDevice.CloudAnchorFolder, cloudAnchorId ?? "");
            if (string.IsNullOrEmpty(cloudAnchorId) || Path.GetFileName(cloudAnchorId) != cloudAnchorId || !File.Exists(file))
                return Failure(CloudServiceResponse.ErrorCloudIdNotFound);
            var v = File.ReadAllText(file).Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return Success(cloudAnchorId, new Vector3(v[0], v[1], v[2]), new Quaternion(v[3], v[4], v[5], v[6]));
        });

        private static CloudAnchorResult Failure(CloudServiceResponse response) => new CloudAnchorResult { Response = response };

        /// <summary>
        /// Nothing here moves the returned anchor after it is placed at the stored pose, where
        /// ARCore keeps updating its anchors as its tracking of the world changes.
        /// </summary>
        private static CloudAnchorResult Success(string id, Vector3 position, Quaternion rotation)
        {
            var anchor = new GameObject("Cloud Anchor " + id).AddComponent<XPAnchor>();
            anchor.CloudId = id;
            anchor.transform.SetPositionAndRotation(position, rotation);
            return new CloudAnchorResult { Response = CloudServiceResponse.Success, Anchor = anchor };
        }

        /// <summary>A task that does the work and completes after SimulatedDevice.CloudTaskFrames frames.</summary>
        private static AsyncTask<CloudAnchorResult> AfterFrames(Func<CloudAnchorResult> work)
        {
            var task = new AsyncTask<CloudAnchorResult>();
            int frames = SimulatedDevice.CloudTaskFrames;
            Action step = null;
            step = () =>
            {
                if (frames-- > 0) EngineHost.NextFrame(step);
                else task.Complete(work());
            };
            step();
            return task;
        }
    }
}
