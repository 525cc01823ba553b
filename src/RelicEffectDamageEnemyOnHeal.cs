/*
 * Turns healing into damage: when a character on the source team is healed, the front enemy in its
 * room takes damage. The damage is the heal amount times a multiplier. The test step collects that
 * enemy into a shared list. The apply step reads the list and computes damage from the heal amount
 * passed in paramInt.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectDamageEnemyOnHeal : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect
{
	public override bool CanApplyInPreviewMode
	{
		get
		{
			return true;
		}
	}

	public override bool CanShowNotifications
	{
		get
		{
			return false;
		}
	}

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		this._sourceTeam = relicEffectData.GetParamSourceTeam();
		// Integer multiplier; for example, a heal of 5 with a multiplier of 2 deals 10 damage.
		this._healToDamageMultiplier = relicEffectData.GetParamInt();
	}

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
	    if (relicEffectParams.trigger != CharacterTriggerData.Trigger.OnHeal || relicEffectParams.characterState.GetTeamType() != this._sourceTeam)
	    {
	        return false;
	    }
	    SpawnPoint spawnPoint = relicEffectParams.characterState.GetSpawnPoint(false);
	    // A healed character with no spawn point has no room to search, so the trigger is
	    // rejected.
	    if (spawnPoint == null)
	    {
	        return false;
	    }
	    // Targets only the front unit of the opposite team in the healed character's room,
	    // skipping dead characters through ignoreDead.
	    var data = new TargetHelper.CollectTargetsData
	    {
	        targetMode = TargetMode.FrontInRoom,
	        targetModeStatusEffectsFilter = new List<string>(),
	        targetModeHealthFilter = CardEffectData.HealthFilter.Both,
	        targetTeamType = Team.GetOppositeTeam(this._sourceTeam),
	        roomIndex = spawnPoint.GetRoomOwner().GetRoomIndex(),
	        heroManager = relicEffectParams.heroManager,
	        monsterManager = relicEffectParams.monsterManager,
	        roomManager = relicEffectParams.roomManager,
	        inCombat = false,
	        ignoreDead = true,
	        isTesting = true
	    };
	    // Cleared first so that only this test's result is left for the apply step.
	    this._targets.Clear();
	    TargetHelper.CollectTargets(data, ref this._targets);
	    return this._targets.Count > 0;
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
	    // Copies the list so the loop is unaffected if _targets is cleared or refilled during the
	    // yields.
	    List<CharacterState> targets = new List<CharacterState>(this._targets);
	    foreach (CharacterState target in targets)
	    {
	        NotifyRelicTriggered(relicEffectParams.relicManager, target);
	        yield return relicEffectParams.combatManager.ApplyDamageToTarget(this.CalculateDamage(relicEffectParams.paramInt), target, new CombatManager.ApplyDamageToTargetParameters
	        {
	            relicState = this._srcRelicState,
	            vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(),
	            showDamageVfx = true
	        });
	    }
	}

	private int CalculateDamage(int healAmount)
	{
		// Negative heal amounts or multipliers would give negative damage; no clamping happens
		// here.
		return healAmount * this._healToDamageMultiplier;
	}

	private Team.Type _sourceTeam;
	private int _healToDamageMultiplier;
	private List<CharacterState> _targets = new List<CharacterState>();
}
