/*
 * After a character spawns and is enchanted, may apply the configured card effects to it.
 * TestCharacterTriggerEffect filters by team, subtype, excluded subtypes and the untouchable
 * status, then rolls the chance and asks combat whether the effects apply.
 * ApplyCharacterTriggerEffect applies them and then removes dead characters. Triggers are recorded
 * without popups, and GetStatusEffects lists the status stacks the effects carry.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectChanceAddEffectOnSpawn : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect, IStatusEffectRelicEffect
{
	private int _percentChance;

	private Team.Type _targetTeam;

	private SubtypeData _characterSubtype;

	private SubtypeData[] _excludeCharacterSubtypes;

	private List<CardEffectState> _effects = new List<CardEffectState>();

	/// <summary>
	/// Makes the character-based notify record triggers but never show the activation popup.
	/// </summary>
	public override bool CanShowNotifications => false;

	/// <summary>
	/// Allows preview only at exactly 100, unlike the &gt;= 100 check for damage-triggered chances.
	/// At 120 a roll is still drawn, but it always passes.
	/// </summary>
	public override bool CanApplyInPreviewMode => _percentChance == 100;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		_percentChance = relicEffectData.GetParamInt();
		_targetTeam = relicEffectData.GetParamSourceTeam();
		_characterSubtype = relicEffectData.GetParamCharacterSubtype();
		_excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
		List<CardEffectData> paramCardEffectData = relicEffectData.GetParamCardEffectData();
		foreach (CardEffectData cardEffectData in paramCardEffectData)
		{
			CardEffectState cardEffectState = new CardEffectState();
			cardEffectState.Setup(cardEffectData, null, null);
			_effects.Add(cardEffectState);
		}
	}

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		if (relicEffectParams.trigger != CharacterTriggerData.Trigger.AfterSpawnEnchant)
		{
			return false;
		}
		CharacterState characterState = relicEffectParams.characterState;
		if (characterState.IsDestroyed)
		{
			return false;
		}
		if (characterState.GetTeamType() != _targetTeam)
		{
			return false;
		}
		if (!characterState.GetCharacterManager().DoesCharacterPassSubtypeCheck(characterState, _characterSubtype))
		{
			return false;
		}
		// Characters with the untouchable status are never chosen.
		if (characterState.HasStatusEffect("untouchable"))
		{
			return false;
		}
		int roomIndex;
		foreach (SubtypeData excludedSubtype in _excludeCharacterSubtypes)
		{
			if (characterState.GetHasSubtype(excludedSubtype))
			{
				return false;
			}
		}
		// All the cheap checks run first, so the battle random stream advances only for eligible
		// characters. Only exactly 100 skips the roll.
		int roll = ((_percentChance != 100) ? RandomManager.Range(0, 100, RngId.Battle) : 0);
		// A character with no spawn point is tested and handled with room index -1.
		roomIndex = characterState.GetSpawnPoint()?.GetRoomOwner().GetRoomIndex() ?? (-1);
		if (roll < _percentChance)
		{
			return relicEffectParams.combatManager.TestEffects(_effects, roomIndex, null, characterState);
		}
		return false;
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		CharacterState character = relicEffectParams.characterState;
		CombatManager combatManager = relicEffectParams.combatManager;
		RelicManager relicManager = relicEffectParams.relicManager;
		int roomIndex = character.GetSpawnPoint()?.GetRoomOwner().GetRoomIndex() ?? (-1);
		// The callback records the trigger against the character once the effects have been
		// applied.
		yield return combatManager.ApplyEffects(_effects, roomIndex, null, fromPlayedCard: false, _srcRelicState, character, null, ignoreDeadInTargeting: true, null, (CharacterState _, List<CharacterState> __) => this.OnEffectsApplied(relicManager, character));
		yield return combatManager.RemoveDeadCharacters();
	}

	private IEnumerator OnEffectsApplied(RelicManager relicManager, CharacterState characterState)
	{
		NotifyRelicTriggered(relicManager, characterState);
		yield break;
	}

	public StatusEffectStackData[] GetStatusEffects()
	{
		// Flattens every effect's status stacks, keeping effect order.
		List<StatusEffectStackData> list = new List<StatusEffectStackData>();
		foreach (CardEffectState effect in _effects)
		{
			StatusEffectStackData[] paramStatusEffectStackData = effect.GetParamStatusEffectStackData();
			foreach (StatusEffectStackData stackData in paramStatusEffectStackData)
			{
				list.Add(stackData);
			}
		}
		return list.ToArray();
	}
}
