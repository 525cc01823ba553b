/*
 * Draws a set number of cards when a character trigger fires for a matching character. Initialize
 * copies the count, trigger, team filter, required status ids and a notification flag from
 * RelicEffectData. TestCharacterTriggerEffect uses these to decide whether the trigger counts, and
 * ApplyCharacterTriggerEffect then draws the cards and sends the notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectDrawOnTrigger : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect
{
    private int numCards;
    
    private CharacterTriggerData.Trigger trigger;
    
    private Team.Type sourceTeam;
    
    private List<string> statusEffects;
    
    private bool hideCharacterFromNotification;
    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this.numCards = relicEffectData.GetParamInt();
        this.trigger = relicEffectData.GetParamTrigger();
        this.sourceTeam = relicEffectData.GetParamSourceTeam();
        this.statusEffects = new List<string>();
        // Keeps only the status ids, not the stack counts. GetParamStatusEffects must return a
        // non-null array here, because a foreach over null throws.
        foreach (StatusEffectStackData statusEffectStackData in relicEffectData.GetParamStatusEffects())
        {
            this.statusEffects.Add(statusEffectStackData.statusId);
        }
        this.hideCharacterFromNotification = relicEffectData.GetParamBool();
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // A sourceTeam of Team.Type.None accepts characters of any team; any other value must
        // equal the character's team.
        if (relicEffectParams.trigger == this.trigger && (this.sourceTeam == Team.Type.None || relicEffectParams.characterState.GetTeamType() == this.sourceTeam))
        {
            // The character needs every listed status effect, checked by id; an empty list lets
            // every character through this loop.
            foreach (string text in this.statusEffects)
            {
                if (!relicEffectParams.characterState.HasStatusEffect(text))
                {
                    return false;
                }
            }
            // For OnDeath the character must no longer be alive, so a unit still alive at its
            // death trigger draws nothing; other triggers pass at this point.
            return (this.trigger != CharacterTriggerData.Trigger.OnDeath || !relicEffectParams.characterState.IsAlive) && true;
        }
        return false;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        relicEffectParams.cardManager.DrawCards(this.numCards, null, CardType.Invalid);
        // When set, the flag sends a room-level notification instead of one tied to the triggering
        // character.
        if (this.hideCharacterFromNotification)
        {
            NotifyRoomRelicTriggered(relicEffectParams);
        }
        else
        {
            NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
        }
        yield break;
    }
}
