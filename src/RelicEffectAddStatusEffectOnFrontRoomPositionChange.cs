using LansaLix.Logging;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives a random configured status to a character of the target team whose spawn point is at index
/// 0 in its room. TestEffect holds all the conditions and ApplyEffect adds the status between
/// pre-fire and post-fire timing waits. OnCharacterAdded builds params from its arguments and runs
/// the same test-then-apply path when a character is added; the class also implements the
/// floor-rearrange interface and can run in preview mode.
/// </summary>
public sealed class RelicEffectAddStatusEffectOnFrontRoomPositionChange : RelicEffectBase, IStatusEffectRelicEffect, IFloorRearrangeRelicEffect
{
    Team.Type targetTeam;
    StatusEffectStackData[] statusEffects;
    public override bool CanApplyInPreviewMode => true;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        targetTeam = relicEffectData.GetParamSourceTeam();
        statusEffects = relicEffectData.GetParamStatusEffects();
    }

    public bool TestEffect(CharacterRelicEffectParams relicEffectParams)
    {
        CharacterState characterState = relicEffectParams.characterState;
        
        // Pyre hearts never qualify.
        if (characterState.IsPyreHeart())
            return false;

        // Exact equality, not a flag test, so a combined team value never matches a single-team
        // character.
        if (characterState.GetTeamType() != this.targetTeam)
        {
            return false;
        }

        if (characterState.HasStatusEffect("immune"))
        {
            return false;
        }

        // An empty list would leave nothing to pick, so it is rejected before ApplyEffect indexes
        // into it.
        if (statusEffects.Length == 0)// since we have nothing to emit
        {
            Log.Error(LogGroups.Gameplay, $"Cannot run {"RelicEffectAddStatusEffectOnSpawn"} to {characterState} because no status effect is set in data.");
            return false;
        }

        SpawnPoint spawnPoint = characterState.GetSpawnPoint();
        if (spawnPoint == null)
        {
            Log.Error(LogGroups.Gameplay, $"Unit {characterState} has no spawn point on spawn.");
            return false;
        }

        // Only the character at index 0 of its room qualifies.
        return spawnPoint.GetIndexInRoom() == 0;
    }

    public IEnumerator ApplyEffect(CharacterRelicEffectParams relicEffectParams)
    {
        CharacterState character = relicEffectParams.characterState;
        SaveManager saveManager = relicEffectParams.saveManager;
        RelicManager relicManager = relicEffectParams.relicManager;        

        //prepping random numbers

        int index = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        // The entry is picked once, before the timing waits, and its count falls back to 1 when it
        // is zero or less.
        int stacks = statusEffects[index].count > 0 ? statusEffects[index].count : 1;

        // Fire
        yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);

        var addStatusEffectParams = new CharacterState.AddStatusEffectParams()
        {
            sourceRelicState = _srcRelicState,
        };
        character.AddStatusEffect(statusEffects[index].statusId, stacks, addStatusEffectParams);

        // The relic notifies after the status is added and before the post-fire wait.
        NotifyRelicTriggered(relicManager, character);

        yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        // Only the managers listed are set; the remaining fields of RelicEffectParams keep their
        // defaults, and fromCard and cardManager go unused.
        CharacterRelicEffectParams characterEffectParams = new CharacterRelicEffectParams(new RelicEffectParams
        {
            relicManager = relicManager,
            saveManager = saveManager,
            playerManager = playerManager,
            roomManager = roomManager,
            combatManager = combatManager,
        })
        {
            characterState = character
        };

        if (this.TestEffect(characterEffectParams))
        {
            yield return this.ApplyEffect(characterEffectParams);
        }
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}
