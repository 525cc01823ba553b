/*
 * Gives one randomly picked status effect from the configured list to a living, non-immune
 * character of the target team. This happens when the character ascends or descends, or attempts
 * to, outside the hero turn phase. TestCharacterTriggerEffect filters the trigger.
 * ApplyCharacterTriggerEffect adds the status with this relic as its source and then shows an
 * activation message if the relic data allows notifications.
 */
using System;
using System.Collections;
using UnityEngine;

public sealed class RelicEffectAddStatusOnUnitMoved : RelicEffectBase, ICharacterActionRelicEffect, IStatusEffectRelicEffect
{
    /// <summary>
    /// Turns off the base notifications. ApplyCharacterTriggerEffect shows its own message, gated
    /// by the relic data instead.
    /// </summary>
    public override bool CanShowNotifications => false;
    private Team.Type targetTeam;
    private StatusEffectStackData[] statusEffects;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        targetTeam = relicEffectData.GetParamSourceTeam();
        statusEffects = relicEffectData.GetParamStatusEffects();
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        CharacterState character = relicEffectParams.characterState;
        if (character.IsDestroyed)
            return false;

        if (character.GetTeamType() != targetTeam || character.HasStatusEffect("immune"))
        {
            return false;
        }

        // Movement during the hero turn phase does not trigger the effect.
        if (relicEffectParams.combatManager.GetCombatPhase() == CombatManager.Phase.HeroTurn)
        {
            return false;
        }

        return relicEffectParams.trigger == CharacterTriggerData.Trigger.PostAscension ||
               relicEffectParams.trigger == CharacterTriggerData.Trigger.PostDescension ||
               relicEffectParams.trigger == CharacterTriggerData.Trigger.PostAttemptedAscension ||
               relicEffectParams.trigger == CharacterTriggerData.Trigger.PostAttemptedDescension;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        CharacterState character = relicEffectParams.characterState;

        // Picks one entry with the battle random stream, so only one of the configured statuses is
        // added per move.
        int randIndex = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        // A zero or negative configured count falls back to 1, while a count of 3 stays 3.
        var count = statusEffects[randIndex].count > 0 ? statusEffects[randIndex].count : 1;
        var parameters = new CharacterState.AddStatusEffectParams {
            sourceRelicState = _srcRelicState
        };

        character.AddStatusEffect(statusEffects[randIndex].statusId, count, parameters);

        var description = GetActivatedDescription();
        // The chosen stack data is passed as format argument 0 of the localized activation text.
        description = String.Format(description, statusEffects[randIndex]);

        if (_srcRelicData.CanShowNotifications)
        {
            relicEffectParams.relicManager.ShowRelicActivated(_srcRelicState.GetIcon(), description, character.GetCharacterUI());
        }

        yield break;
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}
