/*
 * Relic effect that, at the start of a run, adds a built set of cards to the deck and records
 * showcase cards for display. ApplyEffect fills showcaseCards through the card set builder, so
 * CopyStartOfRunShowcaseCards only has something to copy after ApplyEffect has run.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public sealed class RelicEffectAddCardSetStartOfRun : RelicEffectBase, IStartOfRunRelicEffect, IRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.cardSetBuilder = this._srcRelicEffectData.GetParamCardSetBuilder();
		this.doNotShowcaseCards = this._srcRelicEffectData.GetParamBool();
	}

	public void ApplyEffect(RelicEffectParams relicEffectParams)
	{
		// Cleared first so a repeated apply does not stack showcase cards from an earlier call.
		this.showcaseCards.Clear();
		// The check reads the parameter again rather than the cached field; a missing builder logs
		// an error and adds nothing.
		if (this._srcRelicEffectData.GetParamCardSetBuilder() == null)
		{
			Log.Error(LogGroups.Gameplay, "Cannot add card set to the deck, CardSetBuilder must be assigned to relic effect on - '" + this._srcRelicData.name + "'");
			return;
		}
		List<CardData> list = new List<CardData>();
		this.cardSetBuilder.CollectCards(list, relicEffectParams.saveManager, this.showcaseCards);
		ClassData mainClass = relicEffectParams.saveManager.GetMainClass();
		ClassData subClass = relicEffectParams.saveManager.GetSubClass();
		foreach (CardData cardData in list)
		{
			CardStateModifiers cardStateModifiers = null;
			if (SaveManager.CheckIfCardShouldBeUpgradedByClassStarterUpgrade(cardData, mainClass, subClass))
			{
				// The main class's starter upgrade is preferred; the subclass's is used only when
				// the main class has none.
				CardUpgradeData cardUpgradeData = (mainClass.GetStarterCardUpgrade() != null) ? mainClass.GetStarterCardUpgrade() : subClass.GetStarterCardUpgrade();
				if (cardUpgradeData != null)
				{
					CardUpgradeState cardUpgradeState = new CardUpgradeState();
					cardUpgradeState.Setup(cardUpgradeData, false);
					cardStateModifiers = new CardStateModifiers();
					// Each qualifying card gets its own fresh upgrade state.
					cardStateModifiers.AddUpgrade(cardUpgradeState, null);
				}
			}
			relicEffectParams.saveManager.AddCardToDeck(cardData, cardStateModifiers, false, false, false, true, true);
		}
	}

	public void CopyStartOfRunShowcaseCards(ref List<CardData> startOfRunShowcaseCards)
	{
		if (this.doNotShowcaseCards)
		{
			// The bool parameter suppresses the showcase; otherwise the cards are appended to the
			// caller's list rather than replacing it.
			return;
		}
		startOfRunShowcaseCards.AddRange(this.showcaseCards);
	}

	private CardSetBuilder cardSetBuilder;

	private bool doNotShowcaseCards;

	private List<CardData> showcaseCards = new List<CardData>(20);
}
