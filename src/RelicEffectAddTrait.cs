/*
 * Temporarily adds the configured traits to cards of one card type. It skips champion cards, cards
 * holding an excluded trait, and cards that already have the trait. For the Monsters source team,
 * traits are applied through ApplyCardStateModifiers. For the Heroes source team, TestEffect
 * collects matching cards from the saved deck, and ApplyEffect then adds the traits and notifies
 * the relic. GetTooltip describes only the first configured trait.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectAddTrait : RelicEffectBase, ICardModifierRelicEffect, IStartOfScenarioRelicEffect,
    ITurnTimingRelicEffect
{
    private Team.Type _sourceTeam;
    private CardType _cardType;
    private List<CardTraitData> _traits;
    private List<CardTraitData> _excludedTraits;
    /// <summary>
    /// Filled by TestEffect and read by ApplyEffect. The value keeps the last matching trait for a
    /// card, but ApplyEffect re-checks every trait itself.
    /// </summary>
    private Dictionary<CardState, CardTraitData> cardsToApplyTraits = new Dictionary<CardState, CardTraitData>();

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _cardType = relicEffectData.GetParamCardType();
        _sourceTeam = relicEffectData.GetParamSourceTeam();
        _traits = relicEffectData.GetTraits();
        _excludedTraits = relicEffectData.GetExcludedTraits();
    }

    public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager,
        RelicManager relicManager)
    {
        bool modified = false;

        // Used by _EnemyStart, otherwise use the other TestEffect code
        if (_sourceTeam == Team.Type.Monsters)
        {
            foreach (CardTraitData traitData in _traits)
            {
                if (TraitDataShouldBeApplied(traitData, cardState))
                {
                    cardManager.AddTemporaryTraitToCard(cardState, traitData, true, false);
                    modified = true;
                }
            }
        }

        return modified;
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        // Cleared first, so for a source team other than Heroes the map stays empty and the test
        // fails.
        cardsToApplyTraits.Clear();

        // Used by StartOfScenario only
        if (_sourceTeam == Team.Type.Heroes)
        {
            foreach (CardState card in relicEffectParams.saveManager.GetDeckState())
            {
                foreach (CardTraitData traitData in _traits)
                {
                    if (TraitDataShouldBeApplied(traitData, card))
                    {
                        // Assigning by key keeps one entry per card even when several traits
                        // match.
                        cardsToApplyTraits[card] = traitData;
                    }
                }
            }
        }

        return cardsToApplyTraits.Count > 0;
    }

    public System.Collections.IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // Iterates over a copy, so any change to cardsToApplyTraits while traits are being added
        // does not disturb the loop.
        foreach (var pair in new Dictionary<CardState, CardTraitData>(cardsToApplyTraits))
        {
            CardState cardState = pair.Key;
            foreach (CardTraitData traitData in _traits)
            {
                // Re-checked per trait, so a card that gained a trait since TestEffect does not
                // receive it twice.
                if (TraitDataShouldBeApplied(traitData, cardState))
                {
                    relicEffectParams.cardManager.AddTemporaryTraitToCard(cardState, traitData, true, false);
                }
            }
        }

        // The relic is notified once per ApplyEffect, however many cards changed.
        NotifyRelicTriggered(relicEffectParams.relicManager);

        yield break;
    }

    private bool TraitDataShouldBeApplied(CardTraitData traitData, CardState cardState)
    {
        foreach (CardTraitData excludedTraitData in _excludedTraits)
        {
            // Type.GetType resolves the trait state class from its stored name for the HasTrait
            // check.
            if (cardState.HasTrait(Type.GetType(excludedTraitData.GetTraitStateName())))
            {
                return false;
            }
        }

        // With _cardType Monster, a non-champion Monster card without the trait passes. A champion
        // card, or a card of another type, does not.
        return cardState != null &&
               traitData != null &&
               !cardState.IsChampionCard() &&
               cardState.GetCardType() == _cardType &&
               !cardState.HasTrait(Type.GetType(traitData.GetTraitStateName()));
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
}
