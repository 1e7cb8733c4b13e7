/*
 * Keeps a player object at the AR camera's ground position on every LateUpdate and sends the
 * camera pose to the network when multiplayer is active. When the dimension event fires, it turns
 * the torch on inside the cave and off outside. Initialize must run before the first LateUpdate,
 * because LateUpdate reads the camera transform and scene setup that Initialize stores.
 */
using Evritro.AR;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    public class ARPlayer : MonoBehaviour
    {
        [SerializeField] private PlayerTorch _torchlight;
        [SerializeField] private GameEventBool _onSwitchedDimension;
        
        private ARSceneSetup _arSceneSetup;
        private Transform _arCameraTransform;
        private bool _insideCave;

        public PlayerTorch Torchlight => _torchlight;

        public bool IsInsideCave => _insideCave;
        
        public void Initialize(ARSceneSetup arSceneSetup)
        {
            _arSceneSetup = arSceneSetup;
            _arCameraTransform = _arSceneSetup.ArManager.GetActiveCamera().transform;

            _torchlight.Initialize(_arCameraTransform);
            _onSwitchedDimension.AddAction(this, OnSwitchedDimension, false);
        }

        private void OnDestroy()
        {
            _onSwitchedDimension.RemoveAction(this, OnSwitchedDimension);
        }

        private void OnSwitchedDimension(UnityEngine.Object sender, bool insideVirtualDimension)
        {
            _insideCave = insideVirtualDimension;
            // The torch is toggled only when its state differs from the side the player is now on.
            if (!_insideCave && _torchlight.IsOn())
            {
                _torchlight.TurnOn(false);
            }
            else if (_insideCave && !_torchlight.IsOn())
            {
                _torchlight.TurnOn(true);
            }
        }

        private void LateUpdate()
        {
            UpdatePlayerPosition();
            UpdateRemotePosition();
        }

        private void UpdatePlayerPosition()
        {
            var pos = _arCameraTransform.position;
            // Keeps the camera's x and z but snaps y to the scene's ground height.
            pos.y = _arSceneSetup.GroundY;
            transform.position = pos;
        }

        private void UpdateRemotePosition()
        {
            if (!EvritroNetworkManager.MultiPlayerActive)
            {
                return;
            }
            EvritroNetworkManager.Instance.LocalPlayer.UpdateRemotePosition(_arCameraTransform.position, _arCameraTransform.rotation);
        }
    }
}
