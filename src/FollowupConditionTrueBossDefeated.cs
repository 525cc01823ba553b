/// <summary>
/// Passes only when the run's recorded victory type is Hellforged.
/// </summary>
public class FollowupConditionTrueBossDefeated : FollowupConditionBase
{
    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        return conditionParams.saveManager.GetVictoryType() == SaveManager.VictoryType.Hellforged;
    }
}
