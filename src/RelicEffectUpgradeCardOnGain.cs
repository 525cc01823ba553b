/// <summary>
/// Upgrades a card when this relic modifies it, using the card upgrade data read in Initialize.
/// ApplyCardStateModifiers returns false as soon as any upgrade filter rejects the card. Otherwise
/// it builds a fresh CardUpgradeState from that data, applies it, refreshes the card in hand when a
/// card manager is given, and returns true. GetTooltip supplies no tooltip.
/// </summary>
public sealed class RelicEffectUpgradeCardOnGain : RelicEffectBase, ICardModifierRelicEffect
{
    CardUpgradeData upgradeData;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.upgradeData = relicEffectData.GetParamCardUpgradeData();

    }

    public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
    {
        foreach (var filter in this.upgradeData.GetFilters())
        {
            if (!filter.FilterCard(cardState, relicManager))
            {
               return false;
            }
        }
        
        var upgradeState = new CardUpgradeState();
        upgradeState.Setup(this.upgradeData, false);
        cardState.Upgrade(upgradeState, saveManager, true);
        cardManager?.RefreshCardInHand(cardState, true);
        return true;

    }

    public bool GetTooltip(out string title, out string body)
    {
        title = string.Empty;
        body = string.Empty;
        return false; 
    }
}
