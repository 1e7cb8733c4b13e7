/*
 * Simulates the AR handler without tracking hardware. Every plane query hits and returns a fixed
 * start pose, which Initialize can randomize. Plane scanning finishes two seconds after the first
 * check. Hosting a cloud anchor succeeds after a delay with a fixed id and publishes the anchor
 * pose on the network local host. Resolving that fixed id waits until the pose is synced and
 * rebuilds the anchor from it, while any other id gets an anchor at a fixed point.
 */
using System;
using System.Collections;
using GoogleARCore.CrossPlatform;
using Evritro.Networking;
using Temple.System;
using UnityEngine;

namespace Evritro.AR.Development
{
    public class AREditorHandler : AbstractArHandler
    {
        [SerializeField] [Header("AREditor Setup")]
        private Camera _firstPersonCamera;

        [SerializeField] private bool _randomStartPose;

        public const string DummyCloudAnchorId = "DUMMY_CLOUD_ANCHOR";

        private Texture _cameraFeed;
        private float _scanPlanesCheckTime;

        private Pose _startPose;

        public AREditorHandler()
        {
            // Until Initialize randomizes it, every simulated hit lands at the origin with no
            // rotation.
            _startPose = new Pose(Vector3.zero, Quaternion.identity);
        }

        public override void Initialize()
        {
            // Tagging the camera lets Camera.main find it.
            GetCamera().tag = "MainCamera";

            if (_randomStartPose)
            {
                // Random start: x and z each in -2 to 2 metres on the ground plane, and a yaw in
                // -30 to 30 degrees.
                var pos = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f,
                    UnityEngine.Random.Range(-2f, 2f));
                var rot = Quaternion.Euler(0f, UnityEngine.Random.Range(-30f, 30f), 0f);

                _startPose = new Pose(pos, rot);
            }
        }

        public override void EnablePlaneVisualisation(bool enabled)
        {
            // Nothing to disable
        }

        public override Camera GetCamera()
        {
            return _firstPersonCamera;
        }

        public override bool PlaneHit(Vector2 screenPosition, out Pose hitPose)
        {
            hitPose = _startPose;
            return true;
        }

        public override bool IsPlaneHit(Vector2 screenPosition)
        {
            return true;
        }

        public override void EnableCameraFeed(bool isEnabled) { }

        public override Texture GetCameraFeed()
        {
            return null;
        }

        public override bool HasTrackedPlanes()
        {
            // Dummy behavior to simulate lag before scanning is complete
            if (_scanPlanesCheckTime == 0)
            {
                var timeUntilScanned = 2f;
                _scanPlanesCheckTime = Time.time + timeUntilScanned;
                return false;
            }

            return Time.time > _scanPlanesCheckTime;
        }

        public override bool TryCreateAnchor(Vector2 screenPosition, out Component anchor)
        {
            // PlaneHit always succeeds, so each call creates a new "User Anchor" object at the
            // start pose.
            if (PlaneHit(screenPosition, out var hit))
            {
                var dummyGo = new GameObject("User Anchor");
                var dummyAnchor = dummyGo.AddComponent<DummyAnchor>();

                dummyGo.transform.position = hit.position;
                dummyGo.transform.rotation = hit.rotation;

                anchor = dummyAnchor;
                return true;
            }

            anchor = null;
            return false;
        }

        public override float TrackedPlanesHorizontalAreaSize()
        {
            // This also calls HasTrackedPlanes, so it can arm the scan timer and return 0 on its
            // first call.
            return HasTrackedPlanes() ? 5 : 0;
        }

        public override void CreateCloudAnchor(Component anchor, Action<HostedAnchorResults> onFinished)
        {
            AsyncRunner.Delay(() =>
            {
                // Create dummy anchor
                var results = new HostedAnchorResults
                {
                    HostedAnchor = new GameObject(DummyCloudAnchorId),
                    AnchorID = DummyCloudAnchorId,
                    Response = CloudServiceResponse.Success
                };

                // The anchor's transform is read when the delay ends, not when the call is made.
                var anchorPose = new Pose(anchor.transform.position, anchor.transform.rotation);
                results.HostedAnchor.transform.position = anchorPose.position;
                results.HostedAnchor.transform.rotation = anchorPose.rotation;

                // Storing the pose on the local host is what lets ResolveDummyCloudAnchorRoutine
                // rebuild the same anchor.
                EvritroNetworkManager.Instance.LocalHost.SetDummyCloudAnchorPose(anchorPose);

                onFinished.Invoke(results);
            }, 2f);
        }

        public override void ResolveCloudAnchor(string anchorId, Action<HostedAnchorResults> onFinished)
        {
            if (anchorId.Equals(DummyCloudAnchorId))
            {
                AsyncRunner.StartRoutine(ResolveDummyCloudAnchorRoutine(onFinished));
            }
            else
            {
                CreateDummyCloudAnchor(anchorId, onFinished);
            }
        }

        private static IEnumerator ResolveDummyCloudAnchorRoutine(Action<HostedAnchorResults> onFinished)
        {
            // It waits half a second, then polls every half second for as long as the synced flag
            // stays false.
            yield return new WaitForSeconds(0.5f);
            
            while (!EvritroNetworkManager.Instance.LocalHost.IsDummyCloudAnchorPoseSynced)
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            var pose = EvritroNetworkManager.Instance.LocalHost.DummyCloudAnchorPose;
            
            // Create dummy anchor
            var results = new HostedAnchorResults
            {
                AnchorID = DummyCloudAnchorId,
                Response = CloudServiceResponse.Success,
                HostedAnchor = new GameObject(DummyCloudAnchorId)
            };

            results.HostedAnchor.transform.position = pose.position;
            results.HostedAnchor.transform.rotation = pose.rotation;

            onFinished.Invoke(results);
        }

        // Just for convenience, accepts any id and just creates a dummy
        private static void CreateDummyCloudAnchor(string anchorId, Action<HostedAnchorResults> onFinished)
        {
            var results = new HostedAnchorResults
            {
                AnchorID = anchorId,
                Response = CloudServiceResponse.Success,
                HostedAnchor = new GameObject(DummyCloudAnchorId)
            };

            // Any id that is not the fixed one succeeds with an anchor 2 metres along z and the
            // default rotation.
            results.HostedAnchor.transform.position = new Vector3(0, 0, 2);

            onFinished.Invoke(results);
        }

        public override Material GetCameraMaterial()
        {
            return null;
        }
    }

    public class DummyAnchor : MonoBehaviour { }
}
