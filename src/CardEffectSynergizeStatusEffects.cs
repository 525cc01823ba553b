/*
 * Converts one status into another on each target. With exactly two statuses configured, a
 * target's synergize stacks of the first are added as the same number of stacks of the second.
 * Each target's synergize count is then cleared, whether or not anything was added. The tooltip
 * list includes every configured status.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class CardEffectSynergizeStatusEffects : CardEffectBase
{
	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		CardEffectData sourceCardEffectData = cardEffectState.GetSourceCardEffectData();
		StatusEffectStackData[] paramStatusEffects = sourceCardEffectData.GetParamStatusEffects();
		// Any count other than two makes the effect do nothing.
		if (paramStatusEffects.Length != 2)
		{
			yield break;
		}
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState characterState = cardEffectParams.targets[i];
			int statusStacksForSynergize = characterState.GetStatusStacksForSynergize(paramStatusEffects[0].statusId);
			// For example, 4 synergize stacks of the first status add 4 of the second; a count of
			// 0 adds nothing, but the count is still cleared below.
			if (statusStacksForSynergize > 0)
			{
				CharacterState.AddStatusEffectParams addStatusEffectParams = default(CharacterState.AddStatusEffectParams);
				addStatusEffectParams.sourceRelicState = cardEffectParams.sourceRelic;
				addStatusEffectParams.sourceCardState = cardEffectParams.playedCard;
				addStatusEffectParams.cardManager = cardEffectParams.cardManager;
				addStatusEffectParams.sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes;
				addStatusEffectParams.fromEffectType = typeof(CardEffectSynergizeStatusEffects);
				characterState.AddStatusEffect(paramStatusEffects[1].statusId, statusStacksForSynergize, addStatusEffectParams);
			}
			characterState.ClearStatusStacksForSynergize();
		}
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
	}

	/// <summary>
	/// Static, so the list can be built from effect data without a state. Entries are appended to
	/// the caller's list without removing duplicates.
	/// </summary>
	public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
	{
		StatusEffectStackData[] paramStatusEffects = cardEffectData.GetParamStatusEffects();
		for (int i = 0; i < paramStatusEffects.Length; i++)
		{
			StatusEffectStackData statusEffectStackData = paramStatusEffects[i];
			outStatusIdList.Add(statusEffectStackData.statusId);
		}
	}
}
