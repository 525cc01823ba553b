/*
 * Relic effect applied at turn start, returned as an IEnumerator to step through.
 */
using System.Collections;

public interface IOnTurnStartRelicEffect : IRelicEffect
{
    IEnumerator ApplyEffect(RelicEffectParams relicEffectParams);
}
