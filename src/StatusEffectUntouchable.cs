/// <summary>
/// Id of the untouchable status for code that checks for it without needing the state class.
/// </summary>
public static class StatusEffectUntouchable
{
    public const string STATUS_ID = StatusEffectUntouchableState.StatusId;
}
