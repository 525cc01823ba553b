/*
 * Stops the hand from being discarded at end of turn: the test always passes, and the effect sets
 * outDiscardHand to false.
 */
using System.Collections;

public sealed class RelicEffectSuppressHandDiscard : RelicEffectBase, IEndTurnPreHandDiscardRelicEffect
{
    public bool TestEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams) => true;

    public IEnumerator ApplyEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams)
    {
        relicEffectParams.outDiscardHand = false;

        yield break;
    }
}
