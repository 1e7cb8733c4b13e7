/*
 * Runs an AR session through an AbstractArHandler instantiated from the ARCore prefab.
 * StartArSession must run first, because the plane, camera and anchor methods call the handler
 * with no null check. It keeps the last locally placed anchor and a hosted cloud anchor. Hosting
 * uploads the former and stores the returned id on the network local host; resolving turns an id
 * into the latter and raises a bool game event with the outcome. Each frame it checks the ARCore
 * session status and reports the first error through a string game event.
 */
using System;
using System.Collections;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using Evritro.AR.ARCore;
using Evritro.Networking;
using Evritro.UI;
using Temple;
using Temple.GameEvents;
using Temple.System;
using UnityEngine;

namespace Evritro.AR
{
    public class ARManager : MonoBehaviour
    {
        [SerializeField] [Header("AR Devices Setup")]
        private ARCoreHandler _arCoreRootPrefab;

        [Header("General Setup")]
        [SerializeField] private GameEventBool _raiseCloudAnchorResolved;
        [SerializeField] private GameEventString _raiseArErrorOccurred;
        [Header("Error Messages")]
        [SerializeField] private string _resolveCloudAnchorError;
        [SerializeField] private string _createCloudAnchorError;

        /// <summary>
        /// Set by TryPlaceAnchor and uploaded by HostLastPlacedAnchor; _hostedAnchor is filled
        /// either by a successful host or by a successful resolve.
        /// </summary>
        private Component _lastPlacedAnchor;
        private GameObject _hostedAnchor;
        private GameObject _cameraFeedBlockerInstance;
        private AbstractArHandler _arHandler;
        /// <summary>
        /// Set while a resolve is in flight, so overlapping resolve requests are dropped.
        /// </summary>
        private bool _isResolvingCloudAnchor;

        [SerializeField]
        [Range(0, 1)] private float _reticleCenterX = 0.5f;
        [Range(0, 1)] [SerializeField] private float _reticleCenterY = 0.5f;

        public bool IsHosting { get; private set; }

        private void OnDestroy()
        {
            DestroyAnchors();

            if (_arHandler)
            {
                Destroy(_arHandler.gameObject);
            }
        }

        /// <summary>
        /// The handler is created only once; later calls initialize the same handler again, hide
        /// plane visualisation and destroy both anchors.
        /// </summary>
        public void StartArSession()
        {
            if (!_arHandler)
            {
                StartArHandler();
            }

            _arHandler.Initialize();
            EnablePlaneVisualisation(false);
            ResetAnchors();
        }

        /// <summary>
        /// Unlike ResetAnchors, the fields keep pointing at destroyed objects, which Unity's bool
        /// conversion reports as false.
        /// </summary>
        public void DestroyAnchors()
        {
            if (_hostedAnchor)
            {
                Destroy(_hostedAnchor);
            }

            if (_lastPlacedAnchor)
            {
                Destroy(_lastPlacedAnchor.gameObject);
            }
        }

        private void StartArHandler()
        {
            if (_arHandler)
            {
                throw new Exception("AR Session already active.");
            }

            StartDeviceArHandler();
        }

        private void StartSimulatedArHandler()
        {
            throw new Exception($"{nameof(StartSimulatedArHandler)} called on incompatible system.");
        }

        private void StartDeviceArHandler()
        {
            _arHandler = Instantiate(_arCoreRootPrefab);
        }

        public void EnableCameraFeed(bool showFeed)
        {
            _arHandler.EnableCameraFeed(showFeed);
        }

        public void ResetAnchors()
        {
            if (_lastPlacedAnchor)
            {
                Destroy(_lastPlacedAnchor.gameObject);
                _lastPlacedAnchor = null;
            }

            if (_hostedAnchor)
            {
                Destroy(_hostedAnchor.gameObject);
                _hostedAnchor = null;
            }
        }

        private void Update()
        {
            CheckForErrors();
        }
        
        private void CheckForErrors()
        {
            if (!Session.Status.IsError())
            {
                return;
            }

            // Disabling the component stops Update, so an error is raised only once instead of
            // every frame.
            enabled = false;
            _raiseArErrorOccurred.Raise(this, $"AR Error: {Session.Status}");
        }

        public bool IsPlaneHit(Vector2 screenPosition)
        {
            return _arHandler.IsPlaneHit(screenPosition);
        }

        public void EnablePlaneVisualisation(bool enabled)
        {
            _arHandler.EnablePlaneVisualisation(enabled);
        }

        public bool HasTrackedPlanes()
        {
            return _arHandler.HasTrackedPlanes();
        }

        public float TrackedPlanesAreaSize()
        {
            return _arHandler.TrackedPlanesHorizontalAreaSize();
        }

        public Camera GetActiveCamera()
        {
            return _arHandler.GetCamera();
        }

        public bool PlaneHit(Vector2 screenPosition, out Pose hitPose)
        {
            return _arHandler.PlaneHit(screenPosition, out hitPose);
        }

        public bool PlaneReticleHit(out Pose hitPose)
        {
            return PlaneHit(GetReticlePosition(), out hitPose);
        }

