namespace Evritro.Networking
{
    /// <summary>
    /// The player's role, chosen in the onboarding. SinglePlayer comes first, so it is the default.
    /// </summary>
    public enum MultiplayerState
    {
        SinglePlayer,
        Host,
        Client
    }
}
