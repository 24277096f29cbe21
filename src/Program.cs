using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The start: creates what the game's scene holds, sets the inspector values, then runs the
/// engine stand-in's frame loop.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var ui = new GameObject("UI");
        ui.AddComponent<UIDocument>().visualTreeAsset = Resources.Load<VisualTreeAsset>("UI");
        ui.AddComponent<AudioSource>();
        UI screens = ui.AddComponent<UI>();
        // Blank placeholder sounds.
        screens.hoverSound = AudioClip.Create("hover", 1, 1, 44100, false);
        screens.clickSound = AudioClip.Create("click", 1, 1, 44100, false);

        var networkManager = new GameObject("NetworkManager");
        networkManager.AddComponent<MatchNetworkManager>();
        networkManager.AddComponent<NetworkController>();

        new GameObject("PlayersAssignment").AddComponent<PlayersAssignment>();

        for (int playerId = 0; playerId < 8; playerId++)
        {
            new GameObject($"Player{playerId}").AddComponent<PlayerController>().playerId = playerId;
        }

        Engine.Run();
    }
}
