/*
 * Checks six AR helper components, each built alone inside TestWorld.Build with its serialized
 * fields set through With. Each test then drives the component with engine frames or seconds,
 * raised events, simulated mouse input or messages sent by hand. It asserts on what the component
 * changed: animation state, label text, animator speed, render buffers and material properties,
 * camera rotation, and a generated feed camera.
 */
using System.Linq;
using Evritro.Onboarding;
using GoogleARCore;
using Temple.GameEvents;
using TMPro;
using UnityEngine;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 14: the AR helpers.</summary>
    public class ARHelperTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a reset world and
        /// sees no other test's objects or simulated device settings.
        /// </summary>
        public ARHelperTests() => TestWorld.Reset();

        [Fact]
        public void CloudAnchorCubeScrubsItsProgressWithTheGazeAndPlaysFilledAtFull()
        {
            // The gaze event is created outside the build so the test can raise progress values on
            // it directly.
            var gaze = ScriptableObject.CreateInstance<GameEventFloat>();
            var animation = TestWorld.Build(() =>
            {
                var go = new GameObject("AnchorCube");
                var anim = go.AddComponent<Animation>();
                go.AddComponent<CloudAnchorCube>().With("_onGazeProgress", gaze).With("_animation", anim)
                    .With("_progressClip", new AnimationClip()).With("_filledClip", new AnimationClip());
                return anim;
            });
            // One frame runs the cube's startup before the first progress value is raised.
            EngineHost.RunFrames(1);

            // At half progress the animation is expected to hold a clip named Progress but not be
            // playing, so the gaze scrubs the clip rather than playing it.
            gaze.Raise(null, 0.5f);
            Assert.NotNull(animation["Progress"]);
            Assert.False(animation.isPlaying);

            // Only at full progress is the animation expected to start playing.
            gaze.Raise(null, 1f);
            Assert.True(animation.isPlaying);
        }

        [Fact]
        public void TrackingLabelShowsTheSessionStatusEveryFrame()
        {
            var label = TestWorld.Build(() =>
            {
                // The scene gets an ARCoreSession whose status the label is expected to show.
                new GameObject("ARCore").AddComponent<ARCoreSession>();
                var go = new GameObject("Tracking");
                go.AddComponent<TrackingLabel>();
                return go.AddComponent<TextMeshProUGUI>();
            });

            // Two frames pass before each check; with no failure set, the status reads Tracking.
            EngineHost.RunFrames(2);
            Assert.Equal("Tracking", label.text);
            // A simulated failure is expected to show up as the status's enum name after two more
            // frames.
            SimulatedDevice.SessionFailure = SessionStatus.ErrorPermissionNotGranted;
            EngineHost.RunFrames(2);
            Assert.Equal("ErrorPermissionNotGranted", label.text);
        }

        [Fact]
        public void SetPoseStartsAtARandomTimeAndEasesTheSpeedUpAndDown()
        {
            // Both transition curves are linear, so the expected speeds are simple fractions of
            // animPlaySpeed.
            var linear = AnimationCurve.Linear(0, 0, 1, 1);
            var pose = TestWorld.Build(() =>
            {
                var go = new GameObject("Figure");
                return go.AddComponent<SetPose>().With("animator", go.AddComponent<Animator>()).With("animPlaySpeed", 0.8f)
                    .With("PhaseDuration", 0.5f).With("AnimPlaybackTransitionFrom", linear).With("AnimPlaybackTransitionTo", linear);
            });
            var animator = pose.GetComponent<Animator>();

            // After one second the speed is expected to be about half of 0.8, that is 0.4 to two
            // decimal places. The playback time lies within the first loop wherever its random
            // start falls.
            EngineHost.RunSeconds(1f);
            Assert.InRange(animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 0f, 1f);
            Assert.Equal(0.4f, animator.speed, 2);
            // After 2.1 seconds in all, the ramp is over and the speed holds at the full 0.8.
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(0.8f, animator.speed, 5);

            // StopAnim runs the same ramp downwards: 0.4 after one more second, then exactly 0
            // after a further 1.1.
            pose.StopAnim();
            EngineHost.RunSeconds(1f);
            Assert.Equal(0.4f, animator.speed, 2);
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(0f, animator.speed);
        }

        [Fact]
        public void PositionUpdaterRotatesItsThreeBuffersAndSeedsFromTheSourceOnTheFirstPassOnly()
        {
            var updater = TestWorld.Build(() => new GameObject("Simulation").AddComponent<PositionUpdater>());
            EngineHost.RunFrames(1);
            // Init runs after one frame, with a size of 4 that matches the 4 by 4 source texture
            // below.
            updater.Init(4, true);
            var source = new RenderTexture(4, 4, 0);
            updater.PositionSource = source;
            var material = EngineHost.Get<Material>(updater, "_material");

            // OnRenderImage is sent by hand with a null source and destination, each call standing
            // for one rendered frame.
            TestWorld.Message(updater, "OnRenderImage", null, null);
            var first = updater.GetBuffer(0);
            Assert.Same(first, RenderTexture.active);
            Assert.Equal(RenderTextureFormat.ARGBFloat, first.format);
            // On the first pass the new buffer 0 is the active render target in float format, and
            // _Reset is 1, the seeding from the source.
            Assert.Equal(1f, material.GetFloat("_Reset"));

            TestWorld.Message(updater, "OnRenderImage", null, null);
            var second = updater.GetBuffer(0);
            // Each pass makes a fresh buffer 0 and hands the previous one to _Positions0, and
            // _Reset drops to 0 after the first pass.
            Assert.NotSame(first, second);
            Assert.Same(first, material.GetTexture("_Positions0"));
            Assert.Same(source, material.GetTexture("_PositionsSource"));
            Assert.Equal(0f, material.GetFloat("_Reset"));

            TestWorld.Message(updater, "OnRenderImage", null, null);
            // On the third pass the history shifts again, second into _Positions0 and first into
            // _Positions1, so the three buffers rotate.
            Assert.Same(second, material.GetTexture("_Positions0"));
            Assert.Same(first, material.GetTexture("_Positions1"));
        }

        [Fact]
        public void CameraControllerTurnsWithTheMouseDragCappedAtTwoDegreesAFrame()
        {
            var camera = TestWorld.Build(() => new GameObject("Camera").AddComponent<CameraController>().transform);
            EngineHost.RunFrames(1);

            // Moving the mouse without the left button held must leave the camera unturned.
            Input.SimulateMouse(new Vector3(3, 0, 0));
            EngineHost.RunFrames(1);
            Assert.Equal(Quaternion.identity, camera.rotation);

            // With the button held, a drag of 3 pixels in x, from 3 to 6, is expected to turn the
            // yaw by 0.6 degrees.
            Input.SimulateKey(KeyCode.Mouse0, true);
            Input.SimulateMouse(new Vector3(6, 0, 0));
            EngineHost.RunFrames(1);
            Assert.Equal(0.6f, camera.eulerAngles.y, 3);

            var before = camera.rotation;
            // A 100 pixel drag in y is expected to turn exactly 2 degrees, the cap per frame.
            Input.SimulateMouse(new Vector3(6, 100, 0));
            EngineHost.RunFrames(1);
            Assert.Equal(2f, Quaternion.Angle(before, camera.rotation), 2);
        }

        [Fact]
        public void GenerateARCameraFeedBuildsOneHiddenFeedCameraWithTheBackgroundMaterialAndKeepsItInStepWithTheMainCamera()
        {
            // Assert.Same later checks that the feed camera holds this very material instance.
            var background = new Material(Shader.Find("ARCore/ARBackground"));
            Camera main = null;
            var feed = TestWorld.Build(() =>
            {
                main = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                main.gameObject.AddComponent<ARCoreBackgroundRenderer>().BackgroundMaterial = background;
                return new GameObject("Wormhole").AddComponent<GenerateARCameraFeed>().With("renderQuality", 0.5f);
            });
            EngineHost.RunFrames(1);

            var texture = (RenderTexture)feed.GetCameraFeed();
            Assert.Equal((540, 960, 16, FilterMode.Bilinear), (texture.width, texture.height, texture.depth, texture.filterMode));
            var render = GameObject.Find("AR feed render camera").GetComponent<Camera>();
            // The feed camera is disabled and hidden in the hierarchy, and it clears to a solid
            // colour into the feed texture. Its component list is checked in order.
            Assert.Equal((false, HideFlags.HideInHierarchy), (render.enabled, render.hideFlags));
            Assert.Equal((CameraClearFlags.SolidColor, 33, texture), (render.clearFlags, render.cullingMask, render.targetTexture));
            Assert.Same(background, render.GetComponent<ARCoreBackgroundRenderer>().BackgroundMaterial);
            Assert.Equal(new[] { typeof(Transform), typeof(Camera), typeof(Skybox), typeof(ARCoreBackgroundRenderer) }, render.GetComponents<Component>().Select(c => c.GetType()));

            // Field of view and far plane changes are expected to reach the feed camera on the
            // next frame. The same texture keeps being returned and only one Skybox exists, so
            // nothing is rebuilt.
            main.fieldOfView = 40f;
            main.farClipPlane = 50f;
            EngineHost.RunFrames(1);
            Assert.Equal((40f, 50f), (render.fieldOfView, render.farClipPlane));
            Assert.Same(texture, feed.GetCameraFeed());
            Assert.Single(Object.FindObjectsOfType<Skybox>());
        }
    }
}
