/*
 * Runs the example as separate processes over one Steam folder, types commands into each and reads
 * back the last full screen it printed. The Copy constructor waits for the main menu. Do sends a
 * line, then Wait polls Screen until a condition holds or 20 seconds pass. Joined builds the
 * two-player lobby that later tests start from.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Steamworks;
using Xunit;

// Each test runs the example as a user would: commands in, screen out, with its own Steam folder and port.
public class LobbyJobs
{
    /// <summary>
    /// The text form in which the screen prints red and green.
    /// </summary>
    const string Red = "Color { r = 1, g = 0, b = 0, a = 1 }", Green = "Color { r = 0, g = 1, b = 0, a = 1 }";

    /// <summary>
    /// Since "." stops at a newline, the status and color must sit on the line right after that
    /// player's name, so another row's status can't match.
    /// </summary>
    static bool Shows(string screen, string player, string status, string color) =>
        Regex.IsMatch(screen, $"PlayerName \"{player}\".*\n.*Status \"{status}\" {Regex.Escape(color)}");

    static bool BothRows(string screen) => screen.Contains("PlayerName \"alice\"") && screen.Contains("PlayerName \"bob\"");

    // Alice hosts, and Bob joins her lobby from the list.
    static (Copy, Copy) Joined(int port)
    {
        var steam = Directory.CreateTempSubdirectory().FullName;
        var alice = new Copy(steam, port, "alice");
        alice.Do("host", s => s.Contains("PlayerName \"alice\""));
        var bob = new Copy(steam, port, "bob");
        bob.Do("lobbies", s => s.Contains("LobbyName \"alice\""));
        bob.Do("join 1", BothRows);
        // Joined returns only once both screens show both rows, not just Bob's.
        alice.Wait(BothRows);
        return (alice, bob);
    }

    [Fact]
    public void HostShowsItsOwnRowAndOpensTheMainPanel()
    {
        using var alice = new Copy(Directory.CreateTempSubdirectory().FullName, 17711, "alice");
        var screen = alice.Do("host", s => s.Contains("[184x184]"));
        Assert.True(Shows(screen, "alice", "Not Ready", Red), screen);
        Assert.Contains("MainPanel", screen);
    }

    [Fact]
    public void ListShowsHostNamesAndEmptyThenBackEmptiesIt()
    {
        var steam = Directory.CreateTempSubdirectory().FullName;
        using var alice = new Copy(steam, 17712, "alice");
        alice.Do("host", s => s.Contains("MainPanel"));
        // A lobby with no "name", as another game on Steam can leave it.
        Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", steam);
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 4);

        using var bob = new Copy(steam, 17712, "bob");
        bob.Do("lobbies", s => s.Contains("LobbyName \"alice\"") && s.Contains("LobbyName \"Empty\""));
        bob.Do("back", s => s.Contains("MainMenu") && !s.Contains("LobbyEntry"));
    }

    [Fact]
    public void JoinShowsBothPlayersOnBothScreens()
    {
        var (alice, bob) = Joined(17713);
        alice.Dispose();
        bob.Dispose();
    }

    [Fact]
    public void ReadyFlipsTheButtonAndShowsGreenOnBothScreens()
    {
        var (alice, bob) = Joined(17714);
        using (alice)
        using (bob)
        {
            // While Bob is ready his button offers "Not Ready"; the second "ready" turns both
            // back.
            bob.Do("ready", s => s.Contains("ReadyButton \"Not Ready\"") && Shows(s, "bob", "Ready", Green));
            alice.Wait(s => Shows(s, "bob", "Ready", Green) && Shows(s, "alice", "Not Ready", Red));
            bob.Do("ready", s => s.Contains("ReadyButton \"Ready\"") && Shows(s, "bob", "Not Ready", Red));
            alice.Wait(s => Shows(s, "bob", "Not Ready", Red));
        }
    }

    [Fact]
    public void CloseTakesTheJoinersRowOffThenTheHostsLobbyOffTheList()
    {
        var (alice, bob) = Joined(17715);
        using (alice)
        using (bob)
        {
            bob.Do("close", s => !s.Contains("PlayerRow"));
            alice.Wait(s => s.Contains("PlayerName \"alice\"") && !s.Contains("PlayerName \"bob\""));
            alice.Do("close", s => !s.Contains("PlayerRow"));
            bob.Do("back", s => !s.Contains("LobbyEntry"));
            bob.Do("lobbies", s => s.Contains("LobbiesMenu"));
            // The condition above only waits for the menu, so the pause gives a stale lobby time
            // to appear before checking that none did.
            Thread.Sleep(1000);
            Assert.DoesNotContain("LobbyEntry", bob.Screen);
        }
    }
}

// A running copy of the example.
class Copy : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Copy(string steam, int port, string persona)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["STEAM_STANDIN_DIR"] = steam;
        start.Environment["MIRROR_PORT"] = port.ToString();
        start.Environment["STEAM_PERSONA"] = persona;
        process = Process.Start(start);
        // Lines arrive on another thread, so both the appends and Screen lock the builder.
        process.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
        process.BeginOutputReadLine();
        // The constructor returns only after the first main menu screen, so no command is sent
        // before it.
        Wait(s => s.Contains("MainMenu"));
    }

    // The last screen printed whole.
    public string Screen
    {
        get
        {
            lock (output)
            {
                var text = output.ToString();
                int end = text.LastIndexOf("=== end");
                // Only finished screens count: with output "=== screen A … === end === screen B
                // …", A is returned and the half-printed B is ignored; before any end the result
                // is empty.
                return end < 0 ? "" : text[text.LastIndexOf("=== screen", end)..end];
            }
        }
    }

    public string Do(string command, Func<string, bool> until)
    {
        process.StandardInput.WriteLine(command);
        return Wait(until);
    }

    public string Wait(Func<string, bool> until)
    {
        // Polls every 50 ms for up to 20 seconds; on timeout the exception carries the last
        // screen.
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 20; Thread.Sleep(50))
            if (until(Screen)) return Screen;
        throw new Exception("The screen didn't come:\n" + Screen);
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
