/// <summary>
/// Passes when the metagame Hellforged save data records at least paramInt boss defeats for the
/// current run's main class, looked up by that class's ID. The condition fails when that metagame
/// data is absent.
/// </summary>
public sealed class FollowupConditionHellforgedBossDefeatedCount : FollowupConditionBase
{
    private int paramInt;

    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        var hellforgedMetagameSaveData = conditionParams.saveManager.GetMetagameSave().GetHellforgedMetagameSaveData();
        if (hellforgedMetagameSaveData == null)
        {
            return false;
        }

        var defeats = hellforgedMetagameSaveData.GetMainClassBossDefeats(conditionParams.saveManager.GetMainClass().GetID());
        return defeats >= this.paramInt;
    }

    public override void Setup(FollowupConditionData data)
    {
        this.paramInt = data.ParamInt;
    }
}
