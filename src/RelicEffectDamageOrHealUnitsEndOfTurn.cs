/*
 * Damages or heals every eligible character in a room at end of turn; the boolean parameter
 * decides which. PopulateTargetsList builds the list from the room and removes the pyre heart,
 * untouchable characters and, when a team is configured, characters of other teams. TestEffect
 * runs it to decide whether anything qualifies. ApplyEffect rebuilds it before acting, so the list
 * matches the room at that moment.
 */
using System.Collections.Generic;
using System.Collections;

public sealed class RelicEffectDamageOrHealUnitsEndOfTurn : RelicEffectBase, IEndOfTurnRelicEffect, IRelicEffect
{
    public override bool CanApplyInPreviewMode { get { return true; } }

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
		this.teamTarget = relicEffectData.GetParamSourceTeam();
		this.healthDelta = relicEffectData.GetParamInt();
		this.isHeal = relicEffectData.GetParamBool();
	}

	private void PopulateTargetsList(RoomState roomState)
	{
		this.allTargets.Clear();
        // A null room leaves the list empty, so TestEffect returns false.
        roomState?.AddCharactersToList(this.allTargets, Team.Type.Heroes | Team.Type.Monsters, false);
		// Walking backwards lets RemoveAt drop entries without skipping the element that follows.
		for (int i = this.allTargets.Count - 1; i >= 0; i--)
		{
			bool excluded = false;
			excluded |= this.allTargets[i].IsPyreHeart();
			excluded |= this.allTargets[i].HasStatusEffect(StatusEffectUntouchable.STATUS_ID);
			// Team.Type.None means no team filter; otherwise a character is kept only if its
			// team's flag is set in teamTarget.
			if (this.teamTarget != Team.Type.None)
			{
				excluded |= !this.teamTarget.HasFlag(this.allTargets[i].GetTeamType());
			}
			if (excluded)
			{
				this.allTargets.RemoveAt(i);
			}
		}
	}

	public bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
	    this.roomManager = relicEffectParams.roomManager;
	    this.PopulateTargetsList(relicEffectParams.roomState);
	    return this.allTargets.Count > 0;
	}

	public IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
	    this.PopulateTargetsList(relicEffectParams.roomState);
	    foreach (CharacterState character in this.allTargets)
	    {
	        // Destroyed characters are skipped but stay in the list.
	        if (!character.IsDestroyed)
	        {
	            base.NotifyRelicTriggered(relicEffectParams.relicManager, character);
	            yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(character.GetCurrentRoomIndex(), false);
	            if (!this.isHeal)
	            {
	                yield return relicEffectParams.combatManager.ApplyDamageToTarget(this.healthDelta, character, new CombatManager.ApplyDamageToTargetParameters
	                {
	                    relicState = this._srcRelicState,
	                    vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(),
	                    showDamageVfx = true
	                });
	            }
	            else
	            {
	                // Healing uses the same integer parameter that damage mode deals.
	                yield return character.ApplyHeal(this.healthDelta, true, null, this._srcRelicState, false);
	            }
	        }
	    }
	}

	private Team.Type teamTarget;
	private RoomManager roomManager;
	private int healthDelta;
	private bool isHeal;
	private List<CharacterState> allTargets = new List<CharacterState>();
}
