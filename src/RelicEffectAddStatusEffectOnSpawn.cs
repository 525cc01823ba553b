/*
 * Adds a random status from the configured list to a character as it is added, when it passes
 * filters for card origin, team, immunity, untouchability, excluded subtypes, room and the
 * configured subtype. A string parameter controls card origin: "NoCard" rejects card-spawned
 * characters, "OnlyFromCard" accepts only them, and any other value accepts both. The second class
 * applies the same filters, except that untouchable characters pass and only the status addition
 * is skipped for them, so the timing waits and notification still happen.
 */
using LansaLix.Logging;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectAddStatusEffectOnSpawn : RelicEffectBase, IStatusEffectRelicEffect
{
    Team.Type targetTeam;
    StatusEffectStackData[] statusEffects;
    SubtypeData characterSubtype;
    SubtypeData[] excludeCharacterSubtypes;
    bool restrictToRoom;
    int restrictedRoomIndex;
    bool allowFromCard;
    bool onlyAllowedFromCard;
    public override bool CanShowNotifications => false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        targetTeam = relicEffectData.GetParamSourceTeam();
        statusEffects = relicEffectData.GetParamStatusEffects(); // get all buffs from data file
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
        excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
        restrictToRoom = relicEffectData.GetParamBool();
        restrictedRoomIndex = relicEffectData.GetParamInt();

        // Both flags come from the same string, so at most one of them restricts anything.
        allowFromCard = relicEffectData.GetParamString() != "NoCard";
        onlyAllowedFromCard = relicEffectData.GetParamString() == "OnlyFromCard";

    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        // A pyre subtype parameter bypasses immunity, both in the filter below and through
        // overrideImmunity when the status is added.
        bool overrideImmunity = characterSubtype.IsPyre;
        // A character counts as card-spawned when the card's spawn data is the same object as the
        // character's source data.
        bool targetSpawnedFromCard = fromCard != null && fromCard.GetSpawnCharacterData() == character.GetSourceCharacterData();

        // Cardless characters are always treated as not card-spawned, so "OnlyFromCard" rejects
        // them.
        if (character.HasStatusEffect("cardless"))
        {
            targetSpawnedFromCard = false;
        }

        if (targetSpawnedFromCard && allowFromCard == false)
        {
            yield break;
        }

        if (targetSpawnedFromCard == false && onlyAllowedFromCard)
        {
            yield break;
        }

        // The team check is an exact match, so a None or combined team parameter rejects every
        // character.
        if (character.GetTeamType() != targetTeam || (overrideImmunity == false && character.HasStatusEffect("immune")))
        {
            yield break;
        }

        if (character.HasStatusEffect("untouchable"))
        {
            yield break;
        }

        // Any single matching excluded subtype stops the effect.
        foreach(SubtypeData exclude in excludeCharacterSubtypes)
        {
            if (character.GetHasSubtype(exclude))
            {
                yield break;
            }
        }

        // The room is checked only when restrictToRoom is set, and reading it dereferences the
        // spawn point.
        if (restrictToRoom && restrictedRoomIndex != character.GetSpawnPoint().GetRoomOwner().GetRoomIndex())
        {
            yield break;
        }
        
        if (statusEffects.Length == 0)// since we have nothing to emit
        {
            Log.Error(LogGroups.Gameplay, $"Cannot run {"RelicEffectAddStatusEffectOnSpawn"} to {character} because no status effect is set in data.");
            yield break;
        }

        //prepping random numbers

        int index = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        // The entry is picked with the battle RNG before the subtype check, so a roll is taken
        // even when that check fails; a count of zero or less still grants 1 stack.
        int stacks = statusEffects[index].count > 0 ? statusEffects[index].count : 1;
        
        // The timing waits, the status and the notification all depend on this subtype check.
        if (character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
        {
            // Fire
            yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);

            // If the character spawns cardless, we need to make sure that they get the effect on their cardless version
            var addStatusEffectParams = new CharacterState.AddStatusEffectParams()
            {
                overrideImmunity = overrideImmunity,
                sourceRelicState = _srcRelicState,
            };
            character.AddStatusEffect(statusEffects[index].statusId, stacks, addStatusEffectParams);
            
            NotifyRelicTriggered(relicManager, character);
            
            yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
        }
    }

    public bool ImpactsPyre() {
        // True only for a pyre subtype aimed at the Monsters team.
        return characterSubtype.IsPyre && targetTeam == Team.Type.Monsters;
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}


