/*
 * Damages characters when a card of a given type that has all the required traits is played.
 * Initialize reads the amount, type filter, target team and target mode, and defaults the team to
 * heroes and monsters combined when none is set. TestCardPlayed applies the filters, then collects
 * and orders the targets into a shared list. OnCardPlayed walks that list, switching to each
 * target's room before damaging it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectDamageOnCardPlayed : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
	public override bool CanApplyInPreviewMode
	{
		get
		{
            // Random-in-room targeting is excluded from preview; every other target mode can be
            // previewed.
            return this.targetMode != TargetMode.RandomInRoom;
		}
	}

	public override bool CanShowNotifications
	{
		get
		{
			return false;
		}
	}

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.damageAmount = relicEffectData.GetParamInt();
		this.cardTypeFilter = relicEffectData.GetParamCardType();
        // Team.Type.None means no team was configured, so the two flags are combined to target
        // either side.
        this.targetTeam = (Team.Type)relicEffectData.GetParamSourceTeam() != Team.Type.None ? relicEffectData.GetParamSourceTeam() : (Team.Type.Heroes | Team.Type.Monsters);
		this.targetMode = relicEffectData.GetTargetMode();
		// Stores trait names so that TestCardPlayed can compare them by name with the played
		// card's traits.
		this.requiredTraits = new List<string>();
        foreach (var trait in relicEffectData.GetTraits())
		{
			this.requiredTraits.Add(trait.GetTraitStateName());
		}
	}

    public override string GetActivatedDescription()
    {
	    string relicActivatedKey = this._srcRelicData.GetRelicActivatedKey();
	    if (!LocalizationExtensions.HasTranslation(relicActivatedKey))
	    {
	        return null;
	    }
	    return string.Format(LocalizationExtensions.Localize(relicActivatedKey, null), Mathf.Abs(this.damageAmount));
    }

	public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
	    if (relicEffectParams == null || relicEffectParams.cardState == null)
	    {
	        return false;
	    }
	    // CardType.Invalid turns the type filter off; any other value must match the card's type
	    // exactly.
	    if (this.cardTypeFilter != CardType.Invalid && relicEffectParams.cardState.GetCardType() != this.cardTypeFilter)
	    {
	        return false;
	    }
	    // Every required trait must appear on the card; an empty list lets any card through.
	    foreach (string srcTraitName in this.requiredTraits)
	    {
	        bool foundTrait = false;
	        foreach (CardTraitData cardTrait in relicEffectParams.cardState.GetTraits())
	        {
	            if (srcTraitName == cardTrait.GetTraitStateName())
	            {
	                foundTrait = true;
	                break;
	            }
	        }
	        if (!foundTrait)
	        {
	            return false;
	        }
	    }
	    // Cleared before collecting so that OnCardPlayed sees only this play's targets.
	    this.targets.Clear();
	    var data = new TargetHelper.CollectTargetsData
		{
			targetMode = this.targetMode,
			targetModeStatusEffectsFilter = new List<string>(),
			targetModeHealthFilter = CardEffectData.HealthFilter.Both,
			targetTeamType = this.targetTeam,
			roomIndex = relicEffectParams.roomIndex,
			heroManager = relicEffectParams.heroManager,
			monsterManager = relicEffectParams.monsterManager,
			roomManager = relicEffectParams.roomManager,
			inCombat = false,
			isTesting = true
		};
		TargetHelper.CollectTargets(data, ref this.targets);
	    // Orders targets by room index descending, then by position in room ascending. For
	    // example, units in rooms 0 and 2 put room 2's units first, and within a room position 0
	    // comes before position 1.
	    this.targets.Sort(delegate(CharacterState a, CharacterState b)
		{
			int currentRoomIndex = a.GetCurrentRoomIndex();
			int currentRoomIndex2 = b.GetCurrentRoomIndex();
			int indexInRoom = a.GetSpawnPoint(false).GetIndexInRoom();
			int indexInRoom2 = b.GetSpawnPoint(false).GetIndexInRoom();
			if (currentRoomIndex == currentRoomIndex2)
			{
				return indexInRoom.CompareTo(indexInRoom2);
			}
			return currentRoomIndex2.CompareTo(currentRoomIndex);
		});
	    return this.targets.Count > 0;
	}

	public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
	    // Reads the list built by TestCardPlayed, so TestCardPlayed must have returned true for
	    // this play.
	    foreach (CharacterState target in this.targets)
	    {
	        NotifyRelicTriggered(relicEffectParams.relicManager, target);
	        // Switches the selected room to the target's room before each hit.
	        yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(target.GetCurrentRoomIndex(), false);
	        yield return relicEffectParams.combatManager.ApplyDamageToTarget(this.damageAmount, target, new CombatManager.ApplyDamageToTargetParameters
	        {
	            relicState = this._srcRelicState, vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(), showDamageVfx = true
	        });
	    }
	}

	private int damageAmount;
	private CardType cardTypeFilter;
	private Team.Type targetTeam;
	private TargetMode targetMode;
	private List<string> requiredTraits;

	private List<CharacterState> targets = new List<CharacterState>();
}
