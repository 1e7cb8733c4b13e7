/*
 * Exercises each visual helper component by building a small scene through TestWorld.Build or
 * EngineHost.Build, advancing time with EngineHost.RunFrames or RunSeconds, and then reading back
 * meshes, materials, transforms, animator parameters or particle counts. Keys are driven with
 * Input.SimulateKey, and ScriptableObject events are raised directly to fire the event-driven
 * helpers. Settings are passed by name through chained With calls, and private state is read back
 * with EngineHost.Get. The constructor resets the shared test world, so every test starts from an
 * empty scene.
 */
using System.Linq;
using Temple.GameEvents;
using UnityEngine;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 35: the visual helpers in src/*.cs.</summary>
    public class VisualHelperTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test and no
        /// objects carry over between them.
        /// </summary>
        public VisualHelperTests() => TestWorld.Reset();

        /// <summary>
        /// Builds a bare renderable object for helpers that draw through a mesh: the MeshFilter and
        /// MeshRenderer are added before T, so both already exist when T is attached.
        /// </summary>
        private static T On<T>(string name, Material material) where T : MonoBehaviour
        {
            var go = new GameObject(name);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            return go.AddComponent<T>();
        }

        [Fact]
        public void AmbientLasersBuildOneQuadPerParticleAndDriveTheirShaderEachFrame()
        {
            var material = new Material(Shader.Find("AmbientLasers"));
            var lasers = TestWorld.Build(() => On<AmbientLasers>("Lasers", material).With("_particleCount", 3));
            EngineHost.RunFrames(2);

            var mesh = lasers.GetComponent<MeshFilter>().sharedMesh;
            // Three particles with four corners each give 3 × 4 = 12 vertices.
            Assert.Equal(12, mesh.vertices.Length);
            Assert.Equal(new Vector3(100, 100, 100), mesh.bounds.size);
            // Splits the vertex array into consecutive groups of four, one group per particle.
            foreach (var quad in Enumerable.Range(0, 3).Select(i => mesh.vertices.Skip(i * 4).Take(4).ToArray()))
            {
                // The x and y of each quad's corners are the fixed corner offsets in this order,
                // so the quad's placement is not carried in x and y.
                Assert.Equal(new[] { new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, -1), new Vector2(-1, 1) }, quad.Select(v => (Vector2)v));
                // All four corners of a quad share one z, while the tangent check below expects
                // three distinct tangents, one per particle.
                Assert.Single(quad.Select(v => v.z).Distinct());
            }
            Assert.Equal(3, mesh.tangents.Distinct().Count());
            Assert.Equal(Time.time, material.GetFloat("_ControlledTime"));
            // The expected aspect ratio is 1080 / 1920 = 0.5625, height over width.
            Assert.Equal(1080f / 1920f, material.GetFloat("_AspectRatio"));
        }

        [Fact]
        public void SurfaceParticlesRenderTheBodyIntoAPositionBufferAndFeedItToThePoints()
        {
            var drawPositions = Shader.Find("DrawPositions");
            Material blit = new Material(Shader.Find("Blit")), pointsMaterial = new Material(Shader.Find("Points"));
            // These are declared outside the build callback so it can assign them and the
            // assertions can read them afterwards.
            SkinnedMeshRenderer body = null;
            Camera camera = null;
            PositionUpdater updater = null;
            PointsRenderer points = null;
            EngineHost.Build(() =>
            {
                body = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
                camera = new GameObject("PositionsCamera").AddComponent<Camera>();
                updater = camera.gameObject.AddComponent<PositionUpdater>();
                // The positions camera starts inactive, and the first assertion after the frame
                // checks that it has been switched back on.
                camera.gameObject.SetActive(false);
                points = new GameObject("Points").AddComponent<PointsRenderer>().With("_material", pointsMaterial).With("_transform", body.transform);
                new GameObject("SurfaceParticles").AddComponent<SurfaceParticlesGPU>().With("_mesh", body).With("_rootJoint", body.transform)
                    .With("_drawPositionsShader", drawPositions).With("_camera", camera).With("_blitMaterial", blit)
                    .With("_positionsUpdater", updater).With("_pointsRenderer", points).With("_dim", 8);
            });
            EngineHost.RunFrames(1);

            var buffer = camera.targetTexture;
            Assert.True(camera.gameObject.activeSelf);
            // The _dim of 8 is expected to set both sides of the float position buffer: 8 × 8 in
            // ARGBFloat.
            Assert.Equal((8, 8, RenderTextureFormat.ARGBFloat), (buffer.width, buffer.height, buffer.format));
            // The body's material must now use the DrawPositions shader, which is what lets the
            // camera render positions instead of colors.
            Assert.Same(drawPositions, body.sharedMaterial.shader);
            Assert.Same(buffer, blit.GetTexture("_MainTex"));
            Assert.Same(pointsMaterial, points.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.NotNull(points.GetComponent<MeshFilter>().sharedMesh);

            // Sends the image callback by hand with null source and destination, so the updater
            // runs once without a real render.
            TestWorld.Message(updater, "OnRenderImage", null, null);
            EngineHost.RunFrames(1);
            // After the callback, the updater's own material is expected to read the camera's
            // buffer as _PositionsSource.
            Assert.Same(buffer, EngineHost.Get<Material>(updater, "_material").GetTexture("_PositionsSource"));
            // The points read buffer index 0 as current positions and index 2 as _PositionsOld.
            Assert.Same(updater.GetBuffer(0), pointsMaterial.GetTexture("_Positions"));
            Assert.Same(updater.GetBuffer(2), pointsMaterial.GetTexture("_PositionsOld"));
        }

        [Fact]
        public void WarpPulseScalesTheWormholeAndRunsTheFieldOfViewAlongItsCurveOnSpace()
        {
            var camera = TestWorld.Build(() =>
            {
                var wormhole = new GameObject("Wormhole").transform;
                var go = new GameObject("Camera");
                go.AddComponent<WarpPulse>().With("Wormhole", wormhole).With("FocalLength", AnimationCurve.Linear(0, 30, 1, 90));
                return go.AddComponent<Camera>();
            });
            EngineHost.RunFrames(1);
            // Before Space the camera keeps a field of view of 60, not the curve's first value of
            // 30.
            Assert.Equal(60f, camera.fieldOfView);

            Input.SimulateKey(KeyCode.Space, true);
            EngineHost.RunFrames(1);
            // Pressing Space restarts the curve at its start value of 30 and scales the wormhole
            // to 10 on each axis.
            Assert.Equal(30f, camera.fieldOfView);
            Assert.Equal(new Vector3(10, 10, 10), GameObject.Find("Wormhole").transform.localScale);
            EngineHost.RunSeconds(1f);
            // The curve runs from 30 at 0 to 90 at 1, so its midpoint is 60. Reaching 60 one
            // second after Space and 90 by 2.5 seconds means the pulse spans more than a second of
            // real time.
            Assert.Equal(60f, camera.fieldOfView, 1);
            EngineHost.RunSeconds(1.5f);
            Assert.Equal(90f, camera.fieldOfView, 0);
        }

        [Fact]
        public void AnimationSliderPlayedAgainStopsWhereStopIsCalled()
        {
            var slider = TestWorld.Build(() =>
            {
                var go = new GameObject("Slider");
                return go.AddComponent<AnimationSlider>().With("_anim", go.AddComponent<Animator>());
            });
            var animator = slider.GetComponent<Animator>();
            var progress = Animator.StringToHash("progress");
            slider.Play(1f, 2f, AnimationCurve.Linear(0, 0, 1, 1));
            EngineHost.RunSeconds(0.5f);
            // Calling Play again halfway through a run must not leave a second run going that
            // keeps changing progress after Stop.
            slider.Play();
            EngineHost.RunSeconds(0.5f);
            slider.Stop();
            var stoppedAt = animator.GetFloat(progress);
            EngineHost.RunSeconds(0.5f);
            // Progress read half a second after Stop must match the value taken at Stop.
            Assert.Equal(stoppedAt, animator.GetFloat(progress));
        }

        [Fact]
        public void SolrivexDanceStartedAgainOnKDuringItsMoveRunsTheMoveOnceFromTheFirstTarget()
        {
            var dance = TestWorld.Build(() =>
            {
                var go = new GameObject("Dance");
                var targets = new[] { new GameObject("A").transform, new GameObject("B").transform };
                // The first target stays at the origin and the second sits 4 units along x, so
                // center.position.x shows which target was reached.
                targets[1].position = Vector3.right * 4;
                return Scene.Add<SolrivexParticleDanceBehaviour>(go, ("_particleSystem", new GameObject("Particles").AddComponent<ParticleSystem>()),
                    ("_targetPositions", targets));
            });
            var center = EngineHost.Get<Transform>(dance, "_centerTransform");
            EngineHost.RunFrames(1);

            // K is held for 2 seconds, released for one frame and pressed again while the first
            // move may still be running.
            Input.SimulateKey(KeyCode.K, true);
            EngineHost.RunSeconds(2);
            Input.SimulateKey(KeyCode.K, false);
            EngineHost.RunFrames(1);
            Input.SimulateKey(KeyCode.K, true);
            EngineHost.RunSeconds(4.5f);
            // Ending at x = 4 after 4.5 seconds means the restarted move reached the second
            // target. Scene.NoExceptions then checks that the restart raised no errors.
            Assert.Equal(4f, center.position.x, 3);
            Scene.NoExceptions();
        }

        [Fact]
        public void WalkForwardSetsItsTriggerAndWalksAheadOnlyOnceActivated()
        {
            var walker = TestWorld.Build(() =>
            {
                var go = new GameObject("Walker");
                go.AddComponent<Animator>();
                // A 90 degree yaw turns the walker's forward axis to world +x.
                go.transform.rotation = Quaternion.Euler(0, 90, 0);
                return go.AddComponent<WalkForward>().With("_setAnimTrigger", "Walk").With("_speed", 2f);
            });
            // The trigger is checked right after the build, before any frame runs, so it has to be
            // set during setup.
            Assert.True(walker.GetComponent<Animator>().GetBool(Animator.StringToHash("Walk")));
            EngineHost.RunFrames(10);
            // Ten frames pass without Activate, and the walker must not have moved.
            Assert.Equal(Vector3.zero, walker.transform.position);

            walker.Activate();
            EngineHost.RunSeconds(0.5f);
            // At speed 2 for 0.5 seconds along +x the walker covers 2 × 0.5 = 1 unit.
            Assert.Equal(1f, walker.transform.position.x, 3);
        }

        [Fact]
        public void RotateToUserTurnsItsTransformTowardTheRaisedOneWhileActive()
        {
            var raise = ScriptableObject.CreateInstance<GameEventTransform>();
            // A one-element array holds the head transform created inside the build callback so it
            // can be used afterwards.
            var head = new Transform[1];
            var rotator = TestWorld.Build(() =>
            {
                head[0] = new GameObject("Head").transform;
                return new GameObject("Rotator").AddComponent<RotateToUser>().With("InputTransform", head[0]).With("_RaiseRotate", raise);
            });
            var user = new GameObject("User").transform;
            // With the head at the origin and the user at (0, 0, -3), facing the user gives
            // forward = (0, 0, -1).
            user.position = new Vector3(0, 0, -3);
            EngineHost.RunFrames(1);

            raise.Raise(null, user);
            Assert.Equal(-1f, head[0].forward.z, 4);
            // Once the component is disabled, the user moves to +x. If the head still turned,
            // forward.z would become 0, so an unchanged -1 shows the event is ignored.
            rotator.enabled = false;
            user.position = new Vector3(3, 0, 0);
            raise.Raise(null, user);
            Assert.Equal(-1f, head[0].forward.z, 4);
        }

        [Fact]
        public void SquareBoxDistanceTurnsOnDistanceFadeAndSendsItsPositionEachFrame()
        {
            var material = new Material(Shader.Find("SquareLaser"));
            var box = TestWorld.Build(() => On<SquareBoxDistance>("Box", material));
            EngineHost.RunFrames(1);
            box.transform.position = new Vector3(1, 2, 3);
            EngineHost.RunFrames(1);

            Assert.True(material.IsKeywordEnabled("DISTANCE_FADE"));
            // The position goes out as a Vector4 with w = 0, using the position set after the
            // first frame.
            Assert.Equal(new Vector4(1, 2, 3, 0), material.GetVector("_StartPosition"));
        }

        [Fact]
        public void EmitParticlesEmitsFiveHundredOnSpace()
        {
            var system = TestWorld.Build(() =>
            {
                // Play-on-awake is turned off so the particle count stays 0 until Space is
                // pressed.
                var ps = new GameObject("Burst").AddComponent<ParticleSystem>().With("m_PlayOnAwake", false);
                ps.gameObject.AddComponent<EmitParticles>().With("ps", ps);
                return ps;
            });
            EngineHost.RunFrames(1);
            Assert.Equal(0, system.particleCount);

            Input.SimulateKey(KeyCode.Space, true);
            EngineHost.RunFrames(2);
            // The Space press must add exactly 500 particles within two frames.
            Assert.Equal(500, system.particleCount);
        }

        [Fact]
        public void HoverAndRotateBobsWithinItsAmplitudeAroundWhereItStartedAndSpinsAtItsSpeed()
        {
            var rock = TestWorld.Build(() =>
            {
                var go = new GameObject("Rock");
                go.transform.localPosition = new Vector3(2, 0, 3);
                return go.AddComponent<HoverAndRotate>().With("_spinSpeedRange", new Vector2(10, 10))
                    .With("_hoverAmplitudeRange", Vector2.one).With("_hoverFrequencyRange", Vector2.one).transform;
            });
            // The position is moved after the build, and the x and z checks below expect 2 and 3
            // again, so the hover works from where the object started, not from its current
            // position.
            rock.localPosition = new Vector3(9, 9, 9);

            // The assertions treat each frame as 1/60 s. Then 377 frames last about 6.283 s, close
            // to 2π, long enough for a frequency of 1 to reach both the peak and the trough.
            var heights = Enumerable.Range(0, 377).Select(_ =>
            {
                EngineHost.RunFrames(1);
                Assert.Equal((2f, 3f), (rock.localPosition.x, rock.localPosition.z));
                return rock.localPosition.y;
            }).ToList();
            Assert.Equal(1f, heights.Max(), 3);
            Assert.Equal(-1f, heights.Min(), 3);
            // Spinning at 10 degrees per second for 377/60 s gives about 62.8 degrees.
            Assert.Equal(10f * 377 / 60, Quaternion.Angle(Quaternion.identity, rock.rotation), 0.1f);
        }

        [Fact]
        public void TranslateStarDrawsItsLineBetweenTheRaisedTransformsOnTheCometEvent()
        {
            GameEventTransform current = ScriptableObject.CreateInstance<GameEventTransform>(), target = ScriptableObject.CreateInstance<GameEventTransform>();
            var comet = ScriptableObject.CreateInstance<GameEvent>();
            var line = TestWorld.Build(() =>
            {
                var go = new GameObject("Star");
                var lr = go.AddComponent<LineRenderer>();
                go.AddComponent<TranslateStar>().With("lr", lr).With("_OnCurrentTransform", current).With("_OnTargetTransform", target).With("_TranslateComet", comet);
                return lr;
            });
            Transform from = new GameObject("From").transform, to = new GameObject("To").transform;
            from.position = new Vector3(1, 2, 3);
            to.position = new Vector3(4, 5, 6);
            EngineHost.RunFrames(1);

            current.Raise(null, from);
            target.Raise(null, to);
            // Raising the two transform events alone leaves the line's end point at zero. The line
            // is drawn only when the comet event fires.
            Assert.Equal(Vector3.zero, line.GetPosition(1));
            comet.Raise(null);
            Assert.Equal(new[] { from.position, to.position }, new[] { line.GetPosition(0), line.GetPosition(1) });
        }

        [Fact]
        public void ThrowObjectThrowsOneCopyPerClickTwoUnitsAheadPushedByItsForceInItsOwnAxes()
        {
            var ball = EngineHost.CreatePrefab("Ball");
            ball.AddComponent<Rigidbody>();
            TestWorld.Build(() =>
            {
                var go = new GameObject("Thrower") { layer = 9 };
                // Facing +x from (1, 0, 0), two units ahead is (3, 0, 0).
                go.transform.SetPositionAndRotation(new Vector3(1, 0, 0), Quaternion.Euler(0, 90, 0));
                var thrower = go.AddComponent<ThrowObject>();
                thrower.objectToThrow = ball;
                // The force acts along the thrower's local z, which the 90 degree yaw turns to
                // world +x.
                thrower.force = new Vector3(0, 0, 100);
                return thrower;
            });
            EngineHost.RunFrames(1);
            Input.SimulateKey(KeyCode.Mouse0, true);
            EngineHost.RunFrames(3);

            // Exactly one Rigidbody exists after three frames, so one click throws only one copy.
            var thrown = Assert.Single(Object.FindObjectsOfType<Rigidbody>());
            // The == operator is used, so the check goes through Vector3's own equality operator
            // rather than Assert.Equal.
            Assert.True(thrown.transform.position == new Vector3(3, 0, 0));
            Assert.True(thrown.velocity.normalized == Vector3.right);
            // The copy is expected to take the thrower's layer, 9.
            Assert.Equal(9, thrown.gameObject.layer);
        }

        [Fact]
        public void MovementLimiterLetsItsTransformMoveOnlyUpAndDown()
        {
            var rig = TestWorld.Build(() =>
            {
                var target = new GameObject("Rig").transform;
                target.position = new Vector3(1, 2, 3);
                new GameObject("Limiter").AddComponent<MovementLimiter>().m_MoveTransform = target;
                return target;
            });
            EngineHost.RunFrames(1);

            rig.SetPositionAndRotation(new Vector3(5, 6, 7), Quaternion.Euler(0, 45, 0));
            EngineHost.RunFrames(1);
            // From (1, 2, 3) moved to (5, 6, 7), only y keeps its new value: x and z return to 1
            // and 3.
            Assert.Equal(new Vector3(1, 6, 3), rig.position);
            // The 45 degree yaw is undone, and the rotation goes back to identity.
            Assert.Equal(Quaternion.identity, rig.rotation);
        }
    }
}
