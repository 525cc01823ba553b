/*
 * Multiplies the selected room's current corruption by the int param. It passes the product and
 * the room's max corruption to AdjustCorruption; for example, 4 corruption with a param of 2
 * requests 8. Nothing happens when there is no selected room, and TestEffect always passes.
 */
using System.Collections;
using UnityEngine;

public sealed class CardEffectMultiplyCorruption : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        RoomState selectedRoom = GetSelectedRoom(cardEffectParams);
        if (selectedRoom != null)
        {
            int targetCorruption = 0;
            int multiplier = cardEffectState.GetParamInt();
            targetCorruption = selectedRoom.GetCurrentCorruption() * multiplier;
            yield return selectedRoom.AdjustCorruption(cardEffectParams.combatManager, cardEffectParams.relicManager, targetCorruption,
                selectedRoom.GetMaxCorruption());
        }
    }
}
