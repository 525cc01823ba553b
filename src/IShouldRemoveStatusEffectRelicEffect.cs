/// <summary>
/// Decides whether a status effect should be removed, given relic parameters.
/// </summary>
public interface IShouldRemoveStatusEffectRelicEffect
{
    bool GetShouldRemove(GetShouldRemoveRelicEffectParams relicEffectParams);
}
