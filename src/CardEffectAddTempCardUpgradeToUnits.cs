/*
 * Applies a temporary upgrade to each target unit. For each target it builds the upgrade, lets the
 * played card's traits adjust it, and shows a popup summing up the attack, HP and size changes. It
 * then applies the upgrade to the unit. Outside preview, the same upgrade is also added to the
 * unit's spawner card when that card spawns this kind of unit or names no unit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class CardEffectAddTempCardUpgradeToUnits : CardEffectBase, ICardEffectTipTooltip {
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        return cardEffectParams.targets.Count > 0;
    }
    
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        foreach (CharacterState target in cardEffectParams.targets) {
            var upgradeState = new CardUpgradeState();
            // A new upgrade is built per target because traits may change it for that target, and
            // it is later stored on that target's spawner card.
            upgradeState.Setup(cardEffectState.GetParamCardUpgradeData(), skipPersistentData: false);
            
            // Synthesis upgrades skip the trait hooks, as does any case with no played card.
            if (cardEffectParams.playedCard != null && !upgradeState.IsUnitSynthesisUpgrade()) {
                foreach (CardTraitState cardTrait in cardEffectParams.playedCard.GetTraitStates()) {
                    cardTrait.OnApplyingCardUpgradeToUnit(cardEffectParams.playedCard, target, upgradeState, cardEffectParams.cardManager);
                }
            }

            int attackAdjustment = upgradeState.GetAttackDamage();
            int hpAdjustment = upgradeState.GetAdditionalHP();
            int sizeAdjustment = upgradeState.GetAdditionalSize();
            // Only non-zero changes produce text; a null entry marks a change that is left out of
            // the popup.
            string attackDetails = attackAdjustment != 0 ? GetAttackNotificationText(upgradeState) : null;
            string hpDetails = hpAdjustment != 0 ? GetHPNotificationText(upgradeState) : null;
            string sizeDetails = sizeAdjustment != 0 ? GetSizeNotificationText(upgradeState) : null;
            string[] stringArray = new string [] { attackDetails, hpDetails, sizeDetails };
            // The number of non-null parts picks the format: three parts use the three-item
            // layout, two use the two-item layout, one is shown alone, and none leaves the text
            // empty.
            int paramCount = stringArray.Count(n => n != null);
            
            string popupText = string.Empty;
            if (paramCount == 3) {
	            popupText = string.Format("TextFormat_SpacedItems3".Localize(), stringArray[0], stringArray[1], stringArray[2]);
            } else if (paramCount == 2) {
	            // Example: attack and size changes with no HP change leave two non-null parts,
	            // which fill the two-item format in that order.
	            var paramatersList = stringArray.Where(n => !string.IsNullOrEmpty(n)).ToList();
	            popupText = string.Format("TextFormat_SpacedItems".Localize(), paramatersList[0], paramatersList[1]);
            } else if (paramCount == 1) {
	            popupText = stringArray.Where(n => !string.IsNullOrEmpty(n)).ToList()[0];
            }

            if (popupText != null)
                NotifyHealthEffectTriggered(cardEffectParams.saveManager, cardEffectParams.popupNotificationManager, popupText, target.GetCharacterUI());

            yield return target.ApplyCardUpgrade(upgradeState, false);
            CardState spawnerCard = target.GetSpawnerCard();
            if (spawnerCard != null && cardEffectParams.saveManager.PreviewMode == false) {
                // The spawner card is upgraded only when it spawns this same character data or
                // names none, so a unit spawned by some other card's effect leaves that card
                // unchanged.
                if (target.GetSourceCharacterData() == spawnerCard.GetSpawnCharacterData() || spawnerCard.GetSpawnCharacterData() == null) {
                    var cardUpgradeAnimationInfo = new CardAnimator.CardUpgradeAnimationInfo(spawnerCard, upgradeState);
                    CardAnimator.DoAddRecentCardUpgrade.Dispatch(cardUpgradeAnimationInfo);
                    spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState, null);
                    spawnerCard.UpdateCardBodyText();
                    cardEffectParams.cardManager?.RefreshCardInHand(spawnerCard);
                }
            }
        }
    }
    
    private string GetAttackNotificationText(CardUpgradeState upgradeState) {
        return CardEffectBuffDamage.GetNotificationText(upgradeState.GetAttackDamage());
    }
    
    /// <summary>
    /// Growth uses the buff wording and loss uses the debuff wording with the magnitude: -3 HP is
    /// shown as a debuff of 3.
    /// </summary>
    private string GetHPNotificationText(CardUpgradeState upgradeState)
    {
        int additionalHp = upgradeState.GetAdditionalHP();
        if (additionalHp >= 0)
        {
            return CardEffectBuffMaxHealth.GetNotificationText(additionalHp);
        }
        return CardEffectDebuffMaxHealth.GetNotificationText(Mathf.Abs(additionalHp));
    }
    
    private string GetSizeNotificationText(CardUpgradeState upgradeState) {
    	// The size change is formatted with the add format and then placed into the size
    	// notification string.
    	return string.Format("SizeNotificationText".Localize(), string.Format("TextFormat_Add".Localize(), upgradeState.GetAdditionalSize()));
    }
    
    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList) {
        GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
    }

    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList) {
        foreach (StatusEffectStackData item in cardEffectData.GetParamCardUpgradeData().GetStatusEffectUpgrades()) {
            outStatusIdList.Add(item.statusId);
        }
    }

    public string GetTipTooltipKey(CardEffectState cardEffectState) {
        if (cardEffectState.GetParamCardUpgradeData() != null && cardEffectState.GetParamCardUpgradeData().HasUnitStatUpgrade()) {
            return "TipTooltip_StatChangesStick";
        }
        return null;
    }
}
