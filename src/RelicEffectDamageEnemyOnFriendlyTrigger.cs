/*
 * Damages enemies when a character on the configured source team fires the configured trigger.
 * TestCharacterTriggerEffect filters by trigger, team, required status effects and subtype. It
 * then collects opposite-team targets in that character's room into a shared list.
 * ApplyCharacterTriggerEffect damages whatever that list holds, so the test has to run first.
 * GetTrigger and GetStatusEffects expose the configured trigger and status effects through the
 * trigger and status-effect interfaces.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectDamageEnemyOnFriendlyTrigger : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect, ITriggerRelicEffect, IStatusEffectRelicEffect
{
	public override bool CanApplyInPreviewMode { get { return true; } }

	public override bool CanShowNotifications { get { return false; } }

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
	    CharacterState character = relicEffectParams.characterState;
	    if (relicEffectParams.trigger == this.trigger && character.GetTeamType() == this.sourceTeam)
	    {
	        // Every listed status effect must be present on the triggering character; a single
	        // missing one rejects the trigger.
	        foreach (StatusEffectStackData t in this.statusEffects)
	        {
	            if (!character.HasStatusEffect(t.statusId))
	            {
	                return false;
	            }
	        }
	        // For death triggers the character must actually be dead at test time.
	        if (this.trigger == CharacterTriggerData.Trigger.OnDeath && character.IsAlive)
	        {
	            return false;
	        }
	        if (!character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, this.subtypeData))
	        {
	            return false;
	        }
	        // Uses the room owning the character's spawn point; with no spawn point the
	        // null-conditional yields null and the currently selected room is used instead.
	        int roomIndex = character.GetSpawnPoint(true)?.GetRoomOwner().GetRoomIndex() ?? relicEffectParams.roomManager.GetSelectedRoom();
	        var data = new TargetHelper.CollectTargetsData
	        {
	            targetMode = this.targetMode,
	            targetModeStatusEffectsFilter = new List<string>(),
	            targetModeHealthFilter = CardEffectData.HealthFilter.Both,
	            targetTeamType = Team.GetOppositeTeam(this.sourceTeam),
	            roomIndex = roomIndex,
	            heroManager = relicEffectParams.heroManager,
	            monsterManager = relicEffectParams.monsterManager,
	            roomManager = relicEffectParams.roomManager,
	            inCombat = false,
	            isTesting = true
	        };
	        // Cleared before collecting so that targets from an earlier test do not carry over
	        // into the apply step.
	        this._targets.Clear();
	        TargetHelper.CollectTargets(data, ref this._targets);
	        return this._targets.Count > 0;
	    }
	    return false;
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
	    // Copies the list so the loop is unaffected if _targets is cleared or refilled while
	    // damage is being applied across the yields.
	    List<CharacterState> targets = new List<CharacterState>(this._targets);
	    foreach (CharacterState target in targets)
	    {
	        NotifyRelicTriggered(relicEffectParams.relicManager, target);
	        yield return relicEffectParams.combatManager.ApplyDamageToTarget(this.damageAmount, target, new CombatManager.ApplyDamageToTargetParameters
	        {
	            relicState = this._srcRelicState,
	            vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(),
	            showDamageVfx = true
	        });
	    }
	}

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		this.trigger = relicEffectData.GetParamTrigger();
		this.sourceTeam = relicEffectData.GetParamSourceTeam();
		this.damageAmount = relicEffectData.GetParamInt();
		this.statusEffects = relicEffectData.GetParamStatusEffects();
		this.subtypeData = relicEffectData.GetParamCharacterSubtype();
		this.targetMode = relicEffectData.GetTargetMode();
	}

	public StatusEffectStackData[] GetStatusEffects()
	{
		return this.statusEffects;
	}

	public CharacterTriggerData.Trigger GetTrigger()
	{
		return this.trigger;
	}

	public bool HideTriggerTooltip()
	{
		return false;
	}

	private CharacterTriggerData.Trigger trigger;
	private Team.Type sourceTeam;
	private int damageAmount;
	private StatusEffectStackData[] statusEffects;
	private SubtypeData subtypeData;
	private TargetMode targetMode;
	/// <summary>
	/// Filled by TestCharacterTriggerEffect and read by ApplyCharacterTriggerEffect.
	/// </summary>
	private List<CharacterState> _targets = new List<CharacterState>();
}
