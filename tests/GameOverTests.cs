using Xunit;

public class GameOverTests
{
    [Fact]
    public void FromTheStartTheLastDeathLosesTheGameAndDeadlinesRescueAfterTheChoppersCallsWinsItWithItsScore()
    {
        using var start = new StartProcess();
        var lost = start.Run("--frames 6000 --new-game --job GameOver");
        Assert.Contains("Turn ended True; game over: PreEpilogue", lost);
        Assert.Contains("Game over in GameOverGameState [Parent] [Nodeless] [NonPlayable] (PreEpilogue): LOSE, epilogue LOSE, diary's last LoseEntry; challenge score 0, star False", lost);
        Assert.Matches(@"Epilogue: .* never made it out of ", lost);
        Assert.Contains("Epilogue: Outcome: Lost", lost);
        // A lost game scores nothing.
        Assert.Contains("Main menu reached: MainMenuGameState [Parent] [Nodeless] [NonPlayable], game over None, domain loaded False; challenge data saved: none", lost);

        var won = start.Run("--frames 6000 --new-game --scenario DEADLINE --job GameOver");
        Assert.Contains("Game over in GameOverGameState [Parent] [Nodeless] [NonPlayable] (PreEpilogue): WIN, epilogue WIN", won);
        Assert.Contains("challenge score 2, star True", won);
        // On the way the chopper calls 48 and 24 hours before the rescue.
        Assert.Matches(@"Chopper at \w+ \d\d:14, 48 hours before the rescue: \w+ heard a chopper in the distance\. \(HELICOPTER_FAR\)", won);
        Assert.Matches(@"Chopper at \w+ \d\d:14, 24 hours before the rescue: \w+ thinks the chopper is getting closer\. \(HELICOPTER_CLOSE\)", won);
        Assert.Matches(@"Epilogue: .* heard the chopper long before they saw it\.", won);
        Assert.Contains("Epilogue: Outcome: Survived", won);
        Assert.Matches(@"Main menu reached: .*; challenge data saved: .*""DEADLINE"": 2", won);
        foreach (var output in new[] { lost, won })
            Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
