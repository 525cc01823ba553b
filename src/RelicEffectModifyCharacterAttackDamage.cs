/*
 * Buffs or debuffs the attack of characters on the configured team whose subtype passes the check
 * and who have no excluded subtype. Covenant relics apply the change in OnCharacterAdded. Other
 * relics apply it through TestCharacterTriggerEffect followed by ApplyCharacterTriggerEffect, so
 * each relic uses only one of the two paths. The amount is either flat damageAmount, that amount
 * times the save's count of cards of a type, or a card upgrade that is also attached to the card
 * that spawned the character. GetStatAdjustment reports the flat amount for character data that
 * has no live state.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectModifyCharacterAttackDamage : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect, ICharacterStatAdjustmentRelicEffect
{
	private Team.Type sourceTeam;

	private SubtypeData characterSubtype;

	private SubtypeData[] excludeCharacterSubtypes;

	private int damageAmount;

	private CharacterTriggerData.Trigger trigger;

	/// <summary>
	/// CardType.Invalid means no scaling: CalcDamage then returns the flat damageAmount.
	/// </summary>
	private CardType cardType;

	/// <summary>
	/// When true, the buff is delivered as attackBuffUpgrade rather than through BuffDamage or
	/// DebuffDamage.
	/// </summary>
	private bool useUpgradeData;

	private CardUpgradeData attackBuffUpgrade;

	/// <summary>
	/// Set on each application and read by GetActivatedDescription. It is shared across all
	/// characters, so it always shows the most recent value.
	/// </summary>
	private int lastCalcDamage;

	public override bool CanApplyInPreviewMode => true;

	private bool IsCovenant => _srcRelicData is CovenantData;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.sourceTeam = relicEffectData.GetParamSourceTeam();
		this.characterSubtype = relicEffectData.GetParamCharacterSubtype();
		this.excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
		this.damageAmount = relicEffectData.GetParamInt();
		this.trigger = relicEffectData.GetParamTrigger();
		this.cardType = relicEffectData.GetParamCardType();
		this.useUpgradeData = relicEffectData.GetParamBool();
		this.attackBuffUpgrade = relicEffectData.GetParamCardUpgradeData();
		// The assert only reports a zero amount; setup still finishes.
		LansaLix.Logging.Log.Assert(this.damageAmount != 0, LansaLix.Logging.LogGroups.Gameplay, "RelicEffectModifyCharacterAttackDamage should have a non-zero damage on relic '" + _srcRelicData.name + "'");
	}

	public override string GetActivatedDescription()
	{
		return CardEffectBuffDamage.GetNotificationText(lastCalcDamage);
	}

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		CharacterState characterState = relicEffectParams.characterState;
		// Destroyed characters are rejected before any other check runs.
		if (relicEffectParams.characterState.IsDestroyed)
		{
			return false;
		}

		if (!characterState.GetCharacterManager().DoesCharacterPassSubtypeCheck(characterState, characterSubtype))
		{
			return false;
		}

		// Any single excluded subtype disqualifies the character, even when the subtype check
		// above has passed.
		for (int excludeIndex = 0; excludeIndex < excludeCharacterSubtypes.Length; excludeIndex++)
		{
			if (relicEffectParams.characterState.GetHasSubtype(excludeCharacterSubtypes[excludeIndex]))
			{
				return false;
			}
		}

		bool matchesTrigger = relicEffectParams.trigger == this.trigger;
		bool matchesTeam = relicEffectParams.characterState.GetTeamType() == sourceTeam;
		
		return matchesTrigger && matchesTeam;
	}

	public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
	{
		// The covenant path runs on every added character, so it repeats the team, subtype and
		// alive checks itself.
		if (IsCovenant && character != null && character.GetHP() > 0 && character.GetTeamType() == sourceTeam && character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
		{
			for (int excludeIndex = 0; excludeIndex < excludeCharacterSubtypes.Length; excludeIndex++)
			{
				if (character.GetHasSubtype(excludeCharacterSubtypes[excludeIndex]))
				{
					// Yield break ends the whole coroutine, so an excluded character gets no
					// effect at all.
					yield break;
				}
			}
			// A null card manager is passed, so the spawner card is not refreshed in hand on this
			// path.
			yield return ApplyEffectToCharacter(character, relicManager, saveManager, null);
		}
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		// Non-covenant relics act only here, after TestCharacterTriggerEffect has done the
		// filtering.
		if (!IsCovenant)
		{
			yield return ApplyEffectToCharacter(relicEffectParams.characterState, relicEffectParams.relicManager, relicEffectParams.saveManager, relicEffectParams.cardManager);
		}
	}

	private IEnumerator ApplyEffectToCharacter(CharacterState characterState, RelicManager relicManager, SaveManager saveManager, CardManager cardManager)
	{
		if (useUpgradeData)
		{
			// This value may be replaced inside ApplyAttackBuffUpgrade when a card type is
			// configured.
			lastCalcDamage = attackBuffUpgrade.GetBonusDamage();

			yield return ApplyAttackBuffUpgrade(characterState, saveManager, cardManager);
		}
		else
		{
			lastCalcDamage = CalcDamage(saveManager);
			// A result of 0 goes to the debuff branch as DebuffDamage(0). A result of -2 becomes
			// DebuffDamage(2).
			if (lastCalcDamage > 0)
			{
				characterState.BuffDamage(lastCalcDamage, _srcRelicState, false);
			}
			else
			{
				characterState.DebuffDamage(Mathf.Abs(lastCalcDamage), _srcRelicState, false);
			}
		}

		NotifyRelicTriggered(relicManager, characterState);
	}

	public CharacterStatAdjustment GetStatAdjustment(CharacterData characterData, Team.Type team, RelicManager relicManager)
	{
		if (team != sourceTeam)
		{
			return null;
		}
		if (CardManager.DoesCharacterPassSubtypeCheck(characterData, characterSubtype, team, relicManager))
		{
			for (int excludeIndex = 0; excludeIndex < excludeCharacterSubtypes.Length; excludeIndex++)
			{
				if (characterData.GetSubtypes().Contains(excludeCharacterSubtypes[excludeIndex]))
				{
					return null;
				}
			}
			// Only the flat damageAmount is reported; card-count scaling and the upgrade path are
			// ignored here.
			return new CharacterStatAdjustment
			{
				attackAdjustment = damageAmount
			};
		}
		return null;
	}

	private IEnumerator ApplyAttackBuffUpgrade(CharacterState characterState, SaveManager saveManager, CardManager cardManager)
	{
		CardUpgradeState upgradeState = new CardUpgradeState();
		upgradeState.Setup(attackBuffUpgrade, false);
		// Replaces the upgrade's attack damage with the scaled value. For example, damageAmount 1
		// with 4 matching cards sets 4.
		if (cardType != CardType.Invalid)
		{
			lastCalcDamage = CalcDamage(saveManager);
			upgradeState.SetAttackDamage(lastCalcDamage);
		}
		
		// The upgrade is fully applied to the character before the spawner card is touched.
		yield return characterState.ApplyCardUpgrade(upgradeState);
		
		CardState spawnerCard = characterState.GetSpawnerCard();
		bool matchingSpawnData = false;
		if (spawnerCard != null)
		{
			// The spawner card counts as a match when it spawns this character's source data, or
			// when it has no spawn data at all.
			if (characterState.GetSourceCharacterData() == spawnerCard.GetSpawnCharacterData() || spawnerCard.GetSpawnCharacterData() == null)
			{
				matchingSpawnData = true;
			}
		}
		// In preview mode, the spawner card's temporary modifiers are left unchanged.
		if (spawnerCard != null && !saveManager.PreviewMode && matchingSpawnData)
		{
			spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState);
			spawnerCard.UpdateCardBodyText();
			cardManager?.RefreshCardInHand(spawnerCard, true);
		}
	}

	private int CalcDamage(SaveManager saveManager)
	{
		if (cardType != CardType.Invalid)
		{
			// For example, damageAmount 2 with 3 cards of the type gives 6.
			return damageAmount * saveManager.GetCardCount(cardType);
		}
		return damageAmount;
	}
}