/// <summary>
/// Same filtering and firing as the class above, except that untouchable characters are not
/// filtered out early; they still get the timing waits and the notification but not the status.
/// </summary>
public sealed class RelicEffectAddStatusEffectOnSpawnCov10Hack : RelicEffectBase, IStatusEffectRelicEffect
{
    Team.Type targetTeam;
    StatusEffectStackData[] statusEffects;
    SubtypeData characterSubtype;
    SubtypeData[] excludeCharacterSubtypes;
    bool restrictToRoom;
    int restrictedRoomIndex;
    bool allowFromCard;
    bool onlyAllowedFromCard;
    public override bool CanShowNotifications => false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        targetTeam = relicEffectData.GetParamSourceTeam();
        statusEffects = relicEffectData.GetParamStatusEffects(); // get all buffs from data file
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
        excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
        restrictToRoom = relicEffectData.GetParamBool();
        restrictedRoomIndex = relicEffectData.GetParamInt();

        allowFromCard = relicEffectData.GetParamString() != "NoCard";
        onlyAllowedFromCard = relicEffectData.GetParamString() == "OnlyFromCard";

    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        bool overrideImmunity = characterSubtype.IsPyre;
        // A character counts as card-spawned when the card's spawn data is the same object as the
        // character's source data; cardless characters are reset to not card-spawned below.
        bool targetSpawnedFromCard = fromCard != null && fromCard.GetSpawnCharacterData() == character.GetSourceCharacterData();

        if (character.HasStatusEffect("cardless"))
        {
            targetSpawnedFromCard = false;
        }

        if (targetSpawnedFromCard && allowFromCard == false)
        {
            yield break;
        }

        if (targetSpawnedFromCard == false && onlyAllowedFromCard)
        {
            yield break;
        }

        // The team check is an exact match, and immunity is ignored when the subtype is pyre.
        if (character.GetTeamType() != targetTeam || (overrideImmunity == false && character.HasStatusEffect("immune")))
        {
            yield break;
        }

        foreach (SubtypeData exclude in excludeCharacterSubtypes)
        {
            if (character.GetHasSubtype(exclude))
            {
                yield break;
            }
        }

        if (restrictToRoom && restrictedRoomIndex != character.GetSpawnPoint().GetRoomOwner().GetRoomIndex())
        {
            yield break;
        }

        if (statusEffects.Length == 0)// since we have nothing to emit
        {
            Log.Error(LogGroups.Gameplay, $"Cannot run {"RelicEffectAddStatusEffectOnSpawn"} to {character} because no status effect is set in data.");
            yield break;
        }

        //prepping random numbers

        int index = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        // The entry is picked with the battle RNG before the subtype check; a count of zero or
        // less still grants 1 stack.
        int stacks = statusEffects[index].count > 0 ? statusEffects[index].count : 1;

        if (character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
        {
            // Fire
            yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);

            // If the character spawns cardless, we need to make sure that they get the effect on their cardless version
            var addStatusEffectParams = new CharacterState.AddStatusEffectParams()
            {
                overrideImmunity = overrideImmunity,
                sourceRelicState = _srcRelicState,
            };

            // Untouchable characters do not receive the status effect
            if (character.HasStatusEffect("untouchable") == false)
                character.AddStatusEffect(statusEffects[index].statusId, stacks, addStatusEffectParams);
            
            // This runs even when an untouchable character was skipped above.
            NotifyRelicTriggered(relicManager, character);
                
            yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
            }
    }

    public bool ImpactsPyre() {
        // True only for a pyre subtype aimed at the Monsters team.
        return characterSubtype.IsPyre && targetTeam == Team.Type.Monsters;
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}
