using System;
using UnityEngine;

namespace Temple.DevicePermissions
{
    /// <summary>
    /// Camera permission through the engine's user authorization. The request's callback runs on
    /// the main thread once the player has answered.
    /// </summary>
    public static class DevicePermissions
    {
        public static AuthorizationStatus GetCameraStatus()
        {
            return Application.HasUserAuthorization(UserAuthorization.WebCam)
                ? AuthorizationStatus.Authorized
                : AuthorizationStatus.Denied;
        }

        public static void RequestCameraAccess(Action<bool> onResult)
        {
            Application.RequestUserAuthorization(UserAuthorization.WebCam).completed += operation =>
                onResult(GetCameraStatus() == AuthorizationStatus.Authorized);
        }
    }
}
