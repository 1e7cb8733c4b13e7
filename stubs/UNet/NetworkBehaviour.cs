// Stand-in for UNet's NetworkIdentity and NetworkBehaviour: net ids and roles, SyncVar dirty bits,
// and the command/RPC delegates that hand-woven game code registers and sends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        /// <summary>The registered prefab's name, given when the manager registers it; clones carry it.</summary>
        [SerializeField] internal string m_AssetId;
        [NonSerialized] internal NetworkInstanceId m_NetId;
        [NonSerialized] internal bool m_IsServer, m_IsClient, m_IsLocalPlayer, m_HasAuthority, m_IsPlayer;
        [NonSerialized] internal NetworkConnection m_Owner;

        public NetworkInstanceId netId => m_NetId;
        public bool isServer => m_IsServer && NetworkServer.active;
        public bool isClient => m_IsClient;
        public bool isLocalPlayer => m_IsLocalPlayer;
        public bool hasAuthority => m_HasAuthority;

        internal NetworkBehaviour[] Behaviours => GetComponents<NetworkBehaviour>();

        /// <summary>A spawned object destroyed on the server is destroyed on its clients too.</summary>
        private void OnDestroy()
        {
            if (m_IsServer) NetworkServer.Unspawn(this);
            ClientScene.Forget(this);
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        private static readonly Dictionary<int, (Type type, CmdDelegate invoke, bool command)> s_Invokers = new Dictionary<int, (Type, CmdDelegate, bool)>();

        [NonSerialized] private uint m_SyncVarDirtyBits;
        [NonSerialized] private NetworkIdentity m_Identity;

        private NetworkIdentity Identity => m_Identity ? m_Identity : m_Identity = GetComponent<NetworkIdentity>();

        public bool isServer => Identity.isServer;
        public bool isClient => Identity.isClient;
        public bool isLocalPlayer => Identity.isLocalPlayer;
        public bool hasAuthority => Identity.hasAuthority;
        public NetworkInstanceId netId => Identity.netId;

        protected bool syncVarHookGuard { get; set; }
        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
        internal uint DirtyBits => m_SyncVarDirtyBits;

        public void SetDirtyBit(uint dirtyBit) => m_SyncVarDirtyBits |= dirtyBit;
        /// <summary>
        /// Only the bits are cleared here, where UNet's version also records the send time that it
        /// uses to space out updates.
        /// </summary>
        public void ClearAllDirtyBits() => m_SyncVarDirtyBits = 0;

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            SetDirtyBit(dirtyBit);
            fieldValue = value;
        }

        /// <summary>The writer holds the whole message the woven caller wrote: header, hash, net id, arguments.</summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning($"Trying to send command {cmdName} for object without authority: {name}");
                return;
            }
            if (ClientScene.readyConnection == null)
            {
                Debug.LogError($"Send command {cmdName} attempted with no ready client connection.");
                return;
            }
            ClientScene.readyConnection.Send(writer.ToArray(), channelId);
        }

        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning($"ClientRpc {rpcName} called on un-spawned object: {name}");
                return;
            }
            NetworkServer.SendToReady(writer.ToArray(), channelId, true);
        }

        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning($"TargetRpc {rpcName} called on un-spawned object: {name}");
                return;
            }
            conn.Send(writer.ToArray(), channelId);
        }

        /// <summary>
        /// A hash that is registered again replaces the earlier delegate here, where UNet keeps the
        /// first registration and ignores later ones.
        /// </summary>
        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => s_Invokers[cmdHash] = (invokeClass, func, true);
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => s_Invokers[cmdHash] = (invokeClass, func, false);

        /// <summary>Runs the delegate registered for the hash on the object's behaviour of the registered type.</summary>
        internal static void Invoke(NetworkIdentity identity, int hash, bool command, NetworkReader reader)
        {
            var kind = command ? "command" : "RPC";
            if (!s_Invokers.TryGetValue(hash, out var invoker) || invoker.command != command)
            {
                Debug.LogWarning($"No {kind} is registered for hash {hash} (object {identity.name})");
                return;
            }
            var target = identity.Behaviours.FirstOrDefault(b => invoker.type.IsInstanceOfType(b));
            if (target == null)
            {
                Debug.LogWarning($"Object {identity.name} has no {invoker.type.Name} for {kind} {hash}");
                return;
            }
            invoker.invoke(target, reader);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStartLocalPlayer() { }
        /// <summary>
        /// Writes nothing here, where UNet's base writes a zero dirty mask when the state is not
        /// initial and its OnDeserialize reads that mask back.
        /// </summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }
}
