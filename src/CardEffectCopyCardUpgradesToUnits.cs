/*
 * Copies every card upgrade held by the card that spawned the acting unit onto each target unit.
 * It also lists, for tooltips, the status effects granted by the effect's parameter upgrade.
 * ApplyEffect reads the spawner card's temporary and permanent modifier sets, then applies a fresh
 * copy of each upgrade to each target, waiting on each application.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectCopyCardUpgradesToUnits : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return cardEffectParams.targets.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Slot 0 holds the temporary modifiers and slot 1 the permanent ones. If the unit has no
        // spawner card, both stay null, the null check below skips them and nothing is applied.
        CardStateModifiers[] selfCardModifiers = new CardStateModifiers[2];
        if (cardEffectParams.selfTarget.GetSpawnerCard() != null)
        {
            selfCardModifiers[0] = cardEffectParams.selfTarget.GetSpawnerCard().GetTemporaryCardStateModifiers();
            selfCardModifiers[1] = cardEffectParams.selfTarget.GetSpawnerCard().GetCardStateModifiers();
        }

        foreach (CharacterState unit in cardEffectParams.targets)
        {
            foreach (CardStateModifiers cardModifier in selfCardModifiers)
            {
                if (cardModifier != null)
                {
                    List<CardUpgradeState> cardUpgrades = cardModifier.GetCardUpgrades();
                    for (int index = 0, count = cardUpgrades.Count; index < count; ++index)
                    {
                        // A new state is set up from the source upgrade for each unit, so units
                        // never share one upgrade instance. For example, 2 targets with 1
                        // temporary and 2 permanent upgrades receive 6 applications in total.
                        CardUpgradeState appliedUpgrade = new CardUpgradeState();
                        appliedUpgrade.Setup(cardUpgrades[index]);
                        yield return unit.ApplyCardUpgrade(appliedUpgrade, false);
                    }
                }
            }
        }
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
    {
        CardEffectData cardEffectData = cardEffectState.GetSourceCardEffectData();
        // The static overload reads the parameter upgrade without a null check, so this guard has
        // to come first.
        if (cardEffectData.GetParamCardUpgradeData() != null)
        {
            GetTooltipsStatusList(cardEffectData, ref outStatusIdList);
        }
    }

    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
    {
        List<StatusEffectStackData> cardEffectUpgrades = cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades();
        for (int index = 0, count = cardEffectUpgrades.Count; index < count; ++index)
        {
            StatusEffectStackData statusData = cardEffectUpgrades[index];
            outStatusIdList.Add(statusData.statusId);
        }
    }
}
