/*
 * Holds the offset between this machine's DSP clock and the server clock, which MusicManager uses
 * for scheduling. The offset is static and is reset in Awake. On the server, StartTimeSync creates
 * one sync object for each connection with a non-zero id and spawns it with client authority once
 * that connection is ready. A coroutine then syncs the objects one at a time in turn until none
 * are left.
 */
using System.Collections;
using System.Collections.Generic;
using Evritro.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace Evritro.Audio.Network {
    public class NetworkTimeManager : MonoBehaviour {
        private static double _serverTimeOffset;

        [SerializeField] private NetworkTimeSyncObject _syncObjectPrefab;
        [SerializeField] private float _timeBetweenSyncs;

        private readonly List<NetworkTimeSyncObject> _syncObjects = new List<NetworkTimeSyncObject>();

        /// <summary>
        /// SyncedTime is local DSP time plus the offset, so the offset is server time minus local
        /// time.
        /// </summary>
        public static double SyncedTime => CurrentTime + ServerTimeOffset;
        public static double CurrentTime => AudioSettings.dspTime;

        public static double ServerTimeOffset {
            get => _serverTimeOffset;
            set => _serverTimeOffset = value;
        }

        private void Awake() {
            // The static value is reset when this component wakes.
            _serverTimeOffset = 0;
        }

        public void StartTimeSync() {
            if (!EvritroNetworkManager.IsServer) {
                return;
            }

            foreach (var connection in NetworkServer.connections) {
                CreateSyncObject(connection);
            }

            StartCoroutine(SyncRoutine());
        }

        private IEnumerator SyncRoutine() {
            // Cycles through the sync objects, skipping any not ReadyForSyncing and removing
            // destroyed ones; the loop ends once the list is empty.
            var index = 0;
            while (_syncObjects?.Count > 0) {
                var syncObject = _syncObjects[index];
                if (syncObject) {
                    if (syncObject.ReadyForSyncing) {
                        syncObject.Sync();
                    }
                    index++;
                } else {
                    // The index stays put after a removal, so the next entry moves into this slot.
                    _syncObjects.RemoveAt(index);
                }

                // The index wraps to 0 after the last entry, including after the last entry was
                // removed.
                if (index == _syncObjects.Count) {
                    index = 0;
                }
                // Spreads _timeBetweenSyncs over all objects; with 2 seconds and 4 objects, each
                // step waits 0.5 seconds, so each object is synced about every 2 seconds.
                yield return new WaitForSeconds(_timeBetweenSyncs / Mathf.Max(1, _syncObjects.Count));
            }
        }

        private void CreateSyncObject(NetworkConnection connection) {
            if (connection == null) {
                Debug.LogError($"[{nameof(NetworkTimeManager)}] {nameof(CreateSyncObject)}(null) -> skipping");
                return;
            }

            Debug.Log($"[{nameof(NetworkTimeManager)}] New connection with id: [{connection.connectionId}]");

            // Connection id 0 gets no sync object.
            if (connection.connectionId == 0) {
                return;
            }
            var newSyncObject = Instantiate(_syncObjectPrefab);
            newSyncObject.transform.SetParent(transform);
            newSyncObject.name = $"{_syncObjectPrefab.name} [{connection.connectionId}]";

            newSyncObject.Connection = connection;
            _syncObjects.Add(newSyncObject);
            // Spawning is deferred until the connection reports ready; the object is already
            // listed, so SyncRoutine may visit it before then.
            Wait(() => connection.isReady, () => {
                NetworkServer.SpawnWithClientAuthority(newSyncObject.gameObject, connection);
            });
        }

        private void Wait(System.Func<bool> predicate, System.Action callback) {
            StartCoroutine(WaitRoutine(predicate, callback));
        }

        private static IEnumerator WaitRoutine(System.Func<bool> predicate, System.Action callback) {
            yield return new WaitUntil(predicate);
            callback.Invoke();
        }
    }
}
