using System;

namespace Evritro.Audio
{
    [Flags]
    public enum BeatType
    {
        /// <summary>
        /// Quarter note == 1 beat
        /// </summary>
        Beat = 1,
        /// <summary>
        /// 4 Beats
        /// </summary>
        Bar = 2,
        /// <summary>
        /// 2 Bars
        /// </summary>
        HalfPhrase = Beat * 16,
        /// <summary>
        /// 4 Bars
        /// </summary>
        Phrase = HalfPhrase * 2,
        /// <summary>
        /// The first beat of a bar, a half phrase or a phrase
        /// </summary>
        Strong = Bar | HalfPhrase | Phrase
    }

    public static class BeatTypeExtensions
    {
        /// <summary>
        /// True if any of the given flags are set, not necessarily all.
        /// </summary>
        public static bool Contains(this BeatType ownType, BeatType beatType)
        {
            return (ownType & beatType) != 0;
        }
    }
}
