namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    /// <summary>
    /// Anything that may carry a cinematic for the directors to play: diary entries, epilogues.
    /// </summary>
    public interface ICinematicData
    {
        CinematicData TryGetCinematicData();

        bool HasCinematic();
    }
}
