/// <summary>
/// Declares the status effect with id eatmany, which adds no behaviour of its own.
/// </summary>
public sealed class StatusEffectEatManyState : StatusEffectState
{
    public const string StatusId = "eatmany";
}
