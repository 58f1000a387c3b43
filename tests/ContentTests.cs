/*
 * Opens the shipped game database and the custom base database from the data folder. It checks
 * that every view the base loader reads has rows, and that the custom base's structure matches the
 * game data.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Assets.Scripts.Managers.Data;
using Dalrolin.Data;
using Xunit;

public class ContentTests
{
    /// <summary>
    /// The folder is resolved from this source file's compile-time path, so the test does not
    /// depend on the working directory.
    /// </summary>
    private static string DataFolder([CallerFilePath] string thisFile = "")
    {
        return Path.Combine(Path.GetDirectoryName(thisFile), "..", "001_Assets", "Resources", "Data");
    }

    [Fact]
    public void ShippedGameDataHasEveryViewTheBaseLoaderReads()
    {
        using (var game = Database.Open(File.ReadAllBytes(Path.Combine(DataFolder(), "Game.Data.bytes")), "Game.Data"))
        using (var custom = Database.Open(File.ReadAllBytes(Path.Combine(DataFolder(), "Custom.Base.bytes")), "Custom.Base"))
        {
            foreach (var view in new[] { "vwPhases", "vwWordsByThemes", "vwPronounTable", "vwFirstNames", "vwSecondNames" })
            {
                Assert.NotEmpty(Utilities.PullData(game.Connection, view).Rows);
            }
            Assert.True(custom.DatabaseSummary.MatchesStructure(game));
        }
    }
}
