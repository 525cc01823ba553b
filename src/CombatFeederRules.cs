/*
 * Runs the eating step of combat. Food units are those with an OnEaten trigger and no "inedible"
 * status. The feeder is the first unit in the team list that is neither untouchable nor food,
 * unless a feeder is passed in. RunFoodRules is a coroutine: it fires the OnEaten triggers, then
 * the pre-eaten and post-eaten status effects, removes the units that die, and fires OnFeed on the
 * feeder once for each eaten unit and repeat. All runs share one static buffer, so only one run
 * may be in progress at a time.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public static class CombatFeederRules
{
	/// <summary>
	/// A reused buffer that is refilled at the start of every run.
	/// </summary>
	private static List<CharacterState> foodUnits = new List<CharacterState>();

	public static bool GetIsFoodUnit(CharacterState charState)
	{
		// The "inedible" status overrides any OnEaten trigger.
		if (charState.HasStatusEffect("inedible"))
		{
			return false;
		}
		List<CharacterTriggerState> triggers = charState.GetTriggers();
		foreach (CharacterTriggerState trigger in triggers)
		{
			if (trigger.GetTrigger() == CharacterTriggerData.Trigger.OnEaten)
			{
				return true;
			}
		}
		return false;
	}

	public static bool GetAnyFoodUnits(List<CharacterState> inList)
	{
		foreach (CharacterState unit in inList)
		{
			if (unit.IsAlive && GetIsFoodUnit(unit))
			{
				return true;
			}
		}
		return false;
	}

	public static bool GetAnyFeederUnits(List<CharacterState> inList)
	{
		foreach (CharacterState unit in inList)
		{
			if (!unit.HasStatusEffect("untouchable") && unit.IsAlive && !GetIsFoodUnit(unit))
			{
				return true;
			}
		}
		return false;
	}

	public static IEnumerator RunFoodRules(CombatManager combatManager, StatusEffectManager statusEffectManager, List<CharacterState> sourceFoodUnits, List<CharacterState> allTeamCharactersInRoom, int numTimesToTrigger = 1, RelicState srcRelicState = null, CharacterState overriddenFeederUnit = null)
	{
		foodUnits.Clear();
		foodUnits.AddRange(sourceFoodUnits);
		// Removes non-food entries from the back, so RemoveAt does not skip any.
		for (int i = foodUnits.Count - 1; i >= 0; i--)
		{
			if (!GetIsFoodUnit(foodUnits[i]))
			{
				foodUnits.RemoveAt(i);
			}
		}
		if (foodUnits.Count <= 0)
		{
			yield break;
		}
		// A feeder passed by the caller bypasses the untouchable and non-food checks.
		CharacterState frontFeederUnit = ((overriddenFeederUnit != null) ? overriddenFeederUnit : GetFrontFeederUnit(allTeamCharactersInRoom));
		if (frontFeederUnit == null)
		{
			yield break;
		}
		foreach (CharacterState foodUnit in foodUnits)
		{
			foodUnit.ShowNotification("Feed_NotificationText".Localize(), PopupNotificationUI.Source.Trigger, srcRelicState);
			// Units that will die start their death animation and are flagged before their
			// triggers are queued.
			if (foodUnit.WillDieIfEaten)
			{
				foodUnit.PlayDeathAnimation(true);
				foodUnit.SetWillDieFromEaten();
			}
			foodUnit.SetLastFeederCharacter(frontFeederUnit);
			new StatusEffectState.InputTriggerParams(combatManager)
			{
				associatedCharacter = foodUnit
			};
			new StatusEffectState.OutputTriggerParams();
			// Queued once per repeat; for example, 2 food units with numTimesToTrigger 3 queue 6
			// OnEaten triggers.
			for (int j = 0; j < numTimesToTrigger; j++)
			{
				combatManager.QueueTrigger(foodUnit, CharacterTriggerData.Trigger.OnEaten);
			}
			foodUnit.SetWillBeEaten();
		}
		frontFeederUnit.GetCharacterUI().ShowEffectVFX(frontFeederUnit, combatManager.FeedingVFX);
		// The OnEaten triggers resolve fully before any eaten status effects run.
		yield return combatManager.RunTriggerQueue();
		int foodUnitsEaten = 0;
		foreach (CharacterState foodCharState in foodUnits)
		{
			foodUnitsEaten++;
			StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(combatManager)
			{
				associatedCharacter = foodCharState,
				fromEaten = true
			};
			StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
			// Read before OnPreEaten, so the despawn decision uses the value from before those
			// status effects ran.
			bool willDieIfEaten = foodCharState.WillDieIfEaten;
			yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreEaten, foodCharState, inputParams, outputParams);
			if (willDieIfEaten)
			{
				foodCharState.SetDespawned();
				yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostEaten, foodCharState, inputParams, outputParams);
				yield return foodCharState.GetCharacterManager().RemoveCharacter(foodCharState, death: true, vanishUnit: true);
			}
		}
		// Counts every food unit, not just those that died; 2 units with 3 repeats give 6 OnFeed
		// passes, each queueing a feeder trigger and applying card OnFeed triggers.
		for (int i = 0; i < foodUnitsEaten * numTimesToTrigger; i++)
		{
			combatManager.QueueTrigger(frontFeederUnit, CharacterTriggerData.Trigger.OnFeed);
			yield return combatManager.ApplyCardTriggers(CardTriggerType.OnFeed, frontFeederUnit.GetSpawnerCard(), fireAllMonsterTriggersInRoom: false, -1, ignoreDeadInTargeting: true, frontFeederUnit);
		}
		// Preview runs leave the food statistic untouched.
		if (!combatManager.GetSaveManager().PreviewMode)
		{
			combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.FoodUnitsEaten, foodUnitsEaten * numTimesToTrigger);
		}
		// Resolves the OnFeed triggers queued in the loop above.
		yield return combatManager.RunTriggerQueue();
	}

	private static CharacterState GetFrontFeederUnit(List<CharacterState> allTeamCharactersInRoom)
	{
		for (int i = 0; i < allTeamCharactersInRoom.Count; i++)
		{
			CharacterState characterState = allTeamCharactersInRoom[i];
			if (!characterState.HasStatusEffect("untouchable") && !GetIsFoodUnit(characterState))
			{
				return characterState;
			}
		}
		return null;
	}
}
