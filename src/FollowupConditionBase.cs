/// <summary>
/// Base for followup conditions: subclasses must implement IsConditionMet, and Setup does nothing
/// unless overridden.
/// </summary>
public abstract class FollowupConditionBase : IFollowupCondition
{
    public abstract bool IsConditionMet(ConditionParams conditionParams);

    public virtual void Setup(FollowupConditionData data)
    { }
}
