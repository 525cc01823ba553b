/*
 * Relic effect that adds generated cards to the hand when a character of a set team and subtype
 * hits a set trigger. The test checks subtype, trigger and team. The apply step picks count cards
 * from the pool, loads each one through the loading screen, adds it with an optional temporary
 * upgrade, and notifies the relic manager once if any card was added. It cannot run in preview
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using UnityEngine;

public sealed class RelicEffectAddBattleCardToHandOnUnitTrigger : RelicEffectAddCardBase, ICharacterActionRelicEffect, IRelicEffect, ITriggerRelicEffect
{
	public override bool CanApplyInPreviewMode
	{
		get
		{
			
			return false;
		}
	}

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		if (!relicEffectParams.characterState.GetCharacterManager().DoesCharacterPassSubtypeCheck(relicEffectParams.characterState, this.characterSubtype))
		{
			return false;
		}
		if (relicEffectParams.trigger == this.trigger && relicEffectParams.characterState.GetTeamType() == this.sourceTeam)
		{
			// For the death trigger the character must no longer be alive; any other matching
			// trigger passes.
			return this.trigger != CharacterTriggerData.Trigger.OnDeath || !relicEffectParams.characterState.IsAlive;
		}
		return false;
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		bool relicTriggered = false;
		for (int i = 0; i < this.count; i++)
		{
			if (this.cardPool != null)
			{
				CardData newCard = this.cardPool.GetRandomChoice(RngId.Battle);
				CardManager.AddCardUpgradingInfo addCardUpgradingInfo = null;
				if (this.upgradeData != null)
				{
					addCardUpgradingInfo = new CardManager.AddCardUpgradingInfo();
					addCardUpgradingInfo.tempCardUpgrade = true;
					addCardUpgradingInfo.upgradeDatas.Add(this.upgradeData);
				}
				bool loadingDone = false;
				// Each card is loaded before it is added, and the coroutine waits for the loading
				// callback before calling AddCard.
				global::LansaLix.Loading.LoadingScreen.AddTask(new LoadAdditionalCards(new List<CardData>
				{
					newCard
				}, true, global::LansaLix.Loading.LoadingScreen.DisplayStyle.Spinner, delegate
				{
					loadingDone = true;
				}));
				yield return new WaitUntil(() => loadingDone);
				// Passes the loop index and the total count to AddCard; one successful add is
				// enough to count the relic as triggered.
				if (relicEffectParams.cardManager.AddCard(newCard, CardPile.HandPile, i, this.count, true, false, addCardUpgradingInfo) != null)
				{
					relicTriggered = true;
				}
				addCardUpgradingInfo = null;
			}
		}
		if (relicTriggered)
		{
			// The notification happens once after the loop, not once per card.
			base.NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
			yield break;
		}
		yield break;
	}

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		this.trigger = relicEffectData.GetParamTrigger();
		this.sourceTeam = relicEffectData.GetParamSourceTeam();
		this.characterSubtype = relicEffectData.GetParamCharacterSubtype();
		// A parameter of zero or below still adds one card; for example, -2 gives a count of 1.
		this.count = Mathf.Max(relicEffectData.GetParamInt(), 1);
		this.upgradeData = relicEffectData.GetParamCardUpgradeData();
	}


	public CharacterTriggerData.Trigger GetTrigger()
	{
		return this.trigger;
	}

	public bool HideTriggerTooltip()
	{
		return false;
	}

	private CharacterTriggerData.Trigger trigger;

	private Team.Type sourceTeam;

	private SubtypeData characterSubtype;

	private int count;

	private CardUpgradeData upgradeData;

	private List<CharacterState> targets = new List<CharacterState>();
}
