using System.Text;
using UnityEngine;

/// <summary>
/// When a status with the configured other ID is removed from a character of the configured team,
/// adds the configured status at additionalStacks times the removed stack count. Removals caused by
/// transfer or multiply card effects are ignored. Only the first configured status entry is used.
/// The effect exposes both IDs for display and builds its activated description in a reused
/// StringBuilder.
/// </summary>
public sealed class RelicEffectAddStatusEffectOnOtherStatusRemoved : RelicEffectBase, IOnStatusEffectAddedRelicEffect, IStatusEffectRelicEffect
{
    StringBuilder stringBuilder;
    Team.Type team;
    string otherStatusId;
    string statusId;
    int additionalStacks;    
    public override bool CanApplyInPreviewMode => true;
    public override bool CanShowNotifications => false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        // Reused by GetActivatedDescription, which clears it on each call.
        stringBuilder = new StringBuilder(20);

        team = relicEffectData.GetParamSourceTeam();
        otherStatusId = relicEffectData.GetParamString();

        StatusEffectStackData[] paramStatusEffects = relicEffectData.GetParamStatusEffects(); // get all buffs from data file

        // With no entries configured, statusId stays null and additionalStacks stays 0.
        if (paramStatusEffects.Length > 0)
        {
            statusId = paramStatusEffects[0].statusId;
            additionalStacks = paramStatusEffects[0].count;
        }
    }

    public void OnStatusEffectAddedApplyMultiplier(OnStatusEffectAddedRelicEffectParams relicEffectParams)
    {}

    public void OnStatusEffectAddedApplyAdder(OnStatusEffectAddedRelicEffectParams relicEffectParams)
    {}

    public void OnStatusEffectRemoved(OnStatusEffectAddedRelicEffectParams relicEffectParams)
    {
        if (relicEffectParams.statusId != otherStatusId)
        {
            return;
        }

        // A None team matches every character.
        if (team != Team.Type.None && relicEffectParams.characterState.GetTeamType() != team)
        {
            return;
        }

        // Stacks removed by transferring or multiplying status effects do not trigger a grant.
        if (relicEffectParams.fromEffectType == typeof(CardEffectTransferAllStatusEffects) || relicEffectParams.fromEffectType == typeof(CardEffectMultiplyStatusEffect))
        {
            return;
        }

        // stacksAdded here holds the removed amount. With additionalStacks 2 and 3 stacks removed,
        // 6 stacks are added.
        relicEffectParams.characterState.AddStatusEffect(statusId, additionalStacks * relicEffectParams.stacksAdded);
        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
    }

    public int GetModifiedStatusEffectStacksFromMultiplier(StatusEffectStackData statusEffectStackData, CharacterState onCharacter)
    {
        // Leaves counts unchanged and, below, adds nothing, so this effect does not alter other
        // status additions.
        return statusEffectStackData.count;
    }

    public int GetStatusEffectStacksToAdd(StatusEffectStackData statusEffectStackData, CharacterState onCharacter)
    {        
        return 0;
    }

    public override string GetActivatedDescription()
    {
        stringBuilder.Clear();

        // Produces, for example, "+2 " followed by the localized status name without stacks.
        stringBuilder.Append($"+{additionalStacks} ");        
        stringBuilder.Append(StatusEffectManager.GetLocalizedName(statusId, showStacks: false));

        return stringBuilder.ToString();
    }

    public StatusEffectStackData[] GetStatusEffects() 
    { 
        // Lists the granted status with its stack count and the triggering status with count 0.
        return new[] 
        {
            new StatusEffectStackData()
            {
                statusId = statusId,
                count = additionalStacks
            },
            new StatusEffectStackData()
            {
                statusId = otherStatusId,
                count = 0
            }            
        };
    }
}
