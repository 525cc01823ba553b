/*
 * Relic effect that gives a drawn card one random upgrade from a configured enhancer pool.
 * Initialize must run first to capture the pool. UpgradeCard copies the pool's enhancers, drops
 * any with an effect for a different card type or whose upgrade filters reject the card, and
 * applies one survivor picked with the rewards RNG.
 */
using System.Collections.Generic;


public sealed class RelicEffectAddStartingUpgradeToCardDrafts : RelicEffectBase, IAddStartingUpgradeToCardDrafts
{
    private EnhancerPool enhancerPool;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, relicData, relicEffectData);
        this.enhancerPool = relicEffectData.GetParamEnhancerPool();
    }

    public void UpgradeCard(CardDrawnRelicEffectParams relicEffectParams) {
        CardState cardToUpgrade = relicEffectParams.cardState;
        List<EnhancerData> availableUpgrades = enhancerPool.GetAllChoices();

        // Walks backwards so RemoveAt does not shift entries still to be visited.
        for (int idx = availableUpgrades.Count-1; idx >= 0; idx--) {
            bool removed = false;
            foreach (RelicEffectData relicEffectData in availableUpgrades[idx].GetEffects())
            {
                if (relicEffectData.GetParamCardType() != relicEffectParams.cardState.GetCardType())
                {
                    // One effect for another card type removes the enhancer; break stops checking
                    // the removed index.
                    availableUpgrades.RemoveAt(idx);
                    break;
                }

                CardUpgradeData upgradeData = relicEffectData.GetParamCardUpgradeData();
                if (upgradeData != null)
                {
                    foreach (CardUpgradeMaskData maskData in upgradeData.GetFilters())
                    {
                        if (!maskData.FilterCard(cardToUpgrade, relicEffectParams.relicManager))
                        {
                            availableUpgrades.RemoveAt(idx);
                            // The flag carries the removal out of the filter loop so the effect
                            // loop stops too.
                            removed = true;
                            break;
                        }
                    }
                    if (removed)
                    {
                        break;
                    }
                }
            }
        }

        // With no fitting enhancer the card is left unchanged.
        if (availableUpgrades.Count <= 0)
        {
            return;
        }

        // Only the first effect's upgrade data is applied, even if the enhancer has several
        // effects.
        CardUpgradeData upgrade = availableUpgrades.RandomElement(RngId.Rewards).GetEffects()[0].GetParamCardUpgradeData();
        CardUpgradeState upgradeState = new CardUpgradeState();
        upgradeState.Setup(upgrade);

        relicEffectParams.cardState.Upgrade(upgradeState, relicEffectParams.saveManager);
    }
}