        /// <summary>
        /// Example: a reticle hit at y 0 with the camera at y 1.4 returns true, but a hit at y 1.6
        /// returns false.
        /// </summary>
        public bool LowerPlaneReticleHit(out Pose hitPose)
        {
            if (!PlaneReticleHit(out hitPose))
            {
                return false;
            }

            // Disable hit if floor is currently above camera position
            var floorY = hitPose.position.y;
            var activeCamera = GetActiveCamera();
            var cameraY = activeCamera.transform.position.y;
            return cameraY > floorY;
        }

        public bool TryPlaceAnchor(Vector2 screenPosition)
        {
            // Try and create a raycast towards the center of the screen.
            if (!_arHandler.TryCreateAnchor(screenPosition, out var anchor))
            {
                return false;
            }

            // Always store the most recently placed anchor.
            _lastPlacedAnchor = anchor;
            return true;
        }
        
        public bool TryPlaceAnchor()
        {
            return TryPlaceAnchor(GetReticlePosition());
        }

        /// <summary>
        /// The fractions are in 0 to 1. On a 1080 by 1920 screen, 0.5 and 0.5 give the point (540,
        /// 960).
        /// </summary>
        private Vector2 GetReticlePosition()
        {
            return new Vector2(Screen.width * _reticleCenterX, Screen.height * _reticleCenterY);
        }

        public Texture GetCameraFeed()
        {
            return _arHandler.GetCameraFeed();
        }

        public Material GetCameraMaterial()
        {
            return _arHandler.GetCameraMaterial();
        }

        public void HostLastPlacedAnchor(Action<bool> onFinished)
        {
            if (IsHosting)
            {
                Debug.LogError($"[{nameof(ARManager)}] Cannot host anchor when already hosting.");
                onFinished.Invoke(false);
                return;
            }

            // The flag is set before the asynchronous upload, so a second call made during an
            // upload gets false at once. Only the failure path clears it.
            IsHosting = true;
            
            _arHandler.CreateCloudAnchor(_lastPlacedAnchor, result =>
            {
                if (result.Response != CloudServiceResponse.Success)
                {
                    IsHosting = false;
                    UIStateMachine.Instance.SetErrorState(_createCloudAnchorError);
                    onFinished.Invoke(false);
                    return;
                }

                _hostedAnchor = result.HostedAnchor;
                var anchorId = result.AnchorID;
                
                // The id is stored on the network local host.
                EvritroNetworkManager.Instance.LocalHost.SetCloudAnchorId(anchorId);
                
                Debug.Log($"[{nameof(ARManager)}] Cloud anchor created and saved: {anchorId}");
                onFinished.Invoke(true);
            });
        }

        public bool IsCameraPointingAtFloor()
        {
            var activeCamera = GetActiveCamera();
            var rot = activeCamera.transform.eulerAngles;
            
            // Unity reports eulerAngles.x in the range 0 to 360, and a positive x tilts the view
            // down. A 45 degree downward tilt passes, while an upward tilt shows up as something
            // like 340 and fails.
            return rot.x >= 20 && rot.x <= 90;
        }

        public void ResolveHostedAnchorFromId(string cloudAnchorId)
        {
            // Resolving is refused while a hosted anchor exists; ResetAnchors clears it and nulls
            // the field.
            if (_hostedAnchor)
            {
                UIStateMachine.Instance.SetErrorState("Cannot resolve hosted anchor while there is an active one.");
                return;
            }

            if (_isResolvingCloudAnchor)
            {
                // A duplicate request during a resolve returns without any error state or event.
                return;
            }
            
            Debug.Log($"[{nameof(ARManager)}] Attempting to resolve anchorID: {cloudAnchorId}");
            
            _isResolvingCloudAnchor = true;
            
            _arHandler.ResolveCloudAnchor(cloudAnchorId, results =>
            {
                // The flag is cleared before the outcome is checked, so another resolve can start
                // after either a success or a failure.
                _isResolvingCloudAnchor = false;
                
                if (results.Response != CloudServiceResponse.Success)
                {
                    UIStateMachine.Instance.SetErrorState(_resolveCloudAnchorError);
                    _raiseCloudAnchorResolved.Raise(this, false);
                    return;
                }

                _hostedAnchor = results.HostedAnchor;
                
                Debug.Log($"[{nameof(ARManager)}] Anchor resolved");
                _raiseCloudAnchorResolved.Raise(this, true);
            });
        }

        public GameObject GetHostedAnchor() { return _hostedAnchor; }

        /// <summary>
        /// A coroutine on AsyncRunner polls the task once per frame and passes its Result to the
        /// callback when IsComplete turns true.
        /// </summary>
        public static void WaitForTask(AsyncTask<CloudAnchorResult> task,
            Action<CloudAnchorResult> doAfterTaskCompleted)
        {
            AsyncRunner.StartRoutine(WaitForTaskRoutine(task, doAfterTaskCompleted));
        }

        private static IEnumerator WaitForTaskRoutine(AsyncTask<CloudAnchorResult> task,
            Action<CloudAnchorResult> doAfterTaskCompleted)
        {
            while (!task.IsComplete)
            {
                yield return null;
            }

            doAfterTaskCompleted.Invoke(task.Result);
        }
    }
}
