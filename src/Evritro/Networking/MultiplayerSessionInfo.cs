/*
 * Holds a discovered host's address and broadcast data; LastUpdated takes Time.time at
 * construction and again on each UpdateShelfLife call. Note that the constructor takes the address
 * first.
 */
using UnityEngine;

namespace Evritro.Networking
{
	public class MultiplayerSessionInfo
	{
		public readonly string gameId;
		public readonly string ip;

		public MultiplayerSessionInfo(string ip, string gameId)
		{
			this.gameId = gameId;
			this.ip = ip;
			LastUpdated = Time.time;
		}

		public float LastUpdated { get; private set; }

		public void UpdateShelfLife()
		{
			LastUpdated = Time.time;
		}

		public override string ToString()
		{
			return $"{gameId}, {ip}";
		}
	}
}
