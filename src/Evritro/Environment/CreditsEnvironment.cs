/*
 * Runs the credits sequence in the AR scene. After registering with ARSceneSetup the object stays
 * inactive until Show is called. Show sets the laser beam, hides the tilt-brush mesh and starts
 * ExtendBlack. ExtendBlack chains DOTween delayed calls around one captured camera transform:
 * shards over the camera feed, then figures placed in front of the player and animated, then the
 * figures fading out, the tilt brush drifting in, and finally the credits menu. The two placement
 * helpers briefly parent a transform to the camera to find a point ahead of it, then return it to
 * its former parent.
 */
using System;
using DG.Tweening;
using Evritro.AR;
using Evritro.GameElements.CaveFigures;
using Evritro.Networking;
using Evritro.UI;
using Evritro.VisualEffects;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.Environment
{
    public class CreditsEnvironment : MonoBehaviour
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private LaserBeamLevelController _laserBeam;
        [SerializeField] private Transform _offsetTransform;
        [SerializeField] private float _offsetFromCameraZ = 2f;
        [SerializeField] private CaveFigureAnimations[] _caveFigures;
        [SerializeField] private Renderer[] _figureRenderers;
        /// <summary>
        /// Seconds after the figures appear, which is 8 s into ExtendBlack, until the credits menu
        /// shows. The figure fade and the tilt-brush move are scheduled 10 s and 7 s before that,
        /// so with the default 20 they start at 18 s and 21 s and the menu appears at 28 s.
        /// </summary>
        [SerializeField] private float _replayMenuDelay = 20f;
        
        
        [Header("Black")]
        [SerializeField] private MeshRenderer _blachRenderer;
        [SerializeField] private CanvasGroup _blackCanvas;
        [SerializeField] private ParticleSystem _shards;
        [SerializeField] private GenerateARCameraFeed _arCameraFeed;
        private Material _particleShardsMaterial;
        [Header("TilrBrush")]
        [SerializeField] private Transform _tiltBrush;
        [SerializeField] private float _distance = 1f;
        private Material _tiltBrushMat;
        
        [Header("Listen to Events")] 
        [SerializeField] private GameEventFloat _timelineTimeEvent;


        private void Start()
        {
            _arSceneSetup.RegisterCreditsEnvironment(this);
            if (!_arCameraFeed)
            {
                Debug.LogError("Failed to get GenerateARCameraFeedComponent!");
            }

            _particleShardsMaterial = _shards.GetComponent<ParticleSystemRenderer>().material;

            this.gameObject.SetActive(false); //needs to be set active by an event
            // This still runs after SetActive(false), because deactivating the object does not
            // stop the current method. Renderer.material gives this renderer its own material
            // instance.
            _tiltBrushMat = _tiltBrush.GetComponent<MeshRenderer>().material;
        }
        
        [ContextMenu("TriggerShow")]
        public void Show()
        {
            this.gameObject.SetActive(true);
            _laserBeam.SetLaserBeamLevel(2, true);
            // A zero-duration fade hides the tilt brush at once, so it can fade in from 0 later.
            _tiltBrushMat.DOFade(0f, "_TintColor", 0f);
            ExtendBlack();
        }

        /// <summary>
        /// Context-menu entry that repeats the tilt-brush step of ExtendBlack against Camera.main:
        /// move it in front of the camera, set the tint alpha to 0, then fade it to 0.53 over 5 s.
        /// </summary>
        [ContextMenu("SetTiltBrush")]
        public void SetTiltBrush()
        {
            var cam = Camera.main.transform;
            SetObjectsCloseToPlayer(_tiltBrush, cam, _distance);
            _tiltBrushMat = _tiltBrush.GetComponent<MeshRenderer>().material;
            _tiltBrushMat.DOFade(0f, "_TintColor", 0f);
            _tiltBrushMat.DOFade(0.53f, "_TintColor", 5f).SetEase(Ease.Linear);
        }
        
        private void ExtendBlack()
        {
            _offsetTransform.gameObject.SetActive(false);
            _blackCanvas.alpha = 0f;
            var arManager = _arSceneSetup.ArManager;
            // Uses the AR manager's camera when there is one, otherwise Camera.main. Every delayed
            // call below reads this same transform, so each one uses the camera pose at the moment
            // it runs.
            var cam = arManager ? 
                arManager.GetActiveCamera().transform : Camera.main.transform;
            _shards.Play();
            _particleShardsMaterial.SetTexture("_BackgroundTex", _arCameraFeed.GetCameraFeed());
            _shards.transform.LookAt(cam, Vector3.up);
            
            var camPos = cam.transform.position;
            // Dropping y puts the black mesh on the y = 0 plane under the camera. For example, a
            // camera at (1, 1.6, 3) gives (1, 0, 3).
            camPos.y = 0;
            _blachRenderer.transform.position = camPos;

            // After 8 s the black mesh is removed and the canvas jumps to fully opaque, then fades
            // out over 2 s.
            DOVirtual.DelayedCall(8f, () =>
            {
                _blachRenderer.gameObject.SetActive(false);
                _blackCanvas.alpha = 1f;
                _offsetTransform.gameObject.SetActive(true);
             
                _blackCanvas.DOFade(0f, 2f); //for playstate
                SetFiguresCloseToPlayer(cam);
                foreach (var caveFigure in _caveFigures)
                {
                    caveFigure.TriggerAnimations();
                }

                DOVirtual.DelayedCall(_replayMenuDelay - 10f, () =>
                {
                    // The laser-level call sits inside this loop, so it runs once per renderer and
                    // not at all when the array is empty.
                    foreach (var renderer in _figureRenderers)
                    {
                        renderer.material.DOFloat(0f, "_TransitionPhase", 2f);
                        _laserBeam.SetLaserBeamLevel(0, true);
                    }
                });

                DOVirtual.DelayedCall(_replayMenuDelay - 7f, () =>
                {
                    _tiltBrushMat.DOFade(0.53f, "_TintColor", 5f).SetEase(Ease.Linear);
                    SetObjectsCloseToPlayer(_tiltBrush, cam, _distance);
                });
                
                DOVirtual.DelayedCall(_replayMenuDelay, () =>
                {
                    UIStateMachine.Instance.PlayState.ShowCreditsMenu();
                });
            });
        }

        /// <summary>
        /// Places the figure group _offsetFromCameraZ ahead of the camera but keeps its old height.
        /// While parented to the camera it keeps only its pitch relative to the camera; it then
        /// returns to its parent with its old y and zero local rotation.
        /// </summary>
        private void SetFiguresCloseToPlayer(Transform cam)
        {
            var posy = _offsetTransform.position.y;
            var parent = _offsetTransform.parent;
            _offsetTransform.SetParent(cam);
            _offsetTransform.localPosition = Vector3.zero;
            _offsetTransform.localEulerAngles = Vector3.Scale(_offsetTransform.localEulerAngles, Vector3.right);
            _offsetTransform.localPosition += Vector3.forward * _offsetFromCameraZ;
            _offsetTransform.SetParent(parent);
            _offsetTransform.position = new Vector3(_offsetTransform.position.x, posy, _offsetTransform.position.z);
            _offsetTransform.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Starts the object dist in front of the camera, turned 180° so it faces the camera. It
        /// then tweens over 4 s to the same spot at local height 1.8 in its parent. Its rotation is
        /// cut to local yaw at once, while the move is still running.
        /// </summary>
        private void SetObjectsCloseToPlayer(Transform offset, Transform cam, float dist)
        {
            var posy = offset.position.y;
            var parent = offset.parent;
            var eulerAngles = offset.localEulerAngles;
            offset.SetParent(cam);
            offset.localPosition = Vector3.zero;
            offset.localEulerAngles = Vector3.zero + new Vector3(0f, 180f, 0f);
            offset.localPosition += Vector3.forward * dist;
            var worldPos = offset.position;
            offset.SetParent(parent);
            offset.localPosition = new Vector3(offset.localPosition.x, 1.8f, offset.localPosition.z);
            var worldPos2 = offset.position;
            offset.position = worldPos;
            offset.DOMove(worldPos2, 4f).SetEase(Ease.Linear);
            offset.localEulerAngles = Vector3.Scale(offset.localEulerAngles, Vector3.up);
        }

        private void OnTimelineTime(UnityEngine.Object o, float f)
        {
            TimeSpan t = TimeSpan.FromSeconds(f);
            string hms = string.Format("{0:D2}:{1:D2}:{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
        }

        private void OnEnable()
        {
            _timelineTimeEvent.AddAction(this, OnTimelineTime, false);
        }

        private void OnDisable()
        {
            _timelineTimeEvent.RemoveAction(this, OnTimelineTime);
        }
        
        private void OnDestroy()
        {
            _timelineTimeEvent.RemoveAction(this, OnTimelineTime);
        }
    }
}
