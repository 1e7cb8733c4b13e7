namespace Evritro.Networking
{
    /// <summary>
    /// The address family IPManager looks up.
    /// </summary>
    public enum ADDRESSFAM
    {
        IPv4,
        IPv6
    }
}
