/// <summary>
/// Inputs passed to follow-up condition checks: save access and start distance.
/// </summary>
public class ConditionParams
{
    public SaveManager saveManager;
    public int startDistance;
}
