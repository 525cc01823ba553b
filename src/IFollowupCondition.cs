/// <summary>
/// Condition set up from data and checked against condition parameters.
/// </summary>
public interface IFollowupCondition
{
	void Setup(FollowupConditionData data);

	bool IsConditionMet(ConditionParams conditionParams);
}
