/// <summary>
/// Holds one match's id and player counts, all stored as strings.
/// </summary>
public class ListViewMatch
{
    public string Id { get; set; }
    public string CurrentPlayers { get; set; }
    public string MaxPlayers { get; set; }
}
