/*
 * Raises or lowers corruption in the room from GetSelectedRoom. The bool parameter selects adding
 * or removing, and the int parameter is the amount. A negative amount means fill to max when
 * adding, or clear to zero when removing. Pyre rooms are never valid.
 */
using System.Collections;
using UnityEngine;

public sealed class CardEffectAdjustCorruption : CardEffectBase {    
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        RoomState selectedRoom = GetSelectedRoom(cardEffectParams);
        if (selectedRoom != null) {
            if (selectedRoom.GetIsPyreRoom()) {
                return false;
            }
            
            // Adding is always allowed; removing needs the room to hold at least the requested
            // amount, and a negative amount always passes this check.
            return cardEffectState.GetParamBool() || selectedRoom.GetCurrentCorruption() >= cardEffectState.GetParamInt();
        }
        return false;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        RoomState selectedRoom = GetSelectedRoom(cardEffectParams);
        bool add = cardEffectState.GetParamBool();
        if (selectedRoom != null) {
            int newValue = 0;
            int adjustment = cardEffectState.GetParamInt();
            if (add) {
                if (adjustment < 0) {
                    // Example: with current 3 and max 10, a negative amount adds 7 and lands at
                    // 10; the Max keeps an over-full room from going down.
                    adjustment = Mathf.Max(0, selectedRoom.GetMaxCorruption() - selectedRoom.GetCurrentCorruption());
                }
                newValue = selectedRoom.GetCurrentCorruption() + adjustment;
            } else {
                if (adjustment < 0) {
                    // The whole current value is removed, so the result is 0.
                    adjustment = selectedRoom.GetCurrentCorruption();
                }
                newValue = selectedRoom.GetCurrentCorruption() - adjustment;
            }

            yield return selectedRoom.AdjustCorruption(cardEffectParams.combatManager, cardEffectParams.relicManager, newValue, selectedRoom.GetMaxCorruption());
        }
    }
}
