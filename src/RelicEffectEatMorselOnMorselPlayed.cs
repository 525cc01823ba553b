/*
 * Whenever a character is added, runs the combat manager's feeder rules for the room that
 * character is in, passing this relic's state. The effect also declares itself usable in preview
 * mode.
 */
using System.Collections;

public sealed class RelicEffectEatMorselOnMorselPlayed : RelicEffectBase
{
    public override bool CanApplyInPreviewMode
    {
        get
        {
            return true;
        }
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        // Uses the room the added character is in at the time of the call.
        RoomState roomState = roomManager.GetRoom(character.GetCurrentRoomIndex());
        yield return combatManager.DoFeederRules(combatManager.GetMonsterManager(), roomState, _srcRelicState);
    }
}
