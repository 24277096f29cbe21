/*
 * Drives the screens of a multiplayer quiz game built on UI Toolkit and Mirror, as a single
 * persistent instance. ChangeScreen shows one of four containers and records the screen name in
 * currentScreen, and ButtonClickEvent reads that name to decide what a button click means. In a
 * match, ChangeScreen loads the questions and calls RenderQuestion, which opens answering.
 * ChoosenAnswer takes the first valid answer, colours the labels and changes points, then
 * UpdatePlayersPoints redraws the ranking and schedules the next question. Lobby and match
 * requests go to NetworkController.instance, and RefreshMatchList fills the open-match table from
 * a dictionary of MatchInfo.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Mirror;
using System;
using System.Linq;
using System.Collections.Generic;
using Mirror.Examples.MultipleMatch;

public class UI : MonoBehaviour
{
    /// <summary>
    /// Shared instance set in Awake, which other code can call into, for example to pass answers or
    /// new players.
    /// </summary>
    public static UI instance;

    /// <summary>
    /// Added to a player's Points on a correct answer. The wrong-answer value below is negative, so
    /// a player at 0 who answers right and then wrong ends at 250.
    /// </summary>
    [SerializeField] private int pointsToCorrectAnswer = 500;
    [SerializeField] private int pointsToWrongAnswer = -250;
    /// <summary>
    /// The question on screen. Its CorrectOption is compared with 1-based option ids 1..4, which
    /// match labels Answer1..Answer4 and Options[0..3].
    /// </summary>
    [SerializeField] private Question currentQuestion;
    /// <summary>
    /// Gate for ChoosenAnswer. RenderQuestion sets it to true and the first accepted answer sets it
    /// to false, so only one answer counts per question.
    /// </summary>
    [SerializeField] private bool acceptingAnswers = false;

    public AudioClip hoverSound;
    public AudioClip clickSound;
    private AudioSource audioSource;

    private VisualElement root;
    private VisualElement mainContainer;
    private VisualElement lobbyContainer;
    private VisualElement multiplayerContainer;
    private VisualElement matchContainer;
    /// <summary>
    /// Must equal one of the names compared in ChangeScreen and ButtonClickEvent. OnEnable shows
    /// this screen first.
    /// </summary>
    public string currentScreen = "MainMenu";

    // Multiplayer
    private MultiColumnListView matchesListView;
    /// <summary>
    /// Backing list for the match table. The bindCell lambdas index into it, so it must be the list
    /// assigned to itemsSource.
    /// </summary>
    private List<ListViewMatch> matchesListViewData = new List<ListViewMatch>();
    /// <summary>
    /// Id of the match chosen in the table, or empty when there is none. The Enter button sends it
    /// to RequestJoinMatch.
    /// </summary>
    private string selectedMatch = string.Empty;

    void Awake()
    {
        // A second copy destroys its own GameObject and returns, so the first instance stays the
        // one in use.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnEnable()
    {
        // Order matters here: ConfigureUIComponents caches the containers that RegisterCallbacks
        // and ChangeScreen then query.
        audioSource = GetComponent<AudioSource>();
        ConfigureUIComponents();
        RegisterCallbacks();
        ChangeScreen(currentScreen);
    }

    public void RenderQuestion()
    {
        // The code below reads Options[0] to Options[3], so each question needs at least four
        // options.
        currentQuestion = QuestionsService.GetRandomQuestion();

        matchContainer.Q<Label>("LabelQuestion").text = currentQuestion.QuestionText;

        // Answer1..Answer4 take the prefixes Y, X, B and A in that order. Each colour is reset to
        // white to clear the green or red from the last answer.
        matchContainer.Q<Label>("Answer1").text = $"Y: {currentQuestion.Options[0].OptionText}";
        matchContainer.Q<Label>("Answer1").style.color = new StyleColor(Color.white);
        matchContainer.Q<Label>("Answer2").text = $"X: {currentQuestion.Options[1].OptionText}";
        matchContainer.Q<Label>("Answer2").style.color = new StyleColor(Color.white);
        matchContainer.Q<Label>("Answer3").text = $"B: {currentQuestion.Options[2].OptionText}";
        matchContainer.Q<Label>("Answer3").style.color = new StyleColor(Color.white);
        matchContainer.Q<Label>("Answer4").text = $"A: {currentQuestion.Options[3].OptionText}";
        matchContainer.Q<Label>("Answer4").style.color = new StyleColor(Color.white);

        acceptingAnswers = true;
    }

    public void NotifyNewPlayer(int playerId)
    {
        // Ids 0..7 map to the Player1..Player8 lobby labels, so playerId 2 shows "Player 3
        // conectado". Any other id changes nothing.
        if (playerId.Equals(0))
        {
            lobbyContainer.Q<VisualElement>("Player1").Q<Label>("Player1Label").text = $"Player 1 conectado";
        }
        else if (playerId.Equals(1))
        {
            lobbyContainer.Q<VisualElement>("Player2").Q<Label>("Player2Label").text = $"Player 2 conectado";
        }
        else if (playerId.Equals(2))
        {
            lobbyContainer.Q<VisualElement>("Player3").Q<Label>("Player3Label").text = $"Player 3 conectado";
        }
        else if (playerId.Equals(3))
        {
            lobbyContainer.Q<VisualElement>("Player4").Q<Label>("Player4Label").text = $"Player 4 conectado";
        }
        else if (playerId.Equals(4))
        {
            lobbyContainer.Q<VisualElement>("Player5").Q<Label>("Player5Label").text = $"Player 5 conectado";
        }
        else if (playerId.Equals(5))
        {
            lobbyContainer.Q<VisualElement>("Player6").Q<Label>("Player6Label").text = $"Player 6 conectado";
        }
        else if (playerId.Equals(6))
        {
            lobbyContainer.Q<VisualElement>("Player7").Q<Label>("Player7Label").text = $"Player 7 conectado";
        }
        else if (playerId.Equals(7))
        {
            lobbyContainer.Q<VisualElement>("Player8").Q<Label>("Player8Label").text = $"Player 8 conectado";
        }
    }

    public void ChoosenAnswer(int playerId, int optionId)
    {
        // Ignores the answer when answering is closed or the playerId is not in playersMap.
        // optionId is 1-based, like CorrectOption.
        if (acceptingAnswers && PlayersAssignment.instance.playersMap.Any(player => player.PlayerId.Equals(playerId)))
        {
            acceptingAnswers = false; // para o answer nao rodar 2x
            bool answerWasCorrect = currentQuestion.CorrectOption.Equals(optionId);

            // The Any check above ensures that a matching entry exists for this id.
            PlayerMap currentPlayer = PlayersAssignment.instance.playersMap.FirstOrDefault(player => player.PlayerId.Equals(playerId));

            // resposta certa
            if (currentQuestion.CorrectOption.Equals(1))
            {
                // The label of the correct option turns green in every case. The answering
                // player's name is added to it only if they picked it. For example, with
                // CorrectOption 3 and a pick of 3, Answer3 reads "B: text (name)" in green and the
                // player gains 500.
                var UIAnswer = matchContainer.Q<Label>("Answer1");

                if (answerWasCorrect)
                {
                    UIAnswer.text = $"Y: {currentQuestion.Options[0].OptionText} ({currentPlayer.PlayerName})";
                }

                UIAnswer.style.color = new StyleColor(Color.green);
            }
            else if (currentQuestion.CorrectOption.Equals(2))
            {
                var UIAnswer = matchContainer.Q<Label>("Answer2");

                if (answerWasCorrect)
                {
                    UIAnswer.text = $"X: {currentQuestion.Options[1].OptionText} ({currentPlayer.PlayerName})";
                }

                UIAnswer.style.color = new StyleColor(Color.green);
            }
            else if (currentQuestion.CorrectOption.Equals(3))
            {
                var UIAnswer = matchContainer.Q<Label>("Answer3");

                if (answerWasCorrect)
                {
                    UIAnswer.text = $"B: {currentQuestion.Options[2].OptionText} ({currentPlayer.PlayerName})";
                }

                UIAnswer.style.color = new StyleColor(Color.green);
            }
            else if (currentQuestion.CorrectOption.Equals(4))
            {
                var UIAnswer = matchContainer.Q<Label>("Answer4");

                if (answerWasCorrect)
                {
                    UIAnswer.text = $"A: {currentQuestion.Options[3].OptionText} ({currentPlayer.PlayerName})";
                }

                UIAnswer.style.color = new StyleColor(Color.green);
            }

            // resposta errada
            if (!answerWasCorrect)
            {
                // resposta em questao
                if (optionId.Equals(1))
                {
                    // On a wrong answer, the chosen label gets the player's name in red while the
                    // correct one stays green with no name. For example, with CorrectOption 2 and
                    // optionId 4, Answer2 is green, Answer4 is red and the player loses 250.
                    var UIAnswer = matchContainer.Q<Label>("Answer1");
                    UIAnswer.text = $"Y: {currentQuestion.Options[0].OptionText} ({currentPlayer.PlayerName})";

                    if (!answerWasCorrect)
                    {
                        UIAnswer.style.color = new StyleColor(Color.red);
                    }
                }
                else if (optionId.Equals(2))
                {
                    var UIAnswer = matchContainer.Q<Label>("Answer2");
                    UIAnswer.text = $"X: {currentQuestion.Options[1].OptionText} ({currentPlayer.PlayerName})";

                    if (!answerWasCorrect)
                    {
                        UIAnswer.style.color = new StyleColor(Color.red);
                    }
                }
                else if (optionId.Equals(3))
                {
                    var UIAnswer = matchContainer.Q<Label>("Answer3");
                    UIAnswer.text = $"B: {currentQuestion.Options[2].OptionText} ({currentPlayer.PlayerName})";

                    if (!answerWasCorrect)
                    {
                        UIAnswer.style.color = new StyleColor(Color.red);
                    }
                }
                else if (optionId.Equals(4))
                {
                    var UIAnswer = matchContainer.Q<Label>("Answer4");
                    UIAnswer.text = $"A: {currentQuestion.Options[3].OptionText} ({currentPlayer.PlayerName})";

                    if (!answerWasCorrect)
                    {
                        UIAnswer.style.color = new StyleColor(Color.red);
                    }
                }

                // pointsToWrongAnswer is negative, so this lowers the score and can take it below
                // zero.
                currentPlayer.Points += pointsToWrongAnswer;
            }
            else
            {
                currentPlayer.Points += pointsToCorrectAnswer;
            }

            Debug.Log(String.Format("PlayerId: {0}", playerId));
            Debug.Log(String.Format("Player detectado: {0}={1}={2}={3}", currentPlayer.RewiredPlayerId, currentPlayer.PlayerId, currentPlayer.PlayerName, currentPlayer.Points));

            // This also schedules the next question, so each accepted answer leads to a new
            // question.
            UpdatePlayersPoints();
        }
    }

    public void UpdatePlayersPoints()
    {
        // OrderByDescending is a stable sort, so players with equal points keep their playersMap
        // order in the ranking.
        List<PlayerMap> orderedPlayersByPoints = PlayersAssignment.instance.playersMap.OrderByDescending(player => player.Points).ToList();

        for (int i = 0; i < orderedPlayersByPoints.Count; i++)
        {
            // Position i is written to label RankingTop(i+1) through GetLabelRanking, for example
            // index 0 to RankingTop1.
            GetLabelRanking(i).text = $"{orderedPlayersByPoints[i].PlayerName}: {orderedPlayersByPoints[i].Points} pontos";
        }

        // Calls RenderQuestion by name after 3 seconds. acceptingAnswers stays false until then,
        // so answers given in the gap are ignored.
        Invoke("RenderQuestion", 3);
    }

    private void ConfigureUIComponents()
    {
        // Needs a UIDocument on the same GameObject. All element names queried below must exist in
        // its tree.
        root = GetComponent<UIDocument>().rootVisualElement;
        mainContainer = root.Q<VisualElement>("MainContainer");
        lobbyContainer = root.Q<VisualElement>("LobbyContainer");
        multiplayerContainer = root.Q<VisualElement>("MultiplayerContainer");
        matchContainer = root.Q<VisualElement>("MatchContainer");
        matchesListView = multiplayerContainer.Q<MultiColumnListView>("MatchesListView");
        InitializeListView();
    }

    private void InitializeListView()
    {
        // MultiColumnListView components are created when scrolled so room names must be stored instead
        matchesListView.columns[0].bindCell = (VisualElement cell, int index) =>
        {
            (cell as Label).text = matchesListViewData[index].Id;
        };

        // Column indexes 0, 1 and 2 show Id, CurrentPlayers and MaxPlayers. Each cell is treated
        // as a Label.
        matchesListView.columns[1].bindCell = (VisualElement cell, int index) =>
        {
            (cell as Label).text = matchesListViewData[index].CurrentPlayers;
        };

        matchesListView.columns[2].bindCell = (VisualElement cell, int index) =>
        {
            (cell as Label).text = matchesListViewData[index].MaxPlayers;
        };
    }

    private void RegisterCallbacks()
    {
        // MainMenu - Buttons
        ConfigureButton(mainContainer.Q<Button>("OfflineButton"));
        // The main menu and the lobby both have a button named "ExitButton". ButtonClickEvent
        // tells them apart by currentScreen, not by element.
        ConfigureButton(mainContainer.Q<Button>("MultiplayerButton"));
        ConfigureButton(mainContainer.Q<Button>("OptionsButton"));
        ConfigureButton(mainContainer.Q<Button>("ExitButton"));

        // Lobby - Buttons
        ConfigureButton(lobbyContainer.Q<Button>("ReadyButton"));
        ConfigureButton(lobbyContainer.Q<Button>("StartButton"));
        ConfigureButton(lobbyContainer.Q<Button>("ExitButton"));

        // Multiplayer
        ConfigureButton(multiplayerContainer.Q<Button>("EnterButton"));
        ConfigureButton(multiplayerContainer.Q<Button>("CreateButton"));
        ConfigureButton(multiplayerContainer.Q<Button>("BackButton"));
        ConfigureListView(matchesListView);
    }

    private void ConfigureButton(Button button)
    {
        // The lambda captures the button's name, and the click handler routes on that name
        // together with currentScreen.
        button.RegisterCallback<ClickEvent>(ev => ButtonClickEvent(button.name));
        button.RegisterCallback<PointerEnterEvent>(ev => ButtonHoverEvent());
    }

    private void ConfigureListView(MultiColumnListView listView)
    {
        matchesListView.RegisterCallback<ClickEvent>(ListViewClickEvent);
    }

    private void ListViewClickEvent(ClickEvent clickEvent)
    {
        // Note: for single selection: (m_ListView.selectedItem as <your row item type>)
        var selectedRow = matchesListView.selectedItem as ListViewMatch;

        // Only a row whose Id parses as a Guid enables Enter. The placeholder row added by
        // RefreshMatchList has text instead of an id, so clicking it clears the selection.
        if (selectedRow != null && Guid.TryParse(selectedRow.Id, out _))
        {
            selectedMatch = selectedRow.Id;
            multiplayerContainer.Q<Button>("EnterButton").SetEnabled(true);
        }
        else
        {
            selectedMatch = string.Empty;
            multiplayerContainer.Q<Button>("EnterButton").SetEnabled(false);
        }
    }

    private void ButtonClickEvent(string buttonName)
    {
        // One button name can mean different actions, chosen by the screen that is showing when
        // the click happens.
        if (currentScreen.Equals("MainMenu"))
        {
            if (buttonName.Equals("OfflineButton"))
            {
                ChangeScreen("Offline");
            }
            else if (buttonName.Equals("MultiplayerButton"))
            {
                ChangeScreen("Multiplayer");
            }
            else if (buttonName.Equals("OptionsButton"))
            {

            }
            else if (buttonName.Equals("ExitButton"))
            {
                Application.Quit();
            }
        }
        else if (currentScreen.Equals("Offline"))
        {
            if (buttonName.Equals("StartButton"))
            {
                ChangeScreen("OfflineMatch");
            }
            else if (buttonName.Equals("ExitButton"))
            {
                ChangeScreen("MainMenu");
            }
        }
        else if (currentScreen.Equals("Multiplayer"))
        {
            if (buttonName.Equals("EnterButton"))
            {
                NetworkController.instance.RequestJoinMatch(selectedMatch);
            }
            else if (buttonName.Equals("CreateButton"))
            {
                NetworkController.instance.RequestCreateMatch();
            }
            else if (buttonName.Equals("BackButton"))
            {
                ChangeScreen("MainMenu");
            }
        }
        else if (currentScreen.Equals("Online"))
        {
            if (buttonName.Equals("ReadyButton"))
            {
                NetworkController.instance.RequestReadyChange();
            }
            else if (buttonName.Equals("StartButton"))
            {
                NetworkController.instance.RequestStartMatch();
            }
            else if (buttonName.Equals("ExitButton"))
            {
                // The match owner cancels the whole match, while any other player only leaves it.
                if (NetworkController.instance.isOwner)
                {
                    NetworkController.instance.RequestCancelMatch();
                }
                else
                {
                    NetworkController.instance.RequestLeaveMatch();
                }
            }
        }
        else if (currentScreen.Equals("OfflineMatch"))
        {
        }

        // Runs after the dispatch for every registered button click, on every screen, including
        // buttons that do nothing.
        PlaySound(clickSound);
    }

    /// <summary>
    /// Hides all four containers and then shows the one for the requested screen. isOwner is read
    /// only for "Online". An unrecognised name leaves everything hidden but is still stored in
    /// currentScreen.
    /// </summary>
    public void ChangeScreen(string screen, bool isOwner = false)
    {
        Debug.Log($"ChangeScreen: {screen}");

        mainContainer.style.display = DisplayStyle.None;
        lobbyContainer.style.display = DisplayStyle.None;
        multiplayerContainer.style.display = DisplayStyle.None;
        matchContainer.style.display = DisplayStyle.None;

        if (screen.Equals("MainMenu"))
        {
            mainContainer.style.display = DisplayStyle.Flex;
        }
        else if (screen.Equals("Offline"))
        {
            // The lobby container serves both the Offline and Online screens. Offline hides Ready
            // and always shows Start.
            lobbyContainer.Q<Button>("ReadyButton").style.display = DisplayStyle.None;
            lobbyContainer.Q<Button>("ExitButton").style.display = DisplayStyle.Flex;
            lobbyContainer.Q<Button>("StartButton").style.display = DisplayStyle.Flex;
            lobbyContainer.style.display = DisplayStyle.Flex;

            PlayersAssignment.instance.PlayerCanAssign(true);
        }
        else if (screen.Equals("Multiplayer"))
        {
            multiplayerContainer.style.display = DisplayStyle.Flex;

            // Connects only when no client is active, so coming back to this screen from the menu
            // does not start a second connection.
            if (!NetworkClient.active)
            {
                MatchNetworkManager.instance.StartConnect();
            }
        }
        else if (screen.Equals("Online"))
        {
            lobbyContainer.Q<Button>("ReadyButton").style.display = DisplayStyle.Flex;
            lobbyContainer.Q<Button>("ExitButton").style.display = DisplayStyle.Flex;
            lobbyContainer.Q<Button>("StartButton").style.display = isOwner ? DisplayStyle.Flex : DisplayStyle.None;
            lobbyContainer.style.display = DisplayStyle.Flex;

            PlayersAssignment.instance.PlayerCanAssign(true);
        }
        else if (screen.Equals("OfflineMatch") || screen.Equals("OnlineMatch"))
        {
            // Player assignment is turned off for the match. The question data is loaded before
            // RenderQuestion picks the first question, and the match container is shown after
            // that.
            PlayersAssignment.instance.PlayerCanAssign(false);
            QuestionsService.ReadData();
            RenderQuestion();
            matchContainer.style.display = DisplayStyle.Flex;

            var textRanking1 = matchContainer.Q<Label>("RankingTop1");
            var textRanking2 = matchContainer.Q<Label>("RankingTop2");
            var textRanking3 = matchContainer.Q<Label>("RankingTop3");
            var textRanking4 = matchContainer.Q<Label>("RankingTop4");
            var textRanking5 = matchContainer.Q<Label>("RankingTop5");
            var textRanking6 = matchContainer.Q<Label>("RankingTop6");
            var textRanking7 = matchContainer.Q<Label>("RankingTop7");
            var textRanking8 = matchContainer.Q<Label>("RankingTop8");

            textRanking1.style.display = DisplayStyle.None;
            textRanking2.style.display = DisplayStyle.None;
            textRanking3.style.display = DisplayStyle.None;
            textRanking4.style.display = DisplayStyle.None;
            textRanking5.style.display = DisplayStyle.None;
            textRanking6.style.display = DisplayStyle.None;
            textRanking7.style.display = DisplayStyle.None;
            textRanking8.style.display = DisplayStyle.None;

            // Shows one ranking label per player, up to eight. With 3 players, RankingTop1..3 are
            // visible and RankingTop4..8 stay hidden.
            int playersCount = PlayersAssignment.instance.playersMap.Count;

            if (playersCount >= 1)
            {
                textRanking1.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 2)
            {
                textRanking2.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 3)
            {
                textRanking3.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 4)
            {
                textRanking4.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 5)
            {
                textRanking5.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 6)
            {
                textRanking6.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 7)
            {
                textRanking7.style.display = DisplayStyle.Flex;
            }

            if (playersCount >= 8)
            {
                textRanking8.style.display = DisplayStyle.Flex;
            }
        }

        // Set last, so the screen's own setup above runs while the previous name is still stored.
        currentScreen = screen;
    }

    public void RefreshMatchList(Dictionary<Guid, MatchInfo> openMatches)
    {
        // The list is rebuilt in full on each call. When there are no matches, a single text row
        // is shown and Enter is disabled, because there is nothing to join.
        matchesListViewData.Clear();

        if (openMatches.Count.Equals(0))
        {
            matchesListViewData.Add(new ListViewMatch
            {
                Id = "Não há partidas criadas no momento",
                CurrentPlayers = string.Empty,
                MaxPlayers = string.Empty
            });

            selectedMatch = string.Empty;
            multiplayerContainer.Q<Button>("EnterButton").SetEnabled(false);
        }
        else
        {
            // Rows follow the dictionary's enumeration order. Each row holds the match id as text,
            // so ListViewClickEvent can parse it back as a Guid.
            foreach (var match in openMatches.Values)
            {
                matchesListViewData.Add(new ListViewMatch
                {
                    Id = $"{match.matchId}",
                    CurrentPlayers = $"{match.players}",
                    MaxPlayers = $"{match.maxPlayers}"
                });
            }
        }

        // Reassigning itemsSource and calling Rebuild makes the table rebind its cells from the
        // refreshed data.
        matchesListView.itemsSource = matchesListViewData;
        matchesListView.Rebuild();
    }

    private void ButtonHoverEvent()
    {
        PlaySound(hoverSound);
    }

    private void PlaySound(AudioClip sound)
    {
        // A missing AudioSource or an unassigned clip silently skips the sound.
        if (audioSource != null && sound != null)
        {
            audioSource.PlayOneShot(sound);
        }
    }

    private Label GetLabelRanking(int id)
    {
        // Maps ranking positions 0..7 to labels RankingTop1..RankingTop8 and returns null for any
        // other index.
        if (id.Equals(0))
        {
            return matchContainer.Q<Label>("RankingTop1");
        }
        else if (id.Equals(1))
        {
            return matchContainer.Q<Label>("RankingTop2");
        }
        else if (id.Equals(2))
        {
            return matchContainer.Q<Label>("RankingTop3");
        }
        else if (id.Equals(3))
        {
            return matchContainer.Q<Label>("RankingTop4");
        }
        else if (id.Equals(4))
        {
            return matchContainer.Q<Label>("RankingTop5");
        }
        else if (id.Equals(5))
        {
            return matchContainer.Q<Label>("RankingTop6");
        }
        else if (id.Equals(6))
        {
            return matchContainer.Q<Label>("RankingTop7");
        }
        else if (id.Equals(7))
        {
            return matchContainer.Q<Label>("RankingTop8");
        }

        return null;
    }
}
