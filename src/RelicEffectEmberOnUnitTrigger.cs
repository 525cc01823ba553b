/*
 * Grants energy through the player manager when a character of one team and subtype fires a chosen
 * trigger. Initialize reads the trigger, team, amount and subtype from RelicEffectData.
 * TestCharacterTriggerEffect filters each trigger, and ApplyCharacterTriggerEffect adds the energy
 * and sends a notification tied to the character.
 */
using System;
using System.Collections;
using UnityEngine;

public sealed class RelicEffectEmberOnUnitTrigger : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect
{
    private CharacterTriggerData.Trigger trigger;
    
    private Team.Type sourceTeam;
    
    private int emberAmount;
    
    private SubtypeData subtypeData;

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        CharacterState character = relicEffectParams.characterState;
        // The team must equal sourceTeam exactly; unlike in the draw-on-trigger effect,
        // Team.Type.None is not a wildcard here.
        if (relicEffectParams.trigger == this.trigger && character.GetTeamType() == this.sourceTeam)
        {
            // The character manager decides the subtype check; a character that fails it is logged
            // and rejected.
            if (!character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, this.subtypeData))
            {
                Debug.Log($"{character} is not {this.subtypeData.LocalizedName}");
                return false;
            }
            // An OnDeath trigger counts only once the character is no longer alive.
            return (this.trigger != CharacterTriggerData.Trigger.OnDeath || !character.IsAlive) && true;
        }
        return false;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // The amount added is emberAmount, taken from paramInt.
        relicEffectParams.playerManager.AddEnergy(this.emberAmount);
        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
        yield break;
    }

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this.trigger = relicEffectData.GetParamTrigger();
        this.sourceTeam = relicEffectData.GetParamSourceTeam();
        this.emberAmount = relicEffectData.GetParamInt();
        this.subtypeData = relicEffectData.GetParamCharacterSubtype();
    }
}
