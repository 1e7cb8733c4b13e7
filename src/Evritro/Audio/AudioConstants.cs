/*
 * Shared timing values for the beat and sample math elsewhere.
 */
namespace Evritro.Audio
{
    public static class AudioConstants
    {
        public static float BPM = 100;

        /// <summary>
        /// BPM is a mutable static, so this is recomputed on every read: at 100 BPM it gives 0.6
        /// seconds.
        /// </summary>
        public static double TimeBetweenBeats => 60f / BPM;

        public const int BeatsPerBar = 4;
        public const int BarsPerPhrase = 4;

        public const int FrameRate = 60;
        public const int Frequency = 48000;
    }
}
