namespace Assets.Scripts.WorldData.Places.Data
{
    /// <summary>
    /// Keys of DataManager.WordFamilies, the "family" column of the content's vwWordsByThemes.
    /// </summary>
    public static class WordFamilyTypes
    {
        public const int THEMED = 1;
        public const int ROADS = 2;
        public const int BANNED = 3;
    }
}
