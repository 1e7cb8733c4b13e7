using System;
using UnityEngine;

namespace Evritro.GameElements.Glyphs
{
    public class GlyphTorchlightDetector : MonoBehaviour
    {
        /// <summary>
        /// Seconds of continuous light before the unlock callback fires.
        /// </summary>
        private const float UnlockTime = 2f;

        [SerializeField] private string _torchBeamTag = "TorchBeam";

        private float _unlockCountdown;

        private PlayerTorch _currentCollidingTorchlight;
        private PlayerTorch _trackingTorchlight;

        #region Start/Stop

        protected Action _onLitByTorchlight;
        protected Action _onUnlitByTorchlight;
        protected Action _onUnlockedByTorchlight;
        protected Action _onStartedTracking;
        
        public bool IsTracking { get; private set; }

        /// <summary>
        /// This function lets users subscribe to detection events.
        /// This is generally called by the object that is interested in tracking when it is lit by a torch.
        /// </summary>
        public void StartTracking(Action onLitByTorchlight, Action onUnlitByTorchlight, Action onUnlockedByTorchlight)
        {
            // A repeat start keeps the first set of callbacks.
            if (IsTracking) { return; }
            IsTracking = true;
            // Turning the component on resumes Update, and StopTracking turns it off again.
            enabled = true;
            
            _onLitByTorchlight = onLitByTorchlight;
            _onUnlitByTorchlight = onUnlitByTorchlight;
            _onUnlockedByTorchlight = onUnlockedByTorchlight;
            _onStartedTracking?.Invoke();
        }

        public void StopTracking()
        {
            IsTracking = false;
            // Clearing the callbacks and torches means a later StartTracking begins fresh, with no
            // torch considered lit.
            enabled = false;
            
            _onLitByTorchlight = null;
            _onUnlitByTorchlight = null;
            _onUnlockedByTorchlight = null;

            _currentCollidingTorchlight = null;
            _trackingTorchlight = null;
        }
        #endregion

        #region Trigger Collision
        
        protected virtual void Update()
        {
            if (!IsTracking) { return; }

            UpdateTorchlightTracking();
        }

        protected void OnTriggerEnter(Collider other)
        {
            if (!IsTracking) { return; }
            if (!other.CompareTag(_torchBeamTag)) { return; }

            PlayerTorch torch = other.GetComponent<PlayerTorch>();
            if (!torch) { return; }

            _currentCollidingTorchlight = torch;
        }

        protected void OnTriggerExit(Collider other)
        {
            if (!IsTracking) { return; }
            if (!other.CompareTag(_torchBeamTag)) { return; }
            
            // This clears the current torch whichever beam left, because only one torch is
            // tracked.
            _currentCollidingTorchlight = null;
        }
        #endregion

        #region Update Torchlight
        private PlayerTorch GetCurrentShiningTorchlight()
        {
            if (!_currentCollidingTorchlight) { return null; }
            
            // A torch that is inside the trigger but switched off counts as not shining.
            return _currentCollidingTorchlight.IsOn() ? _currentCollidingTorchlight : null;
        }
        
        /// <summary>
        /// Called every frame, determines if there is a torchlight detection event that we want to trigger
        /// </summary>
        private void UpdateTorchlightTracking()
        {
            PlayerTorch currentShiningTorchlight = GetCurrentShiningTorchlight();

            //no torchlights detected
            if (!_trackingTorchlight && !currentShiningTorchlight) { return; }
            
            //Start Tracking Torchlight, call OnLitByTorchlight
            if (!_trackingTorchlight && currentShiningTorchlight) { StartTorchlightTracking(currentShiningTorchlight); }

            //Stop Tracking Torchlight, call OnUnlitByTorchlight
            else if (_trackingTorchlight && !currentShiningTorchlight) { StopTorchlightTracking(); }
            
            //Tracking a torchlight and still lit so check if should call OnUnlockedByTorchlight
            else if (_trackingTorchlight == currentShiningTorchlight) { TorchlightTrackingUnlockCheck(); }
            
            //should only be able to track a single torchlight 
            else { Debug.LogError("No multiple torchlight detection supported atm."); }
        }

        private void StartTorchlightTracking(PlayerTorch torch)
        {
            _trackingTorchlight = torch;
            // The countdown restarts on each new lighting, so light has to be continuous to
            // unlock.
            _unlockCountdown = UnlockTime;
            _onLitByTorchlight?.Invoke();
        }

        private void TorchlightTrackingUnlockCheck()
        {
            if (_unlockCountdown <= 0) { return; } //already unlocked by this lighting
            _unlockCountdown -= Time.deltaTime; //update unlock timer
            if (_unlockCountdown > 0) { return; } //not done, keep tracking
            
            _onUnlockedByTorchlight?.Invoke(); //done, unlock!
        }

        protected void StopTorchlightTracking()
        {
            // Without this guard, the unlit callback could fire when nothing was being tracked.
            if (!_trackingTorchlight) { return; }
            
            _trackingTorchlight = null;
            _onUnlitByTorchlight?.Invoke();
        }
        #endregion
    }
}
