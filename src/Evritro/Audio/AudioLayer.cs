namespace Evritro.Audio
{
    /// <summary>
    /// The music's loop layers. MusicManager keeps two sources per value, indexed by the value,
    /// so the values run from 0 with no gaps.
    /// </summary>
    public enum AudioLayer
    {
        Bass,
        Claps,
        Drums,
        Keys,
        Organs,
        Tabla,
        Percussion,
        SampleSounds,
        Middrum,
        BeamLoop
    }
}
