/// <summary>
/// Passes when the save holds at least paramInt copies of the configured card, counted by the
/// card's asset key.
/// </summary>
public class FollowupConditionCardCount : FollowupConditionBase
{
    private int paramInt;
    private CardData paramCardData;

    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        return conditionParams.saveManager.GetCardCount(paramCardData.GetAssetKey()) >= paramInt;
    }

    public override void Setup(FollowupConditionData data)
    {
        this.paramInt = data.ParamInt;
        this.paramCardData = data.ParamCardData;
    }
}
