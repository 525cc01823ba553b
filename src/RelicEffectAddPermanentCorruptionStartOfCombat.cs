/*
 * At combat start, adds a configured amount to the permanent corruption of the room at a
 * configured floor index. The room is first selected in the room UI with scrolling locked. After
 * the permanent value changes, the room's current corruption is adjusted, the relic notifies, and
 * a timed wait runs before scrolling is unlocked again.
 */
using LansaLix.Logging;
using System.Collections;
using UnityEngine;

public sealed class RelicEffectAddPermanentCorruptionStartOfCombat : RelicEffectBase, IStartOfCombatRelicEffect
{
    int addPermanentAmount;
    int floorIndex;

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this.addPermanentAmount = relicEffectData.GetParamInt();
        // The floor index is stored as a float parameter and truncated toward zero, so 2.7 selects
        // floor 2.
        this.floorIndex = (int)relicEffectData.GetParamFloat();

        // A zero amount is only logged here; TestEffect and ApplyEffect both check for zero, so
        // the effect then never fires.
        if (this.addPermanentAmount == 0)
            Log.Error(LogGroups.Gameplay, "Corruption change from relic effect should be a non-zero value.");
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        return this.addPermanentAmount != 0;
    }

    RoomState GetRoom(RelicEffectParams relicEffectParams)
    {
        var roomState = relicEffectParams.roomManager.GetRoom(floorIndex);
        return roomState;
    }


    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        if (this.addPermanentAmount != 0)
        {
            RoomState roomState = GetRoom(relicEffectParams);

            RoomUI roomUI = relicEffectParams.roomManager.GetRoomUI();
            // Scrolling stays disabled from here until after the post-fire wait, so the player
            // cannot move away from the selected room during the change.
            roomUI.DisableScrolling();
            yield return roomUI.SetSelectedRoom(roomState.GetRoomIndex(), fromPlayerInput: false);
            
            int existingPermAmount = roomState.GetPermanentCorruption();
            roomState.SetPermanentCorruption(existingPermAmount + this.addPermanentAmount);
            // The current corruption passed is one above its present value, not the permanent
            // amount added; for example, current 3 is passed as 4, along with the room's max
            // corruption.
            yield return roomState.AdjustCorruption(relicEffectParams.combatManager, relicEffectParams.relicManager, roomState.GetCurrentCorruption() + 1, roomState.GetMaxCorruption());


            NotifyRoomRelicTriggered(relicEffectParams);
            
            // Waits for the active timing's CharacterTriggerPostFire duration, which the wait
            // helper can cut short.
            yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.saveManager.GetActiveTiming().CharacterTriggerPostFire);


            roomUI.EnableScrolling();
        }
    }
}
