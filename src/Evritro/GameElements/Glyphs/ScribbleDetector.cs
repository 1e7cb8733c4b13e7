/*
 * Limits a torchlight glyph detector to the times when the AR camera is inside a hidden bounding
 * mesh. The camera transform is fetched only when the start-experience event fires, and until then
 * Update does nothing. After that, each frame checks the camera position against the bounds
 * renderer's world bounds. Outside them, tracking is stopped; inside, the base update runs. A
 * second tracking start switches the detector off.
 */
using System;
using Evritro.AR;
using Evritro.GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Evritro.GameElements.Glyphs
{
    public class ScribbleDetector : GlyphTorchlightDetector
    {
        [SerializeField] private MeshRenderer _boundRenderer;
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private bool _foundPlayer;

        [FormerlySerializedAs("StartExperienceEvent")]

        [HeaderAttribute("Listen to Events")]
        [SerializeField] private GameEventPose _startExperienceEvent;
        
        private Transform _camera;

        private int count = 0;
        
        private void Awake()
        {
            _startExperienceEvent.AddAction(this, OnExperienceStarted, false);

            // The mesh serves only as a volume to test against, so it is never drawn, and its box
            // collider is turned off so it does not take part in physics.
            _boundRenderer.enabled = false;

            var boxCollider = _boundRenderer.GetComponent<BoxCollider>();

            if(boxCollider){
                boxCollider.enabled = false;
            }
            
            _onStartedTracking += OnStartedTracking;
        }

        private void OnStartedTracking()
        {
            // The first start only raises count to 1. Any later start disables this object's
            // collider and the component, which also stops Update.
            if (count > 0)
            {
                GetComponent<Collider>().enabled = false;
                enabled = false;
                return;
            }
            
            count++;
        }

        protected override void Update()
        {
            // _camera stays null until OnExperienceStarted runs.
            if (!_camera) { return; }
            _foundPlayer = _boundRenderer.bounds.Contains(_camera.position);

            if (!_foundPlayer)
            {
                StopTorchlightTracking();
                return;
            }
            
            base.Update();
        }

        private void OnDestroy()
        {
            _startExperienceEvent.RemoveAction(this, OnExperienceStarted);
        }
        
        private void OnExperienceStarted(UnityEngine.Object o, Pose pose)
        {
            _camera = _arSceneSetup.ArManager.GetActiveCamera().transform;
        }
    }
}
