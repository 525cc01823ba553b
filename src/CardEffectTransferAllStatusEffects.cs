/*
 * Gathers one status from every hero and monster in the first target's room, removing all of its
 * stacks, and shares the collected total among the targets. The status to move comes from the
 * inherited stack lookup; if that lookup gives nothing, nothing happens.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public sealed class CardEffectTransferAllStatusEffects : CardEffectAddStatusEffect
{
	/// <summary>
	/// A reused buffer, cleared at the start of each apply.
	/// </summary>
	private List<CharacterState> charsInTargetRoom = new List<CharacterState>();

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		StatusEffectStackData statusEffectStack = GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.selfTarget);
		if (statusEffectStack == null)
		{
			yield break;
		}
		// The room comes from the first target, so the target list must be non-empty and that
		// target must hold a spawn point.
		RoomState roomOwner = cardEffectParams.targets[0].GetSpawnPoint(false).GetRoomOwner();
		charsInTargetRoom.Clear();
		roomOwner.AddCharactersToList(charsInTargetRoom, Team.Type.Heroes | Team.Type.Monsters);
		int totalStatusStacks = 0;
		foreach (CharacterState character in charsInTargetRoom)
		{
			int statusEffectStacks = character.GetStatusEffectStacks(statusEffectStack.statusId);
			totalStatusStacks += statusEffectStacks;
			character.RemoveStatusEffect(statusEffectStack.statusId, removeAtEndOfTurn: false, statusEffectStacks, showNotification: true, cardEffectParams.sourceRelic);
		}
		// An even split with the leftover going to the first target: 7 stacks over 3 targets gives
		// 2 each, and target 0 gets 3. A total of 0 still adds 0 stacks to each target.
		int stacksPerTarget = Mathf.FloorToInt((float)totalStatusStacks / (float)cardEffectParams.targets.Count);
		int remainder = totalStatusStacks % cardEffectParams.targets.Count;
		for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--)
		{
			CharacterState target = cardEffectParams.targets[i];
			CharacterState.AddStatusEffectParams addStatusEffectParams = default(CharacterState.AddStatusEffectParams);
			addStatusEffectParams.sourceRelicState = cardEffectParams.sourceRelic;
			addStatusEffectParams.sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes;
			addStatusEffectParams.fromEffectType = typeof(CardEffectTransferAllStatusEffects);
			int stacks = ((i == 0) ? (stacksPerTarget + remainder) : stacksPerTarget);
			target.AddStatusEffect(statusEffectStack.statusId, stacks, addStatusEffectParams);
		}
	}
}
