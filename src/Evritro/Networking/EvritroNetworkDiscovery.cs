/*
 * Collects hosts heard over LAN broadcast into one list with one entry per sender address. A
 * repeat broadcast from a known address refreshes that entry's timestamp, and a new address adds
 * an entry holding the broadcast data. Broadcasts are dropped while the NetworkManager singleton
 * reports an active network.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Evritro.Networking
{
	public class EvritroNetworkDiscovery : NetworkDiscovery
	{
		private readonly List<MultiplayerSessionInfo> _discoveredHosts = new List<MultiplayerSessionInfo>();

        public override void OnReceivedBroadcast(string fromAddress, string data)
		{
			var manager = GetComponent<EvritroNetworkManager>();

			if (manager && NetworkLogging.Enabled)
			{
				Debug.Log($"{nameof(EvritroNetworkDiscovery)}.{nameof(OnReceivedBroadcast)}: {fromAddress}, {data}", this);
			}
			if (NetworkManager.singleton != null && NetworkManager.singleton.isNetworkActive)
			{
				return;
			}

			foreach (var hostInfo in _discoveredHosts)
			{
				if (hostInfo.ip != fromAddress)
				{
					continue;
				}

				hostInfo.UpdateShelfLife();
				return;
			}

			var session = new MultiplayerSessionInfo(fromAddress, data);
			_discoveredHosts.Add(session);
		}

		public void ClearDiscoveredList()
		{
			_discoveredHosts.Clear();
		}

		public List<MultiplayerSessionInfo> GetHostData()
		{
			// The live field is returned, not a copy, so later broadcasts and ClearDiscoveredList
			// change what a caller holds.
			return _discoveredHosts;
		}
	}
}
