/*
 * Runs the AR side of a loaded MainScene with the phone's ARCore simulated, one fresh scene per
 * test. Tests listen to scene events through Scene.Heard, run frames or seconds, move or turn the
 * camera, and set SimulatedDevice fields to force session, hosting or resolving failures. They
 * cover floor tracking and the error report, hosting an anchor and resolving it on a second AR
 * manager, the error screen on failure, environments in the two dimensions with the portal moving
 * on each switch, and placement with no plane hit. Most tests end by asserting that no exception
 * was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evritro.AR;
using Evritro.AR.ARCore;
using Evritro.Networking;
using Evritro.Onboarding;
using Evritro.Peer;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using Temple.GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Evritro.Tests
{
    /// <summary>Jobs 11-14: the AR session, anchors, the scene registry and placement, the AR helpers,
    /// in the main scene as MainSceneStart starts it.</summary>
    public class ARTests : IDisposable
    {
        /// <summary>
        /// The floor point the reticle is expected to hit: 1.4 m below and 1.4 m ahead of the
        /// origin.
        /// </summary>
        private static readonly Vector3 Reticle = new Vector3(0f, -1.4f, 1.4f);
        private readonly MainScene _scene;

        /// <summary>
        /// Each test gets a reset world and a newly loaded scene, and Dispose tears the scene down
        /// afterwards.
        /// </summary>
        public ARTests()
        {
            TestWorld.Reset();
            _scene = new MainScene().Load();
        }

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// Positions count as equal within 1 cm, and a failure shows both vectors.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{expected} != {actual}");

        /// <summary>
        /// Reads the handler's private plane object by field name.
        /// </summary>
        private static GameObject PlaneVisualisation() => EngineHost.Get<GameObject>(Object.FindObjectOfType<ARCoreHandler>(), "_planeVisualisation");

        [Fact]
        public void TheSessionTracksTheFloorUnderTheReticleAndReportsAnErrorOnce()
        {
            var errors = Scene.Heard(_scene.Ev<GameEventString>("ArError"));
            var ar = _scene.Ar;
            // At start the scene camera is the main camera, the planes are hidden and the camera
            // already points at the floor.
            Assert.Same(_scene.Camera, Camera.main);
            Assert.False(PlaneVisualisation().activeSelf);
            Assert.True(ar.IsCameraPointingAtFloor());

            // Three seconds of simulated tracking are expected to give a floor area between 9 and
            // 9.5.
            EngineHost.RunSeconds(3);
            Assert.InRange(ar.TrackedPlanesAreaSize(), 9f, 9.5f);
            Assert.True(ar.LowerPlaneReticleHit(out var pose));
            Near(Reticle, pose.position);
            ar.EnablePlaneVisualisation(true);
            Assert.True(PlaneVisualisation().activeSelf);
            ar.EnableCameraFeed(false);
            Assert.False(_scene.Camera.GetComponent<ARCoreBackgroundRenderer>().CameraRenderEnabled);

            // Three frames pass after a permission failure, yet the error must be heard only once,
            // and the AR manager ends up disabled.
            SimulatedDevice.SessionFailure = SessionStatus.ErrorPermissionNotGranted;
            EngineHost.RunFrames(3);
            Assert.Equal(new[] { "AR Error: ErrorPermissionNotGranted" }, errors);
            Assert.False(ar.enabled);
        }

        [Fact]
        public void AnAnchorPlacedAtTheReticleIsHostedWithItsIdPublishedAndResolvedOnAClient()
        {
            HostCommunication host = null;
            // HostCommunication is wired to the scene setup, and the test later reads the
            // published anchor id from its networked field.
            EngineHost.Build(() => host = SceneParts.Wire(new GameObject("HostCommunication").AddComponent<HostCommunication>(), _scene.Setup));
            var resolved = Scene.Heard(_scene.Ev<GameEventBool>("AnchorResolved"));
            var hosted = new List<bool>();
            EngineHost.RunSeconds(3);

            Assert.True(_scene.Ar.TryPlaceAnchor());
            // Hosting reports through the callback, and five frames are expected to yield exactly
            // one true.
            _scene.Ar.HostLastPlacedAnchor(hosted.Add);
            EngineHost.RunFrames(5);
            Assert.Equal(new[] { true }, hosted);
            var id = host.Network_networkedCloudAnchorId;
            // The published id names a file in the simulated cloud anchor folder, which the second
            // manager resolves from.
            Assert.True(File.Exists(Path.Combine(SimulatedDevice.CloudAnchorFolder, id)));
            Near(Reticle, _scene.Ar.GetHostedAnchor().transform.position);

            // Another device's AR manager, as its main scene holds it.
            ARManager client = null;
            // The client shares the host's ARCore root prefab and the AnchorResolved event, so the
            // resolved list hears the client's result.
            EngineHost.Build(() => client = SceneParts.Wire(new GameObject("ClientAR").AddComponent<ARManager>(), _scene.Setup,
                ("_arCoreRootPrefab", EngineHost.Get<ARCoreHandler>(_scene.Ar, "_arCoreRootPrefab")), ("_raiseCloudAnchorResolved", _scene.Ev<GameEventBool>("AnchorResolved"))));
            client.StartArSession();
            client.ResolveHostedAnchorFromId(id);
            EngineHost.RunFrames(5);
            Assert.Equal(new[] { true }, resolved);
            Near(Reticle, client.GetHostedAnchor().transform.position);
            Scene.NoExceptions();
        }

        [Fact]
        public void FailedHostingOrResolvingShowsTheErrorScreen()
        {
            var resolved = Scene.Heard(_scene.Ev<GameEventBool>("AnchorResolved"));
            var hosted = new List<bool>();
            // Hosting is made to fail as unreachable before tracking starts.
            SimulatedDevice.HostingResponse = CloudServiceResponse.ErrorServiceUnreachable;
            EngineHost.RunSeconds(3);

            Assert.True(_scene.Ar.TryPlaceAnchor());
            _scene.Ar.HostLastPlacedAnchor(hosted.Add);
            EngineHost.RunFrames(5);
            Assert.Equal(new[] { false }, hosted);
            Assert.False(_scene.Ar.IsHosting);
            Assert.Equal("HOSTING FAILED", _scene.Ui.ErrorMessage);

            // An id with no file behind it must fail to resolve, leave no hosted anchor and switch
            // the screens to the error state.
            _scene.Ar.ResolveHostedAnchorFromId("unknown");
            EngineHost.RunFrames(5);
            Assert.Equal(new[] { false }, resolved);
            Assert.Null(_scene.Ar.GetHostedAnchor());
            Assert.True(_scene.Ui.IsCurrentState(_scene.Ui.GetComponentInChildren<UI.States.ErrorState>()));
            Scene.NoExceptions();
        }

        [Fact]
        public void EnvironmentsRegisterIntoTheirDimensionsAndThePortalMovesOnDimensionSwitches()
        {
            var setup = _scene.Setup;
            var dimensions = setup.DimensionSetup;
            var switches = Scene.Heard(_scene.Ev<GameEventBool>("DimensionSwitch"));
            // The cave, the platform and both universe environments sit in the inner dimension on
            // layer 9, and the credits sit in the outer one on layer 8, all in a single loaded
            // scene.
            foreach (var environment in new Component[] { setup.CaveEnvironment, setup.CavePlatform, setup.Universe1Environment, setup.Universe2Environment })
                Assert.Equal((dimensions.InnerCaveDimension.transform, 9), (environment.transform.parent, environment.gameObject.layer));
            Assert.Equal((dimensions.OuterCaveDimension.transform, 8), (setup.CreditsEnvironment.transform.parent, setup.CreditsEnvironment.gameObject.layer));
            Assert.Equal(1, SceneManager.sceneCount);
            Assert.Same(dimensions.InnerCaveDimension, _scene.Portal.dimension2);
            Assert.False(setup.CavePortal.OuterPortal.gameObject.activeSelf);

            // After placement at the reticle pose, the inner portal, cave and credits sit on the
            // pose, and the player sits on the floor under the origin.
            var pose = new Pose(Reticle, Quaternion.identity);
            setup.SetAnchorPose(pose);
            setup.SpawnPlayer();
            setup.PlacePortal();
            EngineHost.RunFrames(2);
            Assert.True(setup.CavePortal.OuterPortal.gameObject.activeSelf);
            Near(Reticle, setup.CavePortal.InnerPortal.transform.position);
            Near(Reticle, setup.CaveEnvironment.transform.position);
            Near(Reticle, setup.CreditsEnvironment.transform.position);
            Near(new Vector3(0f, -1.4f, 0f), setup.ArPlayer.transform.position);

            // Through the frame into the cave: the pair moves to the cave's entrance behind the player.
            SceneParts.Walk(_scene.Camera, new Vector3(0f, 0f, 2f));
            // The 1.1 seconds after each walk run the engine on before the checks, and a single
            // true switch means the player went in.
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(new[] { true }, switches);
            // Inside, the outer portal sits 1 m behind the pose, at z 0.4, and its frame moves to
            // the cave layer 9.
            Near(Reticle + Vector3.back, setup.CavePortal.OuterPortal.transform.position);
            Assert.Equal(9, setup.CavePortal.OuterPortal.Frame.layer);

            // And back out: the pair moves to 1.5 m in front of the placed pose.
            SceneParts.Walk(_scene.Camera, Vector3.zero);
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(new[] { true, false }, switches);
            // Back out, the inner portal sits 1.5 m behind the pose, at z -0.1, and the frame is
            // back on layer 8.
            Near(Reticle + 1.5f * Vector3.back, setup.CavePortal.InnerPortal.transform.position);
            Assert.Equal(8, setup.CavePortal.OuterPortal.Frame.layer);
            Scene.NoExceptions();
        }

        [Fact]
        public void WithoutAPlaneHitThePreviewHidesAndATapPlacesNothing()
        {
            var looking = Scene.Heard(_scene.Ev<GameEventBool>("LookingAtArea"));
            _scene.Ui.SingleOrMultiState.SinglePlayerMode();
            // Single player mode leads to the placement preview, and the test fails if the preview
            // hasn't appeared before the limit of 600.
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PortalPlacementPreview>(), 600));
            EngineHost.RunFrames(1);
            Assert.Equal(new[] { true }, looking);

            // A pitch of -30 degrees tilts the camera up off the floor, so the plane hit is lost
            // and LookingAtArea turns false.
            _scene.Camera.transform.rotation = Quaternion.Euler(-30f, 0f, 0f);
            EngineHost.RunFrames(1);
            Assert.Equal(new[] { true, false }, looking);
            // A placement click with no plane hit must place no anchor, spawn no player and keep
            // the portal hidden.
            _scene.Ev<GameEvent>("PlacementClicked").Raise(null);
            EngineHost.RunFrames(1);
            Assert.False(_scene.Ar.TryPlaceAnchor());
            Assert.Null(_scene.Setup.ArPlayer);
            Assert.False(_scene.Setup.CavePortal.OuterPortal.gameObject.activeSelf);
            Scene.NoExceptions();
        }
    }
}
