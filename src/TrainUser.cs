/// <summary>
/// Holds a user name and a multiplayer-highlight flag; ToString gives the name, or an empty string
/// when the name is null.
/// </summary>
public struct TrainUser
{
    public string Name { get; set; }
    public bool ShowMultiplayerHighlight { get; set; }

    public override string ToString()
    {
        return Name ?? "";
    }
}
