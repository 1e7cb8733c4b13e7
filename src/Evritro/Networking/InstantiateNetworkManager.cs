/*
 * Spawns the network manager prefab on Start unless a manager already exists, and destroys what it
 * spawned along with this object.
 */
using UnityEngine;

namespace Evritro.Networking
{
    public class InstantiateNetworkManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject _networkManagerPrefab;

        private EvritroNetworkManager _networkManagerInstance;

        private void Start()
        {
            if (EvritroNetworkManager.Instance)
            {
                Debug.LogError("Cannot instantiate when there is already a EvritroNetworkManager active.");
                return;
            }
            this._networkManagerInstance =
                Instantiate(_networkManagerPrefab).GetComponent<EvritroNetworkManager>();
        }

        private void OnDestroy()
        {
            // Only a manager spawned here is destroyed; one that was already active is left alone.
            if (this._networkManagerInstance)
            {
                Destroy(_networkManagerInstance.gameObject);
            }
        }
    }
}
