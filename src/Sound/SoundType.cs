namespace GameFramework.Sound
{
    /// <summary>
    /// A registered sound is an effect, played once, or music, streamed in a loop.
    /// </summary>
    enum SoundType
    {
        EFFECT,
        MUSIC
    }
}
