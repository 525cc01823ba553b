/*
 * Damages characters each time corruption is added, using the configured target team and mode.
 * There is no separate test step. ApplyCorruptionAddedEffect collects targets in the room given by
 * the params, then selects each target's room in the UI and applies the damage to it.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectDamageOnCorruptionAdded : RelicEffectBase, ICorruptionRelicEffect, IRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.damageAmount = relicEffectData.GetParamInt();
        // Team.Type.None falls back to heroes and monsters combined.
        this.targetTeam = (Team.Type)relicEffectData.GetParamSourceTeam() != Team.Type.None ? relicEffectData.GetParamSourceTeam() : (Team.Type.Heroes | Team.Type.Monsters);
        this.targetMode = relicEffectData.GetTargetMode();
	}

    public override bool CanApplyInPreviewMode { get { return true; } }

    public IEnumerator ApplyCorruptionAddedEffect(CorruptionRelicEffectParams relicEffectParams)
	{
		// Targets are collected again on every call after clearing, so the list reflects the room
		// at the moment corruption is added.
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
			inCombat = false
		};
		TargetHelper.CollectTargets(data, ref this.targets);
	    foreach (CharacterState target in this.targets)
	    {
	        NotifyRelicTriggered(relicEffectParams.relicManager, target);
	        // Each hit first switches the UI to that target's room.
	        yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(target.GetCurrentRoomIndex(), false);
	        yield return relicEffectParams.combatManager.ApplyDamageToTarget(this.damageAmount, target, new CombatManager.ApplyDamageToTargetParameters
	        {
	            relicState = this._srcRelicState, vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(), showDamageVfx = true
	        });
	    }
    }

	private int damageAmount;
	private Team.Type targetTeam;
	private TargetMode targetMode;
	private List<CharacterState> targets = new List<CharacterState>();
}
