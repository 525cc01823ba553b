/*
 * Gives played cards of one type that carry the exhaust trait a percentage chance to skip
 * exhausting when discarded. The pre-discard test rolls the chance and sets the suppressed trait.
 * Its result is kept in testPassed, which TestOnCardDiscarded returns and OnCardDiscarded clears
 * after notifying the room.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectSuppressExhaust : RelicEffectBase, IOnDiscardRandomRelicEffect
{
    int percentageChance;
    CardType cardType;
    bool testPassed = false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        // Clamped to 0..100, so a parameter of 150 behaves as 100 and -5 as 0.
        percentageChance = Mathf.Clamp(relicEffectData.GetParamInt(), 0, 100);
        cardType = relicEffectData.GetParamCardType();
    }

    public bool TestOnPlayCardPreDiscard(CardDiscardedRelicEffectParams relicEffectParams)
    {
        CardState card = relicEffectParams.discardCardParams.discardCard;
        // Reset first so a card that fails any check cannot reuse a pass from an earlier card.
        testPassed = false;

        if (!relicEffectParams.discardCardParams.wasPlayed || !card.HasTrait(typeof(CardTraitExhaustState)))
        {
            return false;
        }

        if (card.GetCardType() != cardType)
        {
            return false;
        }

        int randResult = RandomManager.Range(0, 100, RngId.Battle);
        testPassed = randResult < percentageChance;
        if (testPassed)
        {
            relicEffectParams.discardCardParams.outSuppressTraitOnDiscard = typeof(CardTraitExhaustState);
        }

        return testPassed;
    }

    public bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams) => testPassed;

    public IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        NotifyRoomRelicTriggered(relicEffectParams);

        relicEffectParams.discardCardParams.outSuppressTraitOnDiscard = typeof(CardTraitExhaustState);

        testPassed = false;
        yield break;
    }
}
