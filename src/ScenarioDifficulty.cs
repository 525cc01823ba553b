/// <summary>
/// Scenario difficulty tiers: Normal 0, Hard 1, Boss 2.
/// </summary>
public enum ScenarioDifficulty
{
    Normal = 0,
    Hard = 1,
    Boss = 2
}
