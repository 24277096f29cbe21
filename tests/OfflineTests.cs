/*
 * Drives the game through its console with no server. The main menu tests check the buttons, their
 * sounds and exiting. The offline tests join pads in the lobby, start a match, and check the
 * question, the answer colours and the scores against Questions.json, which is read once from the
 * build output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void StartShowsTheMainMenu()
    {
        using var game = new Game();
        string screen = game.WaitFor("MainContainer");
        Assert.Contains("[OfflineButton] Offline", screen);
        Assert.Contains("[MultiplayerButton] Multiplayer", screen);
        Assert.Contains("[OptionsButton] Opções", screen);
        Assert.Contains("[ExitButton] Sair", screen);
        // The lobby is not on screen until Offline is clicked.
        Assert.DoesNotContain("LobbyContainer", screen);
    }

    [Fact]
    public void HoverAndClickPlayTheirSounds()
    {
        using var game = new Game();
        game.WaitFor("MainContainer");
        game.Type("hover OptionsButton");
        game.WaitFor("♪ hover");
        game.Type("click OptionsButton");
        game.WaitFor("♪ click");
    }

    [Fact]
    public void ExitEndsTheGame()
    {
        using var game = new Game();
        game.WaitFor("MainContainer");
        game.Type("click ExitButton");
        Assert.Equal(0, game.Exit());
    }
}

public class OfflineTests
{
    /// <summary>
    /// IncludeFields lets the serializer fill public fields as well as properties.
    /// </summary>
    private static readonly QuestionList questions = JsonSerializer.Deserialize<QuestionList>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Questions.json")), new JsonSerializerOptions { IncludeFields = true });

    private static Game Lobby(params int[] players)
    {
        var game = new Game();
        game.WaitFor("MainContainer");
        game.Type("click OfflineButton");
        game.WaitFor("LobbyContainer");
        // Each pad presses an option picked by player % 4 + 1, so pad 2 presses Option3.
        foreach (int player in players) game.Type($"press {player} Option{player % 4 + 1}");
        // Pad n shows as Player n + 1, so for pads 0 and 2 this waits for "Player 3 conectado".
        game.WaitFor($"Player {players.Last() + 1} conectado");
        return game;
    }

    // The question on screen, found in Questions.json.
    private static Question Shown(string screen) => questions.Questions.Single(question => screen.Contains(question.QuestionText));

    [Fact]
    public void PlayersJoinAndExitGoesBack()
    {
        using var game = Lobby(0, 2);
        Assert.Contains("Player 1 conectado", game.Screen);
        // Only pads 0 and 2 joined, which show as Players 1 and 3.
        Assert.DoesNotContain("Player 2 conectado", game.Screen);
        game.Type("click ExitButton");
        game.WaitFor("MainContainer");
    }

    [Fact]
    public void StartShowsAQuestionAndARankingLineAPlayer()
    {
        // Pad 0 presses twice, but the ranking still has only two lines, one for each distinct
        // pad.
        using var game = Lobby(0, 0, 2);
        game.Type("click StartButton");
        string screen = game.WaitFor("MatchContainer");
        Question question = Shown(screen);
        // The keys Y, X, B and A label options 1 to 4 in order, and every option is white before
        // anyone answers.
        string[] keys = { "Y", "X", "B", "A" };
        for (int i = 0; i < 4; i++) Assert.Contains($"{keys[i]}: {question.Options[i].OptionText} (white)", screen);
        Assert.Contains("2º", screen);
        Assert.DoesNotContain("3º", screen);
    }

    [Fact]
    public void FirstAnswerScoresAndANewQuestionFollows()
    {
        using var game = Lobby(0, 1);
        game.Type("click StartButton");
        Question question = Shown(game.WaitFor("MatchContainer"));
        // Pad 5 never joined, so its answer is ignored and pad 1 answers first.
        game.Type($"press 5 Option{question.CorrectOption}", $"press 1 Option{question.CorrectOption}", $"press 0 Option{question.CorrectOption}");
        // Pad 0's press is the last one typed, so once it is logged the other two presses have
        // been read.
        game.WaitUntil(() => game.Output.Contains("PlayerId do Controller: 0"));
        string screen = game.Screen;
        // CorrectOption counts from 1, so its text is at index CorrectOption - 1. The first
        // correct answer came from pad 1, which shows as Player 2.
        Assert.Contains($"{question.Options[question.CorrectOption - 1].OptionText} (Player 2) (green)", screen);
        // The first correct answer gains 500. Pad 0's later correct answer leaves Player 1 at 0.
        Assert.Matches(@"Player 2: 500 pontos\s+Player 1: 0 pontos", screen);

        // The next question is read only once the green mark has left the screen.
        question = Shown(game.WaitUntil(() => !game.Screen.Contains("(green)")));
        // This takes the next option round the cycle, so a correct option of 4 gives 1. It never
        // equals the correct one.
        int wrong = question.CorrectOption % 4 + 1;
        game.Type($"press 0 Option{wrong}");
        screen = game.WaitFor("(red)");
        Assert.Contains($"{question.Options[wrong - 1].OptionText} (Player 1) (red)", screen);
        Assert.Contains($"{question.Options[question.CorrectOption - 1].OptionText} (green)", screen);
        // A wrong answer costs 250, so Player 1 falls from 0 to -250.
        Assert.Matches(@"Player 2: 500 pontos\s+Player 1: -250 pontos", screen);
    }
}
