/*
 * Starts a server game with -batchmode and client games that talk to it on port 7777. Every game
 * is kept in a list so that Dispose ends them all after each test. Lobby builds the common setup:
 * two clients reach the Multiplayer list, one creates a match, and the other joins it once it is
 * listed. Clients are synced by polling their screens. The server is synced by counting operation
 * names in its log.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// One class, so that no two of these tests use the port at the same time.
public class OnlineTests : IDisposable
{
    /// <summary>
    /// Dispose runs after each test even when the test fails, so no game keeps holding the port.
    /// </summary>
    private readonly List<Game> games = new();
    private Game server;

    public void Dispose() => games.ForEach(game => game.Dispose());

    private Game Start(params string[] args)
    {
        var game = new Game(args);
        games.Add(game);
        return game;
    }

    private void StartServer()
    {
        server = Start("-batchmode");
        server.WaitFor("Server listening on port 7777");
    }

    // A game on the Multiplayer screen, once it shows the list of the server.
    private Game Player()
    {
        Game game = Start();
        game.WaitFor("MainContainer");
        game.Type("click MultiplayerButton");
        // Row 0 of the list is printed even when there are no matches, so this means the list has
        // loaded.
        game.WaitFor("  0: ");
        return game;
    }

    /// <summary>
    /// Counts matches over the whole server output and waits for an exact count, so with one Start
    /// click the count is 1.
    /// </summary>
    private void WaitForServerLog(string operation, int count) => server.WaitUntil(() => Regex.Matches(server.Output, $": {operation}").Count == count);

    private (Game owner, Game joiner) Lobby()
    {
        StartServer();
        Game owner = Player(), joiner = Player();
        owner.Type("click CreateButton");
        owner.WaitFor("[StartButton]");
        // The joiner selects row 0 only after its list shows the new match.
        joiner.WaitFor("| 1 | 8");
        joiner.Type("select 0", "click EnterButton");
        joiner.WaitFor("[ReadyButton]");
        return (owner, joiner);
    }

    [Fact]
    public void WithoutServerTheGameGoesBackToTheMainMenu()
    {
        Game game = Start();
        game.WaitFor("MainContainer");
        game.Type("click MultiplayerButton");
        // The pattern [\s\S]* crosses line breaks and requires the MainMenu change to come after
        // the Multiplayer one.
        game.WaitUntil(() => Regex.IsMatch(game.Output, "ChangeScreen: Multiplayer[\\s\\S]*ChangeScreen: MainMenu"));
        Assert.Contains("[OfflineButton]", game.Screen);
    }

    [Fact]
    public void TheListShowsNoMatchAndBackGoesToTheMainMenu()
    {
        StartServer();
        Game game = Player();
        Assert.Contains("0: Não há partidas criadas no momento |  | ", game.Screen);
        Assert.Contains("[EnterButton] Entrar (disabled)", game.Screen);
        // The placeholder row can't be joined.
        game.Type("select 0", "click EnterButton");
        // This waits until the click shows in the output, so the check after it sees the screen
        // that followed the click.
        game.WaitUntil(() => game.Output.Contains("? click EnterButton"));
        Assert.Contains("[EnterButton] Entrar (disabled)", game.Screen);
        game.Type("click BackButton");
        game.WaitFor("MainContainer");
    }

    [Fact]
    public void CreatedMatchesAreListedAndJoined()
    {
        (Game owner, Game joiner) = Lobby();
        Assert.DoesNotContain("[StartButton]", joiner.Screen);
        Assert.Contains("[ReadyButton]", owner.Screen);
        // A third client sees the match listed with two players.
        Player().WaitFor("| 2 | 8");
    }

    [Fact]
    public void TheOwnerStartsOnceEveryoneIsReady()
    {
        (Game owner, Game joiner) = Lobby();
        owner.Type("click ReadyButton", "click StartButton");
        // The Start click while the joiner is not ready reaches the server, yet after half a
        // second the owner is still in the lobby.
        WaitForServerLog("Start", 1);
        Thread.Sleep(500);
        Assert.Contains("LobbyContainer", owner.Screen);
        joiner.Type("click ReadyButton");
        // Two Ready entries: one from the owner, one from the joiner.
        WaitForServerLog("Ready", 2);
        owner.Type("click StartButton");
        owner.WaitFor("MatchContainer");
        joiner.WaitFor("MatchContainer");
    }

    [Fact]
    public void ExitLeavesTheMatchAndTheOwnerCancelsIt()
    {
        (Game owner, Game joiner) = Lobby();
        joiner.Type("click ExitButton");
        // After the joiner exits, the match is listed again with one player, and the joiner can
        // rejoin it.
        joiner.WaitFor("| 1 | 8");
        joiner.Type("select 0", "click EnterButton");
        joiner.WaitFor("[ReadyButton]");
        owner.Type("click ExitButton");
        owner.WaitFor("Não há partidas");
        // When the owner exits, the match is removed for both clients.
        joiner.WaitFor("Não há partidas");
    }

    [Fact]
    public void PlayersWhoDropLeaveTheirMatch()
    {
        (Game owner, Game joiner) = Lobby();
        Game watcher = Player();
        watcher.WaitFor("| 2 | 8");
        // Killing the process leaves without clicking Exit. The watcher's list drops from two
        // players to one, and then to no match once the owner is gone too.
        joiner.Dispose();
        watcher.WaitFor("| 1 | 8");
        owner.Dispose();
        watcher.WaitFor("Não há partidas");
    }
}
