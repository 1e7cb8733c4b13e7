/*
 * Scans every network interface's unicast addresses and returns the text form of one whose family
 * matches the requested IPv4 or IPv6 choice.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Evritro.Networking
{
	public class IPManager
	{
		public static string GetIP(ADDRESSFAM Addfam)
		{
			//Return null if ADDRESSFAM is Ipv6 but Os does not support it
			if(Addfam == ADDRESSFAM.IPv6 && !Socket.OSSupportsIPv6)
			{
				// Returning null rather than an empty string tells callers that IPv6 is
				// unavailable here, not merely that no address was found.
				return null;
			}
            
			// This stays empty when no unicast address matches, so that case yields "" rather than
			// null.
			string output = String.Empty;
            
			foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
				{

					switch(Addfam)
					{
						case ADDRESSFAM.IPv4:
						{
							if(ip.Address.AddressFamily == AddressFamily.InterNetwork)
							{
								output = ip.Address.ToString();
							}
						}
						break;
					
						case ADDRESSFAM.IPv6:
						{
							if(ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
							{
								output = ip.Address.ToString();
							}
						}
						break;

						// The throw only happens once some interface has a unicast address; with
						// none, an invalid value just returns "".
						default: throw new ArgumentOutOfRangeException("Addfam", Addfam, null);
					}
				}
			}

			return output;
		}


    }
}
