/*
 * Checks components that react to Temple GameEvent assets. Each test creates its event assets with
 * ScriptableObject.CreateInstance and wires them into components by field name. It then raises
 * them and advances simulated time to check activation, audio volume, light, movement and particle
 * effects. The shared _event is made fresh after TestWorld.Reset in the constructor, so listeners
 * from an earlier test cannot hear it. Animator state behaviours are driven by calling
 * OnStateEnter and OnStateUpdate directly with default state info and layer 0, and no animator
 * controller runs them.
 */
using System.Linq;
using Evritro.Animators;
using Evritro.GameElements;
using Evritro.GameElements.Audio;
using Temple.GameEvents;
using UnityEngine;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 32: the event helpers.</summary>
    public class EventHelperTests
    {
        /// <summary>
        /// This is the main trigger in most tests; some tests create extra events for stop, start
        /// or cave-gone signals.
        /// </summary>
        private readonly GameEvent _event;

        public EventHelperTests()
        {
            TestWorld.Reset();
            _event = ScriptableObject.CreateInstance<GameEvent>();
        }

        /// <summary>
        /// Adds an AudioSource with a new clip to go; every audio component in these tests gets its
        /// source this way.
        /// </summary>
        private static AudioSource Source(GameObject go)
        {
            var source = go.AddComponent<AudioSource>();
            source.clip = new AudioClip();
            return source;
        }

        [Fact]
        public void OneEventShowsItsObjectPlaysItsSoundAndFadesOutItsLight()
        {
            GameObject debris = null;
            AudioSource rumble = null;
            Light torch = null;
            // The callback returns nothing, so the objects it creates are captured in the locals
            // above.
            EngineHost.Build(() =>
            {
                debris = new GameObject("Debris");
                debris.AddComponent<ActivateOnGameEvent>().With("_onActivate", _event);
                var sound = new GameObject("Rumble");
                rumble = Source(sound);
                sound.AddComponent<AudioTrigger>().With("_play", _event);
                torch = new GameObject("Torch").AddComponent<Light>();
                torch.gameObject.AddComponent<DisableLightOnGameEvent>().With("_onActivate", _event).With("_duration", 0.5f);
            });
            // The activator has already hidden its object during Build, before any event.
            Assert.False(debris.activeSelf);

            // One Raise reaches all three listeners in the same call; no frame runs before the
            // checks.
            _event.Raise(null);
            Assert.True(debris.activeSelf);
            Assert.True(rumble.isPlaying);
            Assert.True(torch.gameObject.activeSelf);

            // 0.6 s covers the 0.5 s _duration. By then the intensity must be exactly 0 and the
            // torch object switched off.
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(0f, torch.intensity);
            Assert.False(torch.gameObject.activeSelf);
        }

        [Fact]
        public void ADeactivatingListenerLeavesItsTargetAsItIsUntilTheEventAndItsDelay()
        {
            var target = TestWorld.Build(() =>
            {
                var door = new GameObject("Door");
                // With _activationType 1 the listener acts on the door instead of itself,
                // deactivating it 0.5 s after the event.
                new GameObject("Listener").AddComponent<ActivateOnGameEvent>().With("_onActivate", _event)
                    .With("_activationType", 1).With("_activateObject", door).With("_activationDelay", 0.5f);
                return door;
            });
            // A frame passes before the event, and the door must still be active.
            EngineHost.RunFrames(1);
            Assert.True(target.activeSelf);

            _event.Raise(null);
            // At 0.3 s the 0.5 s delay is still running, so the door stays active; the next 0.3 s
            // takes the total to 0.6 s, past the delay.
            EngineHost.RunSeconds(0.3f);
            Assert.True(target.activeSelf);
            EngineHost.RunSeconds(0.3f);
            Assert.False(target.activeSelf);
        }

        [Fact]
        public void AudioTriggerFadesInFromSilenceStopsAfterItsFadeOutAndPlaysOnWhenStartedDuringIt()
        {
            var stop = ScriptableObject.CreateInstance<GameEvent>();
            var source = TestWorld.Build(() =>
            {
                var go = new GameObject("Hum");
                var s = Source(go);
                go.AddComponent<AudioTrigger>().With("_play", _event).With("_stop", stop).With("_fadeDuration", 1f);
                return s;
            });

            // Play starts at volume 0 and reaches 1 once the 1 s fade is over.
            _event.Raise(null);
            Assert.Equal(0f, source.volume);
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(1f, source.volume);

            // Stop fades out over the same 1 s: at 0.5 s the source is still playing, and at 1.1 s
            // it has stopped.
            stop.Raise(null);
            EngineHost.RunSeconds(0.5f);
            Assert.True(source.isPlaying);
            EngineHost.RunSeconds(0.6f);
            Assert.False(source.isPlaying);

            // Play, then an immediate stop, then play again 0.5 s into the fade-out. The source
            // must keep playing and climb back to full volume rather than stop when the earlier
            // fade-out would have ended.
            _event.Raise(null);
            stop.Raise(null);
            EngineHost.RunSeconds(0.5f);
            _event.Raise(null);
            EngineHost.RunSeconds(1.1f);
            Assert.True(source.isPlaying);
            Assert.Equal(1f, source.volume);
        }

        [Fact]
        public void BackForthMoverFollowsItsEventToAndFroFacingAheadAndRestartsOnTheNextOne()
        {
            var start = ScriptableObject.CreateInstance<GameEventFloat>();
            var mover = TestWorld.Build(() =>
            {
                var herd = new GameObject("Herd").transform;
                var from = new GameObject("From").transform;
                var to = new GameObject("To").transform;
                var animal = new GameObject("Animal").transform;
                from.SetParent(herd);
                to.SetParent(herd);
                animal.SetParent(herd);
                // Only To is moved. From and Animal stay at the herd's origin, so the path runs
                // along local z from 0 to 2.
                to.localPosition = new Vector3(0, 0, 2);
                animal.gameObject.AddComponent<BackForthMover>().With("_from", from).With("_to", to).With("_duration", 1f).With("_startTrigger", start);
                return animal;
            });
            // One frame runs first, so the mover is set up before its trigger is raised.
            EngineHost.RunFrames(1);

            // GameEventFloat carries a float along with the sender; here it is 0.
            start.Raise(null, 0f);
            // 1.05 s into a 1 s leg, the animal is near the far end (z from 1.8 to 2) and already
            // faces back toward From (forward.z about -1).
            EngineHost.RunSeconds(1.05f);
            Assert.InRange(mover.localPosition.z, 1.8f, 2f);
            Assert.Equal(-1f, mover.forward.z, 3);
            // 1.5 s in total is halfway back, so z is about 1 to one decimal place.
            EngineHost.RunSeconds(0.45f);
            Assert.Equal(1f, mover.localPosition.z, 1);

            // A second Raise starts the run over from From, so after another 1.05 s the animal is
            // again at the far end.
            start.Raise(null, 0f);
            EngineHost.RunSeconds(1.05f);
            Assert.InRange(mover.localPosition.z, 1.8f, 2f);
        }

        [Fact]
        public void CaveDebrisEmitsFromEachRendererOnCollapseAndFadesOutWhenTheCaveIsGoneOrAfterThirtySeconds()
        {
            var gone = ScriptableObject.CreateInstance<GameEvent>();
            var prefab = EngineHost.CreatePrefab("Debris");
            // The prefab has a root system and a Dust child whose shape emits from a MeshRenderer;
            // neither plays on awake.
            prefab.AddComponent<ParticleSystem>().With("m_PlayOnAwake", false);
            var dust = new GameObject("Dust");
            dust.transform.SetParent(prefab.transform);
            var shape = dust.AddComponent<ParticleSystem>().With("m_PlayOnAwake", false).shape;
            shape.shapeType = ParticleSystemShapeType.MeshRenderer;
            MeshRenderer[] rocks = null;
            var caves = TestWorld.Build(() =>
            {
                rocks = new[] { "RockA", "RockB" }.Select(n => new GameObject(n).AddComponent<MeshRenderer>()).ToArray();
                return new[] { gone, null }.Select(e => new GameObject("Cave").AddComponent<CaveDebrisParticles>().With("_onCaveCollapse", _event)
                    .With("_onCaveIsGone", e).With("_debrisParticlePrefab", prefab.GetComponent<ParticleSystem>()).With("_meshRenderers", rocks)).ToArray();
            });
            var systems = rocks.SelectMany(r => r.GetComponentsInChildren<ParticleSystem>()).ToArray();
            // 8 systems = 2 caves × 2 rocks × 2 systems per prefab copy, so each cave has placed
            // one copy under each rock.
            Assert.Equal(8, systems.Length);
            // Dust's parent is the prefab copy, and that copy's parent is the rock, so each Dust
            // must emit from the rock it sits under.
            Assert.All(systems.Where(p => p.name == "Dust"), p => Assert.Same(p.transform.parent.parent.GetComponent<MeshRenderer>(), p.shape.meshRenderer));

            _event.Raise(null);
            EngineHost.RunSeconds(1f);
            Assert.All(systems, s => Assert.True(s.isPlaying));

            // Only caves[0] has the gone event. 5.1 s after it, that cave is destroyed and its 4
            // systems have been removed, while caves[1], whose _onCaveIsGone is null, keeps its 4.
            gone.Raise(null);
            EngineHost.RunSeconds(5.1f);
            // These asserts use Unity's bool conversion of a UnityEngine.Object, which is false
            // once the object is destroyed.
            Assert.False(caves[0]);
            Assert.True(caves[1]);
            Assert.Equal(4, rocks.Sum(r => r.GetComponentsInChildren<ParticleSystem>().Length));

            // Thirty more seconds end the second cave as well and remove every particle system.
            // The rocks themselves must survive.
            EngineHost.RunSeconds(30f);
            Assert.False(caves[1]);
            Assert.Empty(rocks.SelectMany(r => r.GetComponentsInChildren<ParticleSystem>()));
            Assert.All(rocks, r => Assert.True(r));
        }

        [Fact]
        public void LookAtCameraWaitsForAMainCameraThenFacesIt()
        {
            var looker = TestWorld.Build(() => new GameObject("Mask").AddComponent<LookAtCamera>().transform);
            EngineHost.RunFrames(1);
            // With no main camera yet, the looker keeps its identity rotation.
            Assert.Equal(Quaternion.identity, looker.rotation);

            EngineHost.Build(() =>
            {
                var camera = new GameObject("Camera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
                // The camera is 5 units along +x from the looker at the origin, so facing it means
                // forward.x is 1.
                camera.transform.position = new Vector3(5, 0, 0);
            });
            EngineHost.RunFrames(1);
            Assert.Equal(1f, looker.forward.x, 4);
        }

        [Fact]
        public void AnimatorRandomBehavioursPickInTheirRangeRoundedOnceOrWithoutRepeats()
        {
            var animator = TestWorld.Build(() => new GameObject("Figure").AddComponent<Animator>());
            // A range of 2 to 4 rounded to an integer allows only 2, 3 or 4.
            var randomFloat = TestWorld.StateBehaviour<AnimatorRandomFloat>(("_floatRange", new Vector2(2, 4)), ("_roundToInt", true), ("_onlyOnce", true));
            var randomInt = TestWorld.StateBehaviour<AnimatorRandomInt>(("_intMax", 3));

            randomFloat.OnStateEnter(animator, default, 0);
            Assert.Contains(animator.GetFloat(Animator.StringToHash("fRandom")), new[] { 2f, 3f, 4f });
            EngineHost.RunFrames(1);
            // _onlyOnce means the behaviour is gone after one pick: a frame later it converts to
            // false.
            Assert.False(randomFloat);

            // 40 picks with _intMax 3 must stay within 0 to 3 and never repeat the previous value.
            var picks = Enumerable.Range(0, 40).Select(_ =>
            {
                randomInt.OnStateEnter(animator, default, 0);
                return animator.GetInteger(Animator.StringToHash("iRandom"));
            }).ToList();
            Assert.All(picks, p => Assert.InRange(p, 0, 3));
            // The first pick must not be 0, the integer the parameter reads before any pick.
            Assert.NotEqual(0, picks[0]);
            Assert.All(picks.Zip(picks.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void AnimatorLayerWeightBehavioursEaseTheirLayersTowardTheirBool()
        {
            var animator = TestWorld.Build(() => new GameObject("Figure").AddComponent<Animator>());
            var weight = TestWorld.StateBehaviour<AnimatorSetLayerWeight>(("_boolParameterName", "bLook"), ("_weightMax", 0.5f));
            var weights = TestWorld.StateBehaviour<AnimatorSetLayerWeights>(("_boolParameterName", "bDance"), ("_layerA", 2), ("_layerB", 3));
            // Each step runs one frame and then calls OnStateUpdate on both behaviours.
            void Update(int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    EngineHost.RunFrames(1);
                    foreach (var behaviour in new StateMachineBehaviour[] { weight, weights }) behaviour.OnStateUpdate(animator, default, 0);
                }
            }

            animator.SetBool(Animator.StringToHash("bLook"), true);
            Update(1);
            // The expected weight is 0.5 × 5 / 60 ≈ 0.0417. One 1/60 s frame moves the layer by 5
            // times _weightMax per second.
            Assert.Equal(0.5f * 5f / 60f, animator.GetLayerWeight(1), 4);
            Update(120);
            Assert.Equal(0.5f, animator.GetLayerWeight(1), 3);
            // While bDance is false, layer A (2) sits at 0 and layer B (3) at 1.
            Assert.Equal((0f, 1f), (animator.GetLayerWeight(2), animator.GetLayerWeight(3)));

            animator.SetBool(Animator.StringToHash("bLook"), false);
            animator.SetBool(Animator.StringToHash("bDance"), true);
            // After the bools switch, layer 1 eases back to 0 and layers 2 and 3 swap weights.
            Update(120);
            Assert.Equal(0f, animator.GetLayerWeight(1), 3);
            Assert.Equal(1f, animator.GetLayerWeight(2), 3);
            Assert.Equal(0f, animator.GetLayerWeight(3), 3);
        }

        [Fact]
        public void AutoRotateTurnsByItsDegreesPerSecond()
        {
            var rotor = TestWorld.Build(() => new GameObject("Rotor").AddComponent<AutoRotate>().With("_rotation", new Vector3(0, 90, 0)).transform);
            // 30 frames at 90° per second give 45°, which holds with 1/60 s frames: 30 / 60 × 90 =
            // 45.
            EngineHost.RunFrames(30);
            Assert.Equal(45f, rotor.eulerAngles.y, 3);
        }
    }
}
