namespace Temple.DevicePermissions
{
    /// <summary>
    /// Whether the app may use a device feature. Android reports only granted or not.
    /// </summary>
    public enum AuthorizationStatus
    {
        Denied,
        Authorized
    }
}
