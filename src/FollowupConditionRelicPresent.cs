/// <summary>
/// Passes when the save holds at least one relic with the configured relic's asset key.
/// </summary>
public class FollowupConditionRelicPresent : FollowupConditionBase
{
    private RelicData paramRelicData;

    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        return conditionParams.saveManager.GetRelicCount(paramRelicData.GetAssetKey()) > 0;
    }

    public override void Setup(FollowupConditionData data)
    {
        this.paramRelicData = data.ParamRelicData;
    }
}
