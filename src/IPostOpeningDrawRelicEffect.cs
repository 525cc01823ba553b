/*
 * Relic effect applied after the opening draw, with a bool test and an IEnumerator apply.
 */
using UnityEngine;
using System.Collections;

public interface IPostOpeningDrawRelicEffect : IRelicEffect
{
    bool TestEffect(RelicEffectParams relicEffectParams);
    IEnumerator ApplyEffect(RelicEffectParams relicEffectParams);
}
