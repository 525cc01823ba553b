/// <summary>
/// Passes once the distance traveled since this condition was recorded reaches paramInt. A nonzero
/// paramAdditionalInt also closes the window at paramInt plus that amount.
/// </summary>
public sealed class FollowupConditionBattleDelay : FollowupConditionBase
{
    private int paramInt;
    private int paramAdditionalInt;

    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        var distanceTraveled = conditionParams.saveManager.GetCurrentDistance() - conditionParams.startDistance;
        var canFollowUp1 = distanceTraveled >= this.paramInt;
        var canFollowUp2 = true;
        // Zero means there is no upper bound. With paramInt 2 and additional 3, distances 2
        // through 5 pass and 6 fails.
        if (this.paramAdditionalInt != 0)
        {
            canFollowUp2 = distanceTraveled <= this.paramInt + this.paramAdditionalInt;
        }

        return canFollowUp1 && canFollowUp2;
    }

    public override void Setup(FollowupConditionData data)
    {
        this.paramInt = data.ParamInt;
        this.paramAdditionalInt = data.ParamAdditionalInt;
    }
}
