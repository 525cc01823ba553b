/*
 * When a character is added to combat, this removes stacks of one randomly chosen status effect
 * from it, but only if it passes filters read from the effect data. The filters cover team,
 * immunity, excluded subtypes, an optional room index, whether the spawn came from a card, and an
 * optional required subtype. OnCharacterAdded applies these filters in a fixed order, and any
 * failing filter ends the coroutine without effect. The removal is wrapped in pre-fire and
 * post-fire timing yields and followed by a trigger notification. ImpactsPyre and GetStatusEffects
 * expose the configured subtype, team and effect list.
 */
using UnityEngine;
using System.Collections;
using LansaLix.Logging;

public sealed class RelicEffectRemoveStatusEffectOnSpawn : RelicEffectBase, IStatusEffectRelicEffect
{
    private Team.Type targetTeam;
    private StatusEffectStackData[] statusEffects;
    private SubtypeData characterSubtype;
    private SubtypeData[] excludeCharacterSubtypes;
    private bool restrictToRoom;
    private int restrictedRoomIndex;
    private bool allowFromCard;
    private bool onlyAllowedFromCard;

    public override bool CanShowNotifications => false;
    
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        targetTeam = relicEffectData.GetParamSourceTeam();
        statusEffects = relicEffectData.GetParamStatusEffects();
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
        excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
        restrictToRoom = relicEffectData.GetParamBool();
        restrictedRoomIndex = relicEffectData.GetParamInt();
        // Both flags come from the same string parameter. "NoCard" sets allowFromCard to false,
        // "OnlyFromCard" sets both flags to true, and any other value allows spawns both from
        // cards and from elsewhere.
        allowFromCard = relicEffectData.GetParamString() != "NoCard";
        onlyAllowedFromCard = relicEffectData.GetParamString() == "OnlyFromCard";
    }

    public override IEnumerator OnCharacterAdded(CharacterState character,
        CardState fromCard,
        RelicManager relicManager,
        SaveManager saveManager,
        PlayerManager playerManager,
        RoomManager roomManager,
        CombatManager combatManager,
        CardManager cardManager)
    {
        // isChampion is true only when the configured subtype is the pyre subtype. In that case an
        // "immune" status does not block the removal.
        bool isChampion = characterSubtype.IsPyre;
        
        bool wasFromEffect = fromCard != null && fromCard.GetSpawnCharacterData() == character.GetSourceCharacterData(); //don't try and remove the status effect we just added
        // wasFromEffect needs a non-null card whose spawn character data matches this character's
        // source data, so a null card always counts as not from a card.
        if (wasFromEffect && !allowFromCard)
        {
            yield break;
        }

        // With onlyAllowedFromCard set, characters that arrive any other way are skipped.
        if (!wasFromEffect && onlyAllowedFromCard)
        {
            yield break;
        }
        
        if((character.GetTeamType() != targetTeam) || (!isChampion && character.HasStatusEffect("immune")))
        {
            yield break;
        }

        // Having any one of the excluded subtypes is enough to skip the character.
        foreach (var excludeCharacterSubtype in excludeCharacterSubtypes)
        {
            if (character.GetHasSubtype(excludeCharacterSubtype))
            {
                yield break;
            }
        }

        // The room is the one that owns the character's spawn point. For example, a
        // restrictedRoomIndex of 1 ignores characters placed in room 0 or room 2.
        if (restrictToRoom)
        {
            int roomIdx = character.GetSpawnPoint(false).GetRoomOwner().GetRoomIndex();
            if (restrictedRoomIndex != roomIdx)
            {
                yield break;
            }
        }

        // An empty effect list is logged as a data error, since the random index below would have
        // no entry to pick.
        if(statusEffects.Length == 0)
        {
            Log.Error(LogGroups.Gameplay, $"Cannot run {nameof(RelicEffectRemoveStatusEffectOnSpawn)} to {character} because no status effect is set in data.");
            yield break;
        }

        // One entry is picked at random with RngId.Battle. A count above 0 is used as-is, while 0
        // or less still removes 1 stack: count 3 removes 3, count 0 removes 1.
        int index = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        int stacks = statusEffects[index].count > 0 ? statusEffects[index].count : 1;
        // With no subtype set, every character that passed the filters is affected. Otherwise the
        // character manager's subtype check must also pass. Both branches perform the same
        // removal.
        if(characterSubtype.IsNone)
        {
            yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);
            character.RemoveStatusEffect(statusEffects[index].statusId, false, stacks, false, _srcRelicState);
            NotifyRelicTriggered(relicManager, character);
            yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
        }
        else if(character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
        {
            yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);
            character.RemoveStatusEffect(statusEffects[index].statusId, false, stacks, false, _srcRelicState);
            NotifyRelicTriggered(relicManager, character);
            yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
        }
    }

    /// <summary>
    /// True only when the subtype is the pyre subtype and the target team is Monsters.
    /// </summary>
    public bool ImpactsPyre()
    {
        return characterSubtype.IsPyre && targetTeam == Team.Type.Monsters;
    }

    /// <summary>
    /// Returns the array field read at initialization.
    /// </summary>
    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}
