// Stand-in for the Unity engine's Time: advances only with the frames the host runs.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Unlike Unity, unscaledDeltaTime here equals deltaTime and realtimeSinceStartup equals
        /// time.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float realtimeSinceStartup => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
        }

        internal static void Reset()
        {
            time = 0; deltaTime = 0; frameCount = 0; timeScale = 1f;
        }
    }
}
