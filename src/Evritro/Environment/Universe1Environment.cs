/*
 * Runs the first universe scene. It registers with ARSceneSetup and stays inactive until Show,
 * which subscribes its handlers, moves the cave under the earth node and starts the cloud,
 * platform and clipping tweens. Timeline events drive the animation slider and start the wormhole.
 * The wormhole scenario calls back at two points. When in warp, this class unsubscribes, raises
 * the Universe2 transition event and stops the slider. When complete, it deactivates and clears
 * the scenario's callbacks. The debug-skip event forces the in-warp path and then asks the
 * scenario to skip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Evritro.AR;
using Evritro.Networking;
using Evritro.UI;
using Evritro.VisualEffects;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.Environment
{
    public class Universe1Environment : MonoBehaviour
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private WormholeScenario _wormholeScenario;
        [SerializeField] private Teleport _teleport;
        [SerializeField] private Transform _earthNode;
        [SerializeField] private AnimationSlider _animationSlider;

        [SerializeField] private Animation _cloudsAnim;
        /// <summary>
        /// Cached ID of the global cloud-fade shader value. Start sets it to 1 for full cloud
        /// cover, and Show later tweens it to 0.
        /// </summary>
        private readonly int _cloudTransitionGlobalID = Shader.PropertyToID("_CloudFadeGlobal");
        
        [Header("Listen to Events")]
        [SerializeField] private GameEvent _debugSkipClicked;
        [SerializeField] private GameEventFloat _startWormhole;
        [SerializeField] private GameEventFloat _hideObjectsEvent;
        [SerializeField] private GameEventFloat _leoReachedEvent;
        [Space]
        [SerializeField] private GameEventFloat _leoAnimEvent;
        [SerializeField] private GameEventFloat _timelineTimeEvent;
        [Header("Raise Events")]
        [SerializeField] private GameEvent _onTransitionToUniverse2;
        
        private Coroutine _teleportCoroutine;
        private Light _caveLight;

        public Transform EarthNode => _earthNode;

        public WormholeScenario GetWormholeScenario => _wormholeScenario;

        private void Start()
        {
            Shader.SetGlobalFloat(_cloudTransitionGlobalID, 1f); //cloudsFullCover
            
            _arSceneSetup.RegisterUniverse1Environment(this);
            this.gameObject.SetActive(false);
            
        }

        private void OnDestroy()
        {
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
            _startWormhole.RemoveAction(this, OnStartWormhole);
            _leoAnimEvent.RemoveAction(this, OnLeoAnimUpdate);
            _timelineTimeEvent.RemoveAction(this, OnTimelineTime);
        }

        public void Show()
        {
            _debugSkipClicked.AddAction(this, OnDebugButtonClicked);
            _startWormhole.AddAction(this, OnStartWormhole, false);
            _leoAnimEvent.AddAction(this, OnLeoAnimUpdate, false);
            _timelineTimeEvent.AddAction(this, OnTimelineTime, false);
            
            // Raises the far clip plane to 10000 so distant objects in this scene are not clipped.
            _arSceneSetup.ArManager.GetActiveCamera().farClipPlane = 10000;
            
            _wormholeScenario.SetARSceneSetup(_arSceneSetup);
            _wormholeScenario.SetARManager(_arSceneSetup.ArManager);
            this.gameObject.SetActive(true);
            _wormholeScenario.OnWormholeInWarp += OnWormholeInWarp;
            _wormholeScenario.OnWormholeComplete += OnWormholeComplete;
            _animationSlider.EnableAnimator = true;
            
            // SetParent keeps world pose by default, so the cave moves under the earth node
            // without jumping. The light is reparented to the cave platform.
            _arSceneSetup.CaveEnvironment.transform.SetParent(EarthNode);
            
            _caveLight = _arSceneSetup.CaveEnvironment.GetEnvironmentLight();
            _caveLight.transform.SetParent(_arSceneSetup.CavePlatform.transform);

            _cloudsAnim.Stop(); //cloudsHidden
            // The clouds stop now and play 2 s later. The "Clouds" state speed set on the next
            // line is already in place when they play, so they run at half speed.
            DOVirtual.DelayedCall(2, () => { _cloudsAnim.Play();});
            _cloudsAnim["Clouds"].speed = 0.5f;
            
            var mat = _arSceneSetup.CaveEnvironment.CavePlatform.GetComponent<MeshRenderer>().material;
            // After a 5 s delay, the platform's own material instance drives _TransitionPhase
            // linearly to 0 over 3 s.
            mat.DOFloat(0, "_TransitionPhase", 3).SetEase(Ease.Linear).SetDelay(5);


            // The global cloud value runs from 1 to 0 over 15 s after a 25 s delay, that is from
            // 25 s to 40 s after Show.
            DOVirtual.Float(1, 0, 15, x =>
            {
                Shader.SetGlobalFloat(_cloudTransitionGlobalID, x);
            }).SetDelay(25); 
            var cam = _arSceneSetup.ArManager.GetActiveCamera();
            DOVirtual.Float(0.01f, 1f, 2f, x => { cam.nearClipPlane = x; }); 
        }

        private void OnTimelineTime(UnityEngine.Object o, float f)
        {
            TimeSpan t = TimeSpan.FromSeconds(f);
            // TimeSpan.Minutes drops whole hours. So 75.5 s logs "01:15:500", and 3675.5 s logs
            // the same text.
            string hms = string.Format("{0:D2}:{1:D2}:{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
            Debug.Log(hms);
        }

        private void OnLeoAnimUpdate(UnityEngine.Object o, float f)
        {
            _animationSlider.SetPosition(f);
        }

        private void OnStartWormhole(UnityEngine.Object sender, float timelineSecs)
        {
            _wormholeScenario.gameObject.SetActive(true);
            _wormholeScenario.StartWormholeScenario(Time.time);
        }
        
        /// <summary>
        /// Teleports relative to the AR camera up to 100 times, the first after 3 s and each later
        /// one after secs.
        /// </summary>
        private IEnumerator RandomSolrivexTeleport(float secs)
        {
            float waitSecs;
            for (int i = 0; i < 100; i++)
            {
                waitSecs = (i > 0) ? secs : 3f;
                yield return new WaitForSeconds(waitSecs);
                _teleport.TeleportToNewLocation(_arSceneSetup.ArManager.GetActiveCamera().transform);
            }
        }

        private void OnWormholeInWarp()
        {
            // After this, timeline and debug events no longer reach this class, so the debug path
            // cannot run the in-warp step a second time.
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
            _startWormhole.RemoveAction(this, OnStartWormhole);
            _leoAnimEvent.RemoveAction(this, OnLeoAnimUpdate);
            _timelineTimeEvent.RemoveAction(this, OnTimelineTime);
            
            _onTransitionToUniverse2.Raise(this);
            _animationSlider.Stop();
        }

        private void OnWormholeComplete()
        {
            _debugSkipClicked.RemoveAction(this, OnDebugButtonClicked);
            this.gameObject.SetActive(false);
            
            Debug.Log("OnWormholeComplete");
            // Assigning null drops every handler on these two callbacks, not only this class's
            // handlers.
            _wormholeScenario.OnWormholeComplete = null;
            _wormholeScenario.OnWormholeInWarp = null;
            // The coroutine is stopped only if StartSolrivexTeleport started it.
            if (_teleportCoroutine != null) StopCoroutine(_teleportCoroutine);
        }

        private void StartSolrivexTeleport()
        {
            Debug.Log("SolrivexTeleport started");
            _teleportCoroutine = StartCoroutine(RandomSolrivexTeleport(8f));
        }

        private void OnDebugButtonClicked(UnityEngine.Object sender)
        {
            // Runs the in-warp step itself before the scenario skips, so the Universe2 transition
            // is still raised when the wormhole is skipped.
            OnWormholeInWarp();
            _wormholeScenario.DebugSkip();
        }

        private void OnFirstPlayFinished()
        {
            // Clearing the callback first stops the end of this second play from calling this
            // method again.
            _animationSlider.OnPlayFinished = null;
            _animationSlider.Play(1f, 40f, AnimationCurve.Linear(0f, 0f, 1f, 1f)); 
        }
    }
}
