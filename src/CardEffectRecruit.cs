/*
 * Spawns one monster into the selected room and, outside preview mode, re-centres that room's
 * characters. The monster is picked at random from the effect's character pool. TestEffect lets
 * the card apply only while the room still has an empty monster spawn point.
 */
using System.Collections;

public sealed class CardEffectRecruit : CardEffectBase
{
    public override bool CanApplyInPreviewMode
    {
        get
        {
            return false;
        }
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        RoomState selectedRoom = cardEffectParams.GetSelectedRoom();
        // The pick draws from the Battle random stream, so it follows the same sequence as other
        // battle randomness.
        CharacterData characterData = cardEffectState.GetParamCharacterDataPool().RandomElement(RngId.Battle);
        CharacterState newMonster = null;

        // The coroutine waits for the spawn to finish. The callback receives the created
        // character.
        yield return cardEffectParams.monsterManager.CreateMonsterState(characterData, null, cardEffectParams.selectedRoom, new System.Action<CharacterState>(delegate (CharacterState character)
        {
            newMonster = character;
        }), SpawnMode.SelectedSlot, selectedRoom.GetMonsterPoint(0), null, true, null, null, false);

        // Re-centring is purely visual, so it is skipped when the play is only being previewed.
        if (!cardEffectParams.saveManager.PreviewMode)
        {
            yield return cardEffectParams.roomManager.GetRoomUI().CenterCharacters(selectedRoom, true, false, true);
        }
    }

    public override bool TestEffect(CardEffectState cardEffectState, 
                                    CardEffectParams cardEffectParams)
    {
        RoomState cardRoom = cardEffectParams.GetSelectedRoom();

        // An empty spawn point is the only requirement checked here, so a full room makes the card
        // unplayable.
        if (cardRoom.GetFirstEmptyMonsterPoint() == null)
        {
            return false;
        }

        return true;
    }
}
