/*
 * When a played card carries every configured trait, this adds a fixed bonus to both the heal and
 * the damage of each spell card the card manager holds, scaled per card by that card's trait
 * multiplier. TestCardPlayed checks the traits and collects the spell cards into the shared
 * spellCards list. OnCardPlayed then walks that same list, so it relies on TestCardPlayed having
 * run for the same play. The list is cleared and refilled on every test that gets past the trait
 * check.
 */
using System.Collections;
using System.Collections.Generic;

public class RelicEffectModifyCardMagicPowerOnCardPlayed : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
    private int powerModifier;
    private List<string> requiredTraits;

    /// <summary>
    /// Buffer shared between the test and the apply step, with room for 20 cards set up front; it
    /// holds whatever spells the last passing test found.
    /// </summary>
    private List<CardState> spellCards = new List<CardState>(20);

    public override string GetActivatedDescription()
    {
        // The base activated description is used as a format string, and powerModifier fills its
        // first placeholder.
        return string.Format(base.GetActivatedDescription(), powerModifier);
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.powerModifier = relicEffectData.GetParamInt();
        // A zero modifier only logs a warning; setup carries on, and the effect would then add 0.
        if (this.powerModifier == 0)
        {
            LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay, $"Power modifier must be non-zero for RelicEffectModifyCardMagicPowerOnCardPlayed on relic '{relicData.name}'");
        }

        requiredTraits = new List<string>();
        foreach (CardTraitData trait in relicEffectData.GetTraits())
        {
            requiredTraits.Add(trait.GetTraitStateName());
        }
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        // Every required trait must appear among the played card's traits, in any order. An empty
        // list lets every card pass.
        foreach (string requiredTrait in requiredTraits)
        {
            bool found = false;
            foreach (CardTraitData traitData in relicEffectParams.cardState.GetTraits())
            {
                if (requiredTrait == traitData.GetTraitStateName())
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }
        }

        spellCards.Clear();
        spellCards.AddRange(relicEffectParams.cardManager.GetAllCards());
        // Only spells stay in the list, so the test fails when the card manager holds no spell
        // cards at all.
        spellCards.RemoveAll((card) => card.GetCardType() != CardType.Spell);
        return spellCards.Count > 0;
    }

    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        this.NotifyRoomRelicTriggered(relicEffectParams);
        
        foreach (CardState card in spellCards)
        {
            // For example, powerModifier 2 and a trait multiplier of 3 give +6 heal and +6 damage
            // on that card.
            int modifier = powerModifier * card.GetMagicPowerMultiplierFromTraits();
            card.GetTemporaryCardStateModifiers().IncrementAdditionalHeal(modifier);
            card.GetTemporaryCardStateModifiers().IncrementAdditionalDamage(modifier);
            card.UpdateDamageText();
            card.UpdateCardBodyText(null);
            relicEffectParams.cardManager?.RefreshCardInHand(card, false);
        }

        yield break;
    }
}
