/*
 * Keeps, for each team and each character trigger, a list of card effects registered under that
 * trigger, each paired with the card that spawned them. Init builds the full team-by-trigger grid
 * of empty lists, Clear empties every list but keeps the grid, and CopyTo writes fresh entries
 * into another instance's grid. CopyTo looks up the target by this instance's team keys, so the
 * target must already hold those teams, for example from its own Init.
 */
using System;
using System.Collections.Generic;

public class BattleTriggeredEvents
{
	public class BattleTriggeredCardEffects
	{
		public CardState spawnerCard;

		public List<CardEffectState> cardEffects = new List<CardEffectState>();
	}

	public class BattleTriggers
	{
		public List<BattleTriggeredCardEffects> battleTriggeredCardEffects = new List<BattleTriggeredCardEffects>();
	}

	public class TriggerDictionaries
	{
		public Dictionary<CharacterTriggerData.Trigger, BattleTriggers> triggerDictionary = new Dictionary<CharacterTriggerData.Trigger, BattleTriggers>();
	}

	public Dictionary<Team.Type, TriggerDictionaries> teamTriggerDictionaries = new Dictionary<Team.Type, TriggerDictionaries>();

	public void Init()
	{
		// Clearing first means a second Init discards every registered effect instead of merging
		// with them.
		teamTriggerDictionaries.Clear();
		Array values = Enum.GetValues(typeof(Team.Type));
		Array values2 = Enum.GetValues(typeof(CharacterTriggerData.Trigger));
		foreach (Team.Type item in values)
		{
			teamTriggerDictionaries[item] = new TriggerDictionaries();
			foreach (CharacterTriggerData.Trigger item2 in values2)
			{
				// Every trigger value gets an entry, so callers can index any team and trigger
				// without a missing-key check.
				teamTriggerDictionaries[item].triggerDictionary[item2] = new BattleTriggers();
			}
		}
	}

	public void Clear()
	{
		foreach (KeyValuePair<Team.Type, TriggerDictionaries> teamTriggerDictionary in teamTriggerDictionaries)
		{
			foreach (KeyValuePair<CharacterTriggerData.Trigger, BattleTriggers> item in teamTriggerDictionary.Value.triggerDictionary)
			{
				item.Value.battleTriggeredCardEffects.Clear();
			}
		}
	}

	public void CopyTo(BattleTriggeredEvents copyTo)
	{
		foreach (KeyValuePair<Team.Type, TriggerDictionaries> teamTriggerDictionary in teamTriggerDictionaries)
		{
			Team.Type key = teamTriggerDictionary.Key;
			foreach (KeyValuePair<CharacterTriggerData.Trigger, BattleTriggers> item in teamTriggerDictionary.Value.triggerDictionary)
			{
				BattleTriggers value = item.Value;
				BattleTriggers battleTriggers = new BattleTriggers();
				foreach (BattleTriggeredCardEffects battleTriggeredCardEffect in value.battleTriggeredCardEffects)
				{
					// Each entry gets a new wrapper, but the cardEffects list itself is shared by
					// reference, so changes to that list show up in both instances; only the outer
					// lists are separate.
					BattleTriggeredCardEffects battleTriggeredCardEffects = new BattleTriggeredCardEffects();
					battleTriggeredCardEffects.cardEffects = battleTriggeredCardEffect.cardEffects;
					battleTriggeredCardEffects.spawnerCard = battleTriggeredCardEffect.spawnerCard;
					battleTriggers.battleTriggeredCardEffects.Add(battleTriggeredCardEffects);
				}
				// Replaces the target's triggers for this key; a team key absent from the target
				// throws KeyNotFoundException.
				copyTo.teamTriggerDictionaries[key].triggerDictionary[item.Key] = battleTriggers;
			}
		}
	}
}
