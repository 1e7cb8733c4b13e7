/*
 * One global switch that the networking classes check before writing their debug logs.
 */
namespace Evritro.Networking
{
	public static class NetworkLogging
	{
		public static bool Enabled { get; set; }
	}
}
