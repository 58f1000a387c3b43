using Xunit;

public class ManualTests
{
    [Fact]
    public void TheManualOpensFromTheMenuTurnsToASectionAndCloses()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 2000 --job Manual");

        // The sections are the shipped Resources/Manual texts, in their numbered order.
        Assert.Contains("Manual open: True, section 'Getting started', contents: Getting started | Orders and missions | Custom content | <#eee8aa>Close</color>", output);
        // The contents' entry loads its section, with the manual's headings expanded.
        Assert.Contains("Manual section: 'Orders and missions': <#eee8aa><smallcaps><size=28><b>Orders</b>", output);
        Assert.Contains("Manual closed: True; state MainMenuGameState", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Main menu reached", System.StringComparison.Ordinal)));
    }
}
