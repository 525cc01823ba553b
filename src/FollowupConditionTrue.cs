/// <summary>
/// Condition that is always met, whatever the params.
/// </summary>
public class FollowupConditionTrue : FollowupConditionBase
{
    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        return true;
    }
}
