/*
 * Runs a match lobby. Clients send a ServerMatchMessage naming an operation. The server checks it
 * against three tables (each connection's match, each open match's owner, the ready connections),
 * updates them, answers the affected clients and then sends the open-match list to every ready
 * connection. On a client, each answer becomes a screen change through UI.instance, and isOwner
 * records whether this client created its match. The class derives from MonoBehaviour, not
 * NetworkManager, so its On... methods run only when called from elsewhere. Each side's messages
 * are handled only after OnStartServer or OnStartClient has registered its handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;
using Mirror.Examples.MultipleMatch;

/// <summary>
/// Clients send every value but List. The server answers with List, Create, Join, Start and Leave;
/// it treats Cancel exactly as Leave and never answers Ready.
/// </summary>
public enum MatchOperation { List, Create, Join, Ready, Start, Leave, Cancel }

/// <summary>
/// Client to server: a request. matchId is the text of the selected row, for Join.
/// </summary>
public struct ServerMatchMessage : NetworkMessage
{
    public MatchOperation operation;
    public string matchId;
}

/// <summary>
/// Server to client: the open matches (List), or what became of the client's player.
/// </summary>
public struct ClientMatchMessage : NetworkMessage
{
    public MatchOperation operation;
    /// <summary>
    /// Set only for List; in every other answer it stays null.
    /// </summary>
    public Dictionary<Guid, MatchInfo> openMatches;
}

public class NetworkController : MonoBehaviour
{
    public static NetworkController instance;
    /// <summary>
    /// Client side: set by a Create answer, cleared by any other non-List answer and on disconnect.
    /// </summary>
    public bool isOwner;

    /// <summary>
    /// With 7 players, owner included, an eighth can join; a ninth is ignored.
    /// </summary>
    private const int maxPlayers = 8;

    // Server only: the match each connection is in, the owner of each open match, who is ready.
    private readonly Dictionary<NetworkConnectionToClient, Guid> playerMatches = new Dictionary<NetworkConnectionToClient, Guid>();
    private readonly Dictionary<Guid, NetworkConnectionToClient> matchOwners = new Dictionary<Guid, NetworkConnectionToClient>();
    private readonly HashSet<NetworkConnectionToClient> readyPlayers = new HashSet<NetworkConnectionToClient>();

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

    #region Client Requests

    public void RequestCreateMatch()
    {
        Request(MatchOperation.Create);
    }

    public void RequestJoinMatch(string matchId)
    {
        Request(MatchOperation.Join, matchId);
    }

    public void RequestReadyChange()
    {
        Request(MatchOperation.Ready);
    }

    public void RequestStartMatch()
    {
        Request(MatchOperation.Start);
    }

    public void RequestLeaveMatch()
    {
        Request(MatchOperation.Leave);
    }

    public void RequestCancelMatch()
    {
        Request(MatchOperation.Cancel);
    }

    private void Request(MatchOperation operation, string matchId = null)
    {
        NetworkClient.Send(new ServerMatchMessage { operation = operation, matchId = matchId });
    }
    #endregion

    #region Server

    public void OnStartServer()
    {
        NetworkServer.RegisterHandler<ServerMatchMessage>(OnServerMatchMessage);
    }

    public void OnStopServer()
    {
    }

    public void OnServerReady(NetworkConnectionToClient conn)
    {
        // Only the newly ready connection gets the list here; the others are not sent it again.
        conn.Send(MatchList());
    }

    /// <summary>
    /// As an iterator, its body runs only when enumerated, for example by StartCoroutine; a bare
    /// call changes nothing. LeaveMatch runs first so the broadcast list no longer counts the lost
    /// player.
    /// </summary>
    public IEnumerator OnServerDisconnect(NetworkConnectionToClient conn)
    {
        LeaveMatch(conn);
        NetworkServer.SendToReady(MatchList());
        yield break;
    }

    private void OnServerMatchMessage(NetworkConnectionToClient conn, ServerMatchMessage msg)
    {
        Debug.Log($"Conexão {conn.connectionId}: {msg.operation} {msg.matchId}");
        bool inMatch = playerMatches.TryGetValue(conn, out Guid matchId);

        // A request whose conditions fail gets no answer of its own, for example Create while
        // already in a match; the list is still broadcast below.
        if (msg.operation.Equals(MatchOperation.Create) && !inMatch)
        {
            matchId = Guid.NewGuid();
            matchOwners[matchId] = conn;
            playerMatches[conn] = matchId;
            conn.Send(new ClientMatchMessage { operation = MatchOperation.Create });
        }
        else if (msg.operation.Equals(MatchOperation.Join) && !inMatch && Guid.TryParse(msg.matchId, out matchId)
            && matchOwners.ContainsKey(matchId) && PlayersIn(matchId).Count < maxPlayers)
        {
            // A text that is not a Guid, or the id of a match closed since the list was sent,
            // fails the checks above.
            playerMatches[conn] = matchId;
            conn.Send(new ClientMatchMessage { operation = MatchOperation.Join });
        }
        else if (msg.operation.Equals(MatchOperation.Ready) && inMatch)
        {
            // Remove fails only if the player was not ready, so each Ready request toggles the
            // state.
            if (!readyPlayers.Remove(conn))
            {
                readyPlayers.Add(conn);
            }
        }
        else if (msg.operation.Equals(MatchOperation.Start) && inMatch && matchOwners[matchId] == conn
            && PlayersIn(matchId).All(readyPlayers.Contains))
        {
            // Only the owner may start, and only when every player in the match, owner included,
            // is ready. All of them get Start, and because the owner is among them the match
            // closes and drops off the list.
            RemovePlayers(matchId, PlayersIn(matchId), MatchOperation.Start);
        }
        else if (msg.operation.Equals(MatchOperation.Leave) || msg.operation.Equals(MatchOperation.Cancel))
        {
            LeaveMatch(conn);
        }

        NetworkServer.SendToReady(MatchList());
    }

    // The owner who leaves cancels the match: every player in it leaves.
    private void LeaveMatch(NetworkConnectionToClient conn)
    {
        if (playerMatches.TryGetValue(conn, out Guid matchId))
        {
            // An owner's leave takes every player with it; anyone else leaves alone.
            var players = matchOwners[matchId] == conn ? PlayersIn(matchId) : new List<NetworkConnectionToClient> { conn };
            RemovePlayers(matchId, players, MatchOperation.Leave);
        }
    }

    // Takes the players out of the match and tells each; without its owner the match closes.
    private void RemovePlayers(Guid matchId, List<NetworkConnectionToClient> players, MatchOperation operation)
    {
        foreach (NetworkConnectionToClient player in players)
        {
            playerMatches.Remove(player);
            readyPlayers.Remove(player);
            player.Send(new ClientMatchMessage { operation = operation });
        }

        // The indexer throws for a closed match. That never happens from here, because a match
        // closes only when its owner's removal takes every player out, so no playerMatches entry
        // points at a closed match.
        if (players.Contains(matchOwners[matchId]))
        {
            matchOwners.Remove(matchId);
        }
    }

    private List<NetworkConnectionToClient> PlayersIn(Guid matchId)
    {
        return playerMatches.Where(player => player.Value.Equals(matchId)).Select(player => player.Key).ToList();
    }

    private ClientMatchMessage MatchList()
    {
        var openMatches = matchOwners.Keys.ToDictionary(id => id, id => new MatchInfo { matchId = id, players = PlayersIn(id).Count, maxPlayers = maxPlayers });
        return new ClientMatchMessage { operation = MatchOperation.List, openMatches = openMatches };
    }
    #endregion

    #region Client

    public void OnStartClient()
    {
        NetworkClient.RegisterHandler<ClientMatchMessage>(OnClientMatchMessage);
    }

    public void OnStopClient()
    {
    }

    public void OnClientConnect()
    {
    }

    // The server is gone or could not be reached.
    public void OnClientDisconnect()
    {
        isOwner = false;
        UI.instance.ChangeScreen("MainMenu");
    }

    private void OnClientMatchMessage(ClientMatchMessage msg)
    {
        if (msg.operation.Equals(MatchOperation.List))
        {
            UI.instance.RefreshMatchList(msg.openMatches);
            return;
        }

        isOwner = msg.operation.Equals(MatchOperation.Create);
        // Start leads to OnlineMatch, Leave to Multiplayer, and Create or Join to the Online
        // lobby. A player whose owner left gets Leave and returns to Multiplayer with isOwner
        // false.
        string screen = msg.operation.Equals(MatchOperation.Start) ? "OnlineMatch" : msg.operation.Equals(MatchOperation.Leave) ? "Multiplayer" : "Online";
        UI.instance.ChangeScreen(screen, isOwner);
    }
    #endregion
}
