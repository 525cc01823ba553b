/*
 * Temporarily adds the configured traits to cards of one card type while they are in hand. It
 * skips champion cards, cards with an excluded trait, and cards already holding the trait.
 * OnCardAdded handles each card as it enters the hand. ApplyEffect sweeps the whole hand at the
 * start of a player turn, after the draw. ApplyCardStateModifiers adds nothing, so the card
 * modifier path leaves cards outside the hand unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectAddTraitToHand : RelicEffectBase, IOnCardAddedToHandRelicEffect, ICardModifierRelicEffect,
    IStartOfPlayerTurnAfterDrawRelicEffect, ITurnTimingRelicEffect
{
    private Team.Type _sourceTeam;
    private CardType _cardType;
    private List<CardTraitData> _traits;
    private List<CardTraitData> _excludedTraits;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _cardType = relicEffectData.GetParamCardType();
        _sourceTeam = relicEffectData.GetParamSourceTeam();
        _traits = relicEffectData.GetTraits();
        _excludedTraits = relicEffectData.GetExcludedTraits();
    }

    public bool OnCardAdded(CardAddedToHandRelicEffectParams relicEffectParams)
    {
        // Returns true when at least one trait was added. Several traits can be added to the same
        // card in one call.
        bool modified = false;
        CardState cardState = relicEffectParams.cardState;

        foreach (CardTraitData traitData in _traits)
        {
            if (TraitDataShouldBeApplied(traitData, cardState))
            {
                relicEffectParams.cardManager.AddTemporaryTraitToCard(cardState, traitData, true, true);
                // The relic is notified once per trait added, not once per card.
                NotifyRelicTriggered(relicEffectParams.relicManager);
                modified = true;
            }
        }

        return modified;
    }

    public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager,
        RelicManager relicManager)
    {
        // Do not apply the modifiers. We only apply the modifiers to cards
        // once they get drawn into the players hand, via the OnCardAdded callback
        return false;
    }

    public bool GetTooltip(out string title, out string body)
    {
        if (!_traits.IsNullOrEmpty())
        {
            title = CardTraitData.GetTraitCardTextLocalizationKey(_traits[0].traitStateName).Localize();
            body = CardTraitData.GetTraitTooltipTextLocalizationKey(_traits[0].traitStateName).Localize();
            return true;
        }
        else
        {
            // Default to nothing to display, override if needed
            title = string.Empty;
            body = string.Empty;

            return false;
        }
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        // Don't need a test here, just call Apply any time
        // this happens (everyone's hero turn start)
        return true;
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // Traits form the outer loop, so each trait is checked against every card in hand. The
        // HasTrait check keeps a card that already got a trait through OnCardAdded from getting it
        // again.
        foreach (CardTraitData traitData in _traits)
        {
            foreach (CardState card in relicEffectParams.cardManager.GetHand(false))
            {
                if (TraitDataShouldBeApplied(traitData, card))
                {
                    // The final true argument differs from the deck version in
                    // RelicEffectAddTrait, which passes false there.
                    relicEffectParams.cardManager.AddTemporaryTraitToCard(card, traitData, true, true);
                    NotifyRelicTriggered(relicEffectParams.relicManager);
                }
            }
        }

        yield break;
    }

    private bool TraitDataShouldBeApplied(CardTraitData traitData, CardState cardState)
    {
        foreach (CardTraitData excludedTraitData in _excludedTraits)
        {
            if (cardState.HasTrait(Type.GetType(excludedTraitData.GetTraitStateName())))
            {
                return false;
            }
        }

        // The rules match the deck version: the card must be of the right type, must not be a
        // champion, and must not already hold the trait.
        return cardState != null &&
               traitData != null &&
               !cardState.IsChampionCard() &&
               cardState.GetCardType() == _cardType &&
               !cardState.HasTrait(Type.GetType(traitData.GetTraitStateName()));
    }
}
