namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The word families of the content database (vwWordsByThemes' "family" column), keys of
    /// DataManager.WordFamilies. Family 1 holds the themed filler words, 2 the road names and 3 the
    /// banned words.
    /// </summary>
    public static class WordData
    {
        public enum Families
        {
            TOWN_FIRST = 4,
            TOWN_SECOND = 5
        }
    }
}
