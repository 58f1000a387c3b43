/*
 * Runs the game through a StartProcess with command-line flags for frame count, new game, scenario
 * and job, then matches the text it prints. One StartProcess serves three runs: a default game
 * that is lost, a DEADLINE game that is won, and an AMBUSH game in which a patrol is followed.
 * Each run checks the outcome, the epilogue and the score line for the saved challenge.
 */
using System.Text.RegularExpressions;
using Xunit;

public class GameOverTests
{
    [Fact]
    public void FromTheStartTheLastDeathLosesTheGameDeadlinesRescueAfterTheChoppersCallsWinsItWithItsScoreAndAmbushsPatrolLoses()
    {
        using var start = new StartProcess();
        var lost = start.Run("--frames 6000 --new-game --job GameOver");
        Assert.Contains("Turn ended True; game over: PreEpilogue", lost);
        Assert.Contains("Game over in GameOverGameState [Parent] [Nodeless] [NonPlayable] (PreEpilogue): LOSE, epilogue LOSE, diary's last LoseEntry; challenge score 0, star False", lost);
        Assert.Matches(@"Epilogue: .* never made it out of ", lost);
        Assert.Contains("Epilogue: Outcome: Lost", lost);
        // A lost game scores nothing.
        Assert.Contains("Main menu reached: MainMenuGameState [Parent] [Nodeless] [NonPlayable], game over None, domain loaded False; challenge data saved: none", lost);

        // A group lost on the way (a dilemma's fight) or taken from the landing zone (a dilemma's bus) is played again.
        var won = start.Run("--frames 6000 --new-game --scenario DEADLINE --job GameOver", o => o.Contains("(PreEpilogue): LOSE"));
        Assert.Contains("Game over in GameOverGameState [Parent] [Nodeless] [NonPlayable] (PreEpilogue): WIN, epilogue WIN", won);
        Assert.Contains("challenge score 2, star True", won);
        // On the way the chopper calls 48 and 24 hours before the rescue.
        Assert.Matches(@"Chopper at \w+ \d\d:14, 48 hours before the rescue: \w+ heard a chopper in the distance\. \(HELICOPTER_FAR\)", won);
        Assert.Matches(@"Chopper at \w+ \d\d:14, 24 hours before the rescue: \w+ thinks the chopper is getting closer\. \(HELICOPTER_CLOSE\)", won);
        Assert.Matches(@"Epilogue: .* heard the chopper long before they saw it\.", won);
        Assert.Contains("Epilogue: Outcome: Survived", won);
        Assert.Matches(@"Main menu reached: .*; challenge data saved: .*""DEADLINE"": 2", won);
        // In Ambush a patrol left alone finishes its route.
        var passed = start.Run("--frames 8000 --new-game --scenario AMBUSH --job GameOver");
        // Captures the day the patrol leaves and its first and last fields. The next lines expect
        // the patrol on the first field an hour later, at 07:00 that day, and later on the last
        // field.
        var route = Regex.Match(passed, @"The patrol left alone from (\w+) 06:00: (Field \(\d,\d\)) to (Field \(\d,\d\))");
        Assert.Contains("Patrol on the " + route.Groups[2].Value + " at " + route.Groups[1].Value + " 07:00", passed);
        Assert.Contains("Patrol on the " + route.Groups[3].Value + " at ", passed);
        Assert.Contains("(PreEpilogue): LOSE, epilogue LOSE, diary's last LoseEntry; challenge score 0, star False; patrol finished True", passed);
        foreach (var output in new[] { lost, won, passed })
            Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
