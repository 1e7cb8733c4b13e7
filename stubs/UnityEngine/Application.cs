// Stand-in for the Unity engine's Application and Screen: an Android player; the host sets the
// values a device would report.
namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, German = 15, Unknown = 43 }
    public enum UserAuthorization { WebCam = 1 }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => true;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";

        /// <summary>The host's setting: whether the user has granted what the app asks for.</summary>
        public static bool userAuthorizationGranted { get; set; } = true;

        /// <summary>The host's setting: the user's answer to a request, given on the next frame
        /// (default: grant); a denial leaves what was granted as it was.</summary>
        public static bool userGrantsRequests { get; set; } = true;

        public static bool HasUserAuthorization(UserAuthorization mode) => userAuthorizationGranted;

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            EngineHost.NextFrame(() => { userAuthorizationGranted |= userGrantsRequests; op.Complete(); });
            return op;
        }

        public static void OpenURL(string url) => Debug.Write("OpenURL", url);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }
}
