namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    /// <summary>
    /// Ordered strength of a cinematic effect; NONE is the default, so an unset level plays
    /// nothing.
    /// </summary>
    public enum OrdinalIntensity
    {
        NONE,
        LOW,
        MED,
        HIGH
    }
}
