/*
 * Spawn triggers buff the max HP of living characters that are on the source team and pass the
 * subtype check, with timing pauses around the buff. The card a character came from also records
 * the added HP. OnSpawn needs a card spawn, unless the source team is not Monsters, and no
 * "cardless" status. OnSpawnNotFromCard needs either no card or that status. PreCombat instead
 * hooks the deaths of characters on other teams and buffs the killer. The death hook reads the
 * saveManager cached by OnCharacterAdded. The turn-timing members never fire.
 */
using System.Collections;

/// <summary>
/// Raises max HP on spawn, or, for PreCombat, gives max HP to units that kill enemies.
/// </summary>
public sealed class RelicEffectModifyCharacterMaxHealth : RelicEffectBase, IStartOfPlayerTurnBeforeDrawRelicEffect, ITurnTimingRelicEffect, IRelicEffect, ICharacterStatAdjustmentRelicEffect
{
	private Team.Type sourceTeam;

	private SubtypeData characterSubtype;

	private int healAmount;

	private CharacterTriggerData.Trigger trigger;

	/// <summary>
	/// Cached on each OnCharacterAdded call so that OnEnemyDeath can read timing values later.
	/// </summary>
	private SaveManager saveManager;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		sourceTeam = relicEffectData.GetParamSourceTeam();
		characterSubtype = relicEffectData.GetParamCharacterSubtype();
		healAmount = relicEffectData.GetParamInt();
		trigger = relicEffectData.GetParamTrigger();
		// Only these triggers are expected; PreCombat and OnUnscaledSpawn have no branch in
		// OnCharacterAdded beyond the death hook.
		if (trigger != CharacterTriggerData.Trigger.OnSpawn && trigger != CharacterTriggerData.Trigger.OnSpawnNotFromCard && trigger != CharacterTriggerData.Trigger.PreCombat && trigger != CharacterTriggerData.Trigger.OnUnscaledSpawn)
		{
			LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay, $"Relic effect {GetType()} configured with a trigger event ({trigger}) that is not supported!");
		}
	}

	/// <summary>
	/// Always false, so the turn-start path never applies this effect.
	/// </summary>
	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		return false;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		yield break;
	}

	public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
	{
		this.saveManager = saveManager;

		bool cardSpawn = fromCard != null;
		bool cardlessSpawn = character.HasStatusEffect("cardless");
		// For example, a Monsters-team spawn with no card fails OnSpawn, while other teams pass
		// without a card. The "cardless" status fails it either way.
		bool passesCardSpawnCheck = trigger == CharacterTriggerData.Trigger.OnSpawn && (cardSpawn || sourceTeam != Team.Type.Monsters) && !cardlessSpawn;
		bool passesCardlessSpawnCheck = trigger == CharacterTriggerData.Trigger.OnSpawnNotFromCard && (!cardSpawn || cardlessSpawn);
		if ((passesCardSpawnCheck || passesCardlessSpawnCheck) && character.GetTeamType() == sourceTeam)
		{
			if (character != null && character.GetHP() > 0 && character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
			{
				yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);
				if (fromCard != null)
				{
					// The card's temporary modifiers also record the HP, alongside the character's
					// own buff.
					fromCard.GetTemporaryCardStateModifiers().IncrementAdditionalHP(healAmount);
				}
				yield return character.BuffMaxHP(healAmount, false, _srcRelicState);
				NotifyRelicTriggered(relicManager, character);
				yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
			}
		}
		else if (trigger == CharacterTriggerData.Trigger.PreCombat && character.GetTeamType() != sourceTeam)
		{
			// One hook is added for each opposing character, so each death can buff its killer.
			character.AddDeathSignal(OnEnemyDeath);
		}
	}

	public CharacterStatAdjustment GetStatAdjustment(CharacterData characterData, Team.Type team, RelicManager relicManager)
	{
		if (team != sourceTeam)
		{
			return null;
		}
		// The flat healAmount is reported whatever the trigger is.
		if (CardManager.DoesCharacterPassSubtypeCheck(characterData, characterSubtype, team, relicManager))
		{
			return new CharacterStatAdjustment
			{
				healthAdjustment = healAmount
			};
		}
		return null;
	}

	public override string GetActivatedDescription()
	{
		var localizationKey = CardEffectAdjustMaxHealth.ActivatedKey;
		// Returns null, not a string, when the key has no translation.
		if(!localizationKey.HasTranslation())
		{
			return null;
		}
		return string.Format(localizationKey.Localize(), healAmount);
	}

	private IEnumerator OnEnemyDeath(CharacterDeathParams deathParams)
	{
		if (deathParams == null)
		{
			LansaLix.Logging.Log.Debug(LansaLix.Logging.LogGroups.Gameplay, "RelicEffectModifyMonsterMaxHealth.OnEnemyDeath() CharacterDeathParams should not be NULL!");
			yield break;
		}
		CharacterState attacker = deathParams.attackingCharacter;
		// Only a killer that is still alive and passes the subtype check is buffed.
		if (attacker != null && attacker.GetHP() > 0)
		{
			if (!attacker.GetCharacterManager().DoesCharacterPassSubtypeCheck(attacker, characterSubtype))
			{
				yield break;
			}
			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().RelicEffectPreFire);
			yield return attacker.BuffMaxHP(healAmount, true, _srcRelicState);
			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().RelicEffectPostFire);
		}
	}
}
