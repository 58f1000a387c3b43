/*
 * Starts a local TwitchApiServer on a free loopback port and points GAME_TWITCH_URL at it. The
 * test then checks the Twitch channel lookups and chatter lists against the server's one channel,
 * and restores the variable afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dalrolin.Social;
using TwitchApi;
using Xunit;

// Dalrolin.Social.Twitch against the Twitch API stand-in (stubs/TwitchApi), reached through GAME_TWITCH_URL.
public class TwitchTests
{
    [Fact]
    public void ChannelCheckAndChattersComeFromTheStandIn()
    {
        // Binding to port 0 lets the system pick a free port, and stopping the probe frees that
        // port for the server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var channels = new Dictionary<string, Dictionary<string, string[]>>
        {
            ["ZedWatch"] = new Dictionary<string, string[]>
            {
                ["moderators"] = new[] { "night_owl" },
                ["staff"] = new[] { "staffer" },
                ["viewers"] = new[] { "radioman", "tinned_peaches_fan", "shitposter", "radioman" },
            },
        };
        // Kept so the finally block can restore the variable and later code doesn't reach this
        // server.
        string previous = Environment.GetEnvironmentVariable("GAME_TWITCH_URL");
        using (var server = new TwitchApiServer(channels, port))
        {
            server.Start();
            Environment.SetEnvironmentVariable("GAME_TWITCH_URL", "http://127.0.0.1:" + port + "/");
            try
            {
                // The test expects the spaced, punctuated name to resolve to the ZedWatch channel.
                Assert.True(Twitch.IsChannelValidAndExists("Zed Watch!"));
                Assert.False(Twitch.IsChannelValidAndExists("nosuchchannel"));
                Assert.False(Twitch.IsChannelValidAndExists(""));

                // Moderators and viewers only, no vulgar names, no repeats, long names cut to 11 plus a period.
                var names = new List<string>();
                Assert.True(Twitch.GetChatUsers("ZedWatch", names));
                // Ordinal sorting makes the check independent of the order the names arrive in.
                Assert.Equal(new[] { "night_owl", "radioman", "tinned_peac." }, names.OrderBy(n => n, StringComparer.Ordinal));

                Assert.False(Twitch.GetChatUsers("nosuchchannel", names));
                // The same list is reused, so a failed lookup must leave it empty rather than
                // holding the earlier names.
                Assert.Empty(names);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_TWITCH_URL", previous);
            }
        }
    }
}
