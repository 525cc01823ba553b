/// <summary>
/// Run kinds, Daily through Custom at 0 to 4, with None at -1.
/// </summary>
public enum RunType
{
    None = -1,
    Daily = 0,
    Class = 1,
    Share = 2,
    Matchmaker = 3,
    Custom = 4
}
