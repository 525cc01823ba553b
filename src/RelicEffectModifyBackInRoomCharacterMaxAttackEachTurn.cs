/*
 * At end of turn, buffs the damage of one monster-team character in the room given by the params,
 * excluding the pyre heart. CollectTargets refills a shared list; TestEffect uses it to decide
 * whether to apply. ApplyEffect collects again, since the room can change between the two calls,
 * then buffs the last entry after selecting its room in the UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RelicEffectModifyBackInRoomCharacterMaxAttackEachTurn : RelicEffectBase, IEndOfTurnRelicEffect
{
    int attackAmount;

    public override bool CanApplyInPreviewMode { get { return true; } }

    /// <summary>
    /// This list is reused across calls; CollectTargets clears it first, so it holds only the most
    /// recent collection.
    /// </summary>
    List<CharacterState> roomCharacters = new List<CharacterState>();

    private void CollectTargets(EndOfTurnRelicEffectParams relicEffectParams)
    {
        roomCharacters.Clear();
        relicEffectParams.roomState.AddCharactersToList(roomCharacters, Team.Type.Monsters, false);
        // Walking backwards keeps RemoveAt from shifting entries that have not been visited yet,
        // so adjacent pyre hearts are both removed.
        for (int i = roomCharacters.Count - 1; i >= 0; i--)
        {
            if (roomCharacters[i].IsPyreHeart())
            {
                roomCharacters.RemoveAt(i);
            }
        }
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.attackAmount = relicEffectData.GetParamInt();
    }

    public bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams)
    {
        CollectTargets(relicEffectParams);
        return roomCharacters.Count > 0;
    }

    public IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams)
    {
        SaveManager saveManager = relicEffectParams.saveManager;
        RelicManager relicManager = relicEffectParams.relicManager;
        RoomManager roomManager = relicEffectParams.roomManager;
        CollectTargets(relicEffectParams);

        // The last collected character is the target; this step relies on TestEffect having found
        // at least one.
        CharacterState character = roomCharacters[roomCharacters.Count - 1];

        // The target's room is selected in the UI before the buff is applied.
        yield return roomManager.GetRoomUI().SetSelectedRoom(character.GetCurrentRoomIndex(), false);

        // The buff and notification sit between PreFire and PostFire timing yields.
        yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);
        character.BuffDamage(attackAmount, _srcRelicState, false);
        NotifyRelicTriggered(relicManager, character);
        yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
    }

    public override string GetActivatedDescription()
    {
        // The activated text is formatted with the attack amount.
        return string.Format(_srcRelicState.GetRelicActivatedKey().Localize(), attackAmount);
    }
}
