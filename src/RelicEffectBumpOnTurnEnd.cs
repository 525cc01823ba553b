/*
 * At end of turn, goes through the rooms one by one and bumps the living characters of the
 * configured team by the configured amount. Minibosses, outer train bosses and the pyre heart are
 * left out. Before each bump it selects the affected room and shows an icon notification on each
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectBumpOnTurnEnd : RelicEffectBase, IEndOfTurnRelicEffect, IRelicEffect
{
	private int bumpAmount;

	private Team.Type impactedTeam;

	private CardEffectBump bumpEffectState;

	private List<CharacterState> toProcessCharacters = new List<CharacterState>();

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		bumpAmount = relicEffectData.GetParamInt();
		impactedTeam = relicEffectData.GetParamSourceTeam();
		bumpEffectState = new CardEffectBump();
	}

	public bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
		return true;
	}

	public IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
		int bottomRoom = 0;
		int topRoom = relicEffectParams.roomManager.GetNumRooms() - 1;
		// Only -1 counts as going down; the pass then starts at room 0 and skips it. Any other
		// amount starts at the top room and skips that one. The index steps by -bumpAmount: with 4
		// rooms, -1 visits rooms 1, 2, 3 and 1 visits rooms 2, 1, 0.
		bool goingDown = bumpAmount == -1;
		int roomIndex = (goingDown ? bottomRoom : topRoom);
		while (roomIndex >= bottomRoom && roomIndex <= topRoom)
		{
			if ((!goingDown || roomIndex != bottomRoom) && (goingDown || roomIndex != topRoom))
			{
				toProcessCharacters.Clear();
				relicEffectParams.roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessCharacters, impactedTeam, allowDead: false);
				// Walks backwards so RemoveAt does not shift entries that are not yet checked.
				for (int i = toProcessCharacters.Count - 1; i >= 0; i--)
				{
					CharacterState characterState = toProcessCharacters[i];
					if (characterState.IsMiniboss() || characterState.IsOuterTrainBoss() || characterState.IsPyreHeart())
					{
						toProcessCharacters.RemoveAt(i);
					}
				}
				if (toProcessCharacters.Count > 0)
				{
					yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(roomIndex);
					foreach (CharacterState damageTarget in toProcessCharacters)
					{
						damageTarget.ShowNotification(string.Empty, PopupNotificationUI.Source.IconOnly, _srcRelicState);
					}
					yield return bumpEffectState.Bump(new CardEffectParams
					{
						targets = toProcessCharacters,
						roomManager = relicEffectParams.roomManager,
						heroManager = relicEffectParams.heroManager,
						combatManager = relicEffectParams.combatManager,
						saveManager = relicEffectParams.saveManager,
						sourceRelic = _srcRelicState
					}, bumpAmount);
				}
			}
			roomIndex -= bumpAmount;
		}
	}
}
