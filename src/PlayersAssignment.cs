using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

/// <summary>
/// Joins the players who press an option button while joining is allowed. The game's player id
/// is the Rewired id, as PlayerController answers with its Rewired playerId.
/// </summary>
public class PlayersAssignment : MonoBehaviour
{
    public static PlayersAssignment instance;

    public List<PlayerMap> playersMap = new List<PlayerMap>();
    private bool canAssign = false;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (!canAssign || !ReInput.isReady) return;

        foreach (Player player in ReInput.players.GetPlayers())
        {
            bool pressed = player.GetButtonDown("Option1") || player.GetButtonDown("Option2") || player.GetButtonDown("Option3") || player.GetButtonDown("Option4");

            if (pressed && !playersMap.Any(map => map.RewiredPlayerId.Equals(player.id)))
            {
                playersMap.Add(new PlayerMap(player.id, $"Player {player.id + 1}", player.id));
                UI.instance.NotifyNewPlayer(player.id);
            }
        }
    }

    public void PlayerCanAssign(bool canAssign)
    {
        this.canAssign = canAssign;
    }
}
