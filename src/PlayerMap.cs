/// <summary>
/// Links a Rewired player index to a game player id and name, with a point tally starting at zero.
/// </summary>
public class PlayerMap
{
    public int RewiredPlayerId { get; set; }
    public int PlayerId { get; set; }
    public string PlayerName { get; set; }
    public int Points { get; set; }

    public PlayerMap(int rewiredPlayerId, string playerName, int playerId)
    {
        RewiredPlayerId = rewiredPlayerId;
        PlayerName = playerName;
        PlayerId = playerId;
        Points = 0;
    }
}
