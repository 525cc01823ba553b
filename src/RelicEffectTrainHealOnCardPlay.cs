/*
 * Heals the player's tower by a fixed amount whenever a played card passes this relic's card type
 * and subtype checks.
 */
using System.Collections;

public sealed class RelicEffectTrainHealOnCardPlay : RelicEffectBase, ICardPlayedRelicEffect {
    int healAmount;
    SubtypeData subtypeData;
    /// <summary>
    /// CardType.Invalid means no type filter, as TestCardPlayed skips the type check for it;
    /// Initialize overwrites it with the card type parameter.
    /// </summary>
    CardType cardType = CardType.Invalid;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, relicData, relicEffectData);
        healAmount = relicEffectData.GetParamInt();
        subtypeData = relicEffectData.GetParamCharacterSubtype();
        cardType = relicEffectData.GetParamCardType();
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams) {
        if (cardType != CardType.Invalid && relicEffectParams.cardState.GetCardType() != cardType)
            return false;
        // Once the type filter passes, the subtype check in CardManager alone decides the result.
        return CardManager.DoesCardStatePassSubtypeCheck(relicEffectParams.cardState, subtypeData, relicEffectParams.relicManager);
    }

    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams) {
        NotifyRelicTriggered(relicEffectParams.relicManager, (CharacterUI)null);

        relicEffectParams.playerManager.HealTowerHP(healAmount);
        yield break;
    }
}
