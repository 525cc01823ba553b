/*
 * When a played card deals damage, may apply the configured card effects to the last damaged
 * characters of either team. TestCardPlayed gathers those targets, rolls the chance and checks
 * whether any living target would accept the effects. OnCardPlayed gathers them again, applies the
 * effects to each living target, and records a trigger only for targets whose spawn point changed.
 * Both calls share the target lists held in fields.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectChanceAddEffectOnDamageCardPlayed : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
	/// <summary>
	/// Preview is allowed only when the outcome can't depend on a random roll.
	/// </summary>
	public override bool CanApplyInPreviewMode => percentChance >= 100;

	private int percentChance;

	private TargetHelper.CollectTargetsData targetsData;

	private List<CardEffectState> effects = new List<CardEffectState>();

	private List<CharacterState> damageTargets = new List<CharacterState>();

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		percentChance = relicEffectData.GetParamInt();
		List<CardEffectData> paramCardEffectData = relicEffectData.GetParamCardEffectData();
		foreach (CardEffectData cardEffectData in paramCardEffectData)
		{
			CardEffectState cardEffectState = new CardEffectState();
			cardEffectState.Setup(cardEffectData, null, null);
			effects.Add(cardEffectState);
		}
	}

	public override string GetActivatedDescription()
	{
		// Returns null instead of an untranslated key, and reads the key from the relic data
		// rather than from the relic state as the base does.
		string relicActivatedKey = _srcRelicData.GetRelicActivatedKey();
		if (!relicActivatedKey.HasTranslation())
		{
			return null;
		}
		return relicActivatedKey.Localize();
	}

	public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
		CollectDamageTargets(relicEffectParams);
		if (damageTargets.Count == 0)
		{
			return false;
		}
		// The roll is taken once targets exist but before any target is tested. At 100 or more no
		// roll is drawn and 0 always passes. At 30 percent, a roll of 42 fails even if a target
		// would pass.
		int roll = ((percentChance >= 100) ? 0 : RandomManager.Range(0, 100, RngId.Battle));
		int roomIndex = relicEffectParams.roomIndex;
		bool anyTargetPasses = false;
		foreach (CharacterState damageTarget in damageTargets)
		{
			// Stops at the first living target that would accept the effects.
			anyTargetPasses |= damageTarget.IsAlive && relicEffectParams.combatManager.TestEffects(effects, roomIndex, null, damageTarget, null);
			if (anyTargetPasses)
			{
				break;
			}
		}
		if (roll < percentChance)
		{
			return anyTargetPasses;
		}
		return false;
	}

	public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
		CollectDamageTargets(relicEffectParams);
		CombatManager combatManager = relicEffectParams.combatManager;
		RelicManager relicManager = relicEffectParams.relicManager;
		int roomIndex = relicEffectParams.roomIndex;
		// There is no chance check here; every living collected target gets the effects.
		foreach (CharacterState target in damageTargets)
		{
			if (target.IsAlive)
			{
				// Saved before the effects run so the callback can tell whether this target was
				// moved.
				SpawnPoint startingPoint = target.GetSpawnPoint();
				yield return combatManager.ApplyEffects(effects, roomIndex, null, fromPlayedCard: false, _srcRelicState, target, null, ignoreDeadInTargeting: true, null, (CharacterState _, List<CharacterState> __) => this.OnEffectsApplied(relicManager, target, startingPoint));
			}
		}
		yield return combatManager.RemoveDeadCharacters();
	}

	private IEnumerator OnEffectsApplied(RelicManager relicManager, CharacterState target, SpawnPoint startingPoint)
	{
		if (!target.IsDestroyed && startingPoint != target.GetSpawnPoint())
		{
			NotifyRelicTriggered(relicManager, target);
		}
		yield break;
	}

	private void CollectDamageTargets(CardPlayedRelicEffectParams relicEffectParams)
	{
		targetsData.Reset(TargetMode.LastDamagedCharacters);
		targetsData.targetTeamType = Team.Type.Heroes | Team.Type.Monsters;
		targetsData.roomIndex = relicEffectParams.roomIndex;
		targetsData.heroManager = relicEffectParams.heroManager;
		targetsData.monsterManager = relicEffectParams.monsterManager;
		targetsData.roomManager = relicEffectParams.roomManager;
		targetsData.cardManager = relicEffectParams.cardManager;
		targetsData.combatManager = relicEffectParams.combatManager;
		targetsData.inCombat = false;
		targetsData.isTesting = true;
		damageTargets.Clear();
		TargetHelper.CollectTargets(targetsData, ref damageTargets);
	}
}
