/*
 * Gives cards a temporary copy of the configured card upgrade, but only when the relic's source
 * team is Monsters. For any other team, ApplyCardStateModifiers changes nothing and returns false.
 * A card must pass every filter of the upgrade data. On success a new upgrade state is set up and
 * added to the card's temporary modifiers, the body text is rebuilt and the card in hand is
 * refreshed.
 */
using System.Collections.Generic;

public sealed class RelicEffectAddTempUpgrade : RelicEffectBase, ICardModifierRelicEffect, IStatusEffectRelicEffect
{
    private Team.Type _sourceTeam;
    private CardUpgradeData _cardUpgradeData;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        _sourceTeam = relicEffectData.GetParamSourceTeam();
        _cardUpgradeData = relicEffectData.GetParamCardUpgradeData();
    }

    public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
    {
        bool modified = false;

        if (_sourceTeam == Team.Type.Monsters)
        {
            // Check the filters
            List<CardUpgradeMaskData> masks = _cardUpgradeData.GetFilters();
            foreach (CardUpgradeMaskData mask in masks)
            {
                if (mask.FilterCard(cardState, relicManager) == false)
                {
                    // One failing filter rejects the card before anything is changed.
                    return false;
                }
            }

            CardStateModifiers stateModifiers = cardState.GetTemporaryCardStateModifiers();
            // A fresh upgrade state is built per card, so cards do not share one instance.
            CardUpgradeState upgrade = new CardUpgradeState();
            upgrade.Setup(_cardUpgradeData);
            stateModifiers.AddUpgrade(upgrade);
            cardState.UpdateCardBodyText();
            // cardManager may be null, and the refresh is then skipped.
            cardManager?.RefreshCardInHand(cardState);

            modified = true;
        }

        return modified;
    }

    public bool GetTooltip(out string title, out string body)
    {
        // Default to nothing to display, override if needed
        title = string.Empty;
        body = string.Empty;
        return false;
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        // Returns a new array built from the upgrade data's status effect upgrade list.
        return _cardUpgradeData.GetStatusEffectUpgrades().ToArray();
    }
}
