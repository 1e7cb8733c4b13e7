/*
 * Runs the second universe scene. It registers with ARSceneSetup and stays inactive until Show.
 * Show hides the cave, switches the camera from the AR feed to a skybox, aims the big planet at
 * the camera and starts the Solrivex sequence. It also hooks into Universe1's wormhole scenario.
 * When that completes, _offset travels toward the camera for _duration seconds and the black hole
 * fades to black near the end, which leads to Disappear. Disappear can also be reached through the
 * debug-skip event. It restores the camera feed, stops the tweens, deactivates the object and
 * raises the back-to-real-world event.
 */
using System;
using DG.Tweening;
using Evritro.AR;
using Evritro.UI;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Animations;

namespace Evritro.Environment
{
    public class Universe2Environment : MonoBehaviour
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;

        [SerializeField] private AimConstraint _bigPlanetAim;

        [Header("Blackhole")]
        [SerializeField] private Material _skybox;
        [SerializeField] private MeshRenderer _blackholeMeshRenderer;
        [SerializeField] private Material _blackHoleMat;
        [SerializeField] private float _boundsMultiplier = 1f;

        [Header("Solrivex")]
        [SerializeField] private SolrivexParticleDanceBehaviour _solrivexBehaviour;

        [Header("Transititon")] [SerializeField]
        private Transform _offset;
        [SerializeField] private Transform _offsetEnd;
        [SerializeField] private AnimationCurve _easeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        
        [Header("Listen to Events")]
        [SerializeField] private GameEvent _debugSkipClicked;
        [SerializeField] private GameEventFloat _timelineTimeEvent;
        [Header("Raise Events")]
        [SerializeField] private GameEvent _onBackToRealWorld;
        
        private Camera _camera;

        /// <summary>
        /// Length in seconds of the offset move after the wormhole completes. The black-hole fade
        /// starts 3 s before this ends.
        /// </summary>
        private float _duration = 88f;

        private void Start()
        {
            _arSceneSetup.RegisterUniverse2Environment(this);
            this.gameObject.SetActive(false);
            
            // Sets the render bounds of the black-hole mesh to a cube of side 11.28 ×
            // _boundsMultiplier around its origin, for example 22.56 with a multiplier of 2.
            // Because this is sharedMesh, every renderer of that mesh gets these bounds.
            var baseScale = 11.28f * _boundsMultiplier;
            var bounds = new Bounds(
                new Vector3(0f, 0f, 0f),
                new Vector3(baseScale, baseScale, baseScale)
            );
            _blackholeMeshRenderer.GetComponent<MeshFilter>().sharedMesh.bounds = bounds;
        }

        public void Show()
        {
            _debugSkipClicked.AddAction(this, OnDebugButtonClicked);
            _timelineTimeEvent.AddAction(this, OnTimelineTime, false);

            _camera = _arSceneSetup.ArManager.GetActiveCamera();
            _camera.farClipPlane = 5000;

            _arSceneSetup.CaveEnvironment.Hide();
            SetSkybox();
            
            this.gameObject.SetActive(true);
            
            
            var camTransform = _camera.transform;
            // A single source with full weight makes the camera the big planet's only aim target.
            var source = new ConstraintSource()
            {
                sourceTransform = camTransform,
                weight = 1
            };
            _bigPlanetAim.AddSource(source);
            _bigPlanetAim.constraintActive = true;
            
            
            
            // Subscribed with +=, so Universe1's own handler stays in the list.
            _arSceneSetup.Universe1Environment.GetWormholeScenario.OnWormholeComplete += OnWormholeComplete;
            _solrivexBehaviour.StartSequence();
            var light = _arSceneSetup.CaveEnvironment.GetEnvironmentLight();
            light.intensity = 8f;
            light.color = Color.white;
        }

        private void OnDestroy()
        {
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
            _timelineTimeEvent.RemoveAction(this, OnTimelineTime);
        }

        private void OnWormholeComplete()
        {
            // The target is the camera position read once here, not a moving target. With
            // _duration at 88, the colour fade starts at 85 s, lasts 1 s and calls Disappear at
            // about 86 s.
            _offset.DOMove(_camera.transform.position, _duration).SetDelay(0).SetEase(_easeCurve);
            _blackholeMeshRenderer.material.DOColor(Color.black, 1f).SetDelay(_duration - 3f).OnComplete(Disappear);
        }

        private void OnTimelineTime(UnityEngine.Object o, float f)
        {
            TimeSpan t = TimeSpan.FromSeconds(f);
            string hms = string.Format("{0:D2}:{1:D2}:{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
        }

        private void Disappear()
        {
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
            _timelineTimeEvent.RemoveAction(this, OnTimelineTime);
            // Removes only this handler, so Universe1's own still runs when the wormhole completes.
            _arSceneSetup.Universe1Environment.GetWormholeScenario.OnWormholeComplete -= OnWormholeComplete;
            
            _arSceneSetup.ArManager.EnableCameraFeed(true);
            // Stops the offset tween that is still running if Disappear comes from a debug skip or
            // the colour fade, and a pending colour fade, so it cannot call Disappear again.
            _offset.DOKill();
            _blackholeMeshRenderer.material.DOKill();
            this.gameObject.SetActive(false);
            _onBackToRealWorld.Raise(this);
        }

        private void SetSkybox()
        {
            Debug.Log(RenderSettings.skybox.name);
            // Turning off the AR feed and clearing with the skybox lets _skybox show behind the
            // scene. Disappear turns the feed back on.
            _arSceneSetup.ArManager.EnableCameraFeed(false);
            _arSceneSetup.ArManager.GetActiveCamera().clearFlags = CameraClearFlags.Skybox;
            
            RenderSettings.skybox = _skybox;
        }

        private void OnDebugButtonClicked(UnityEngine.Object sender)
        {
            Disappear();
        }
    }
}
