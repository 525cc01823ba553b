/*
 * Adds the effect's integer parameter to the selected room's permanent corruption, then raises the
 * room's current corruption by the same amount through the room's own adjustment routine.
 * TestEffect always returns true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

  public sealed class CardEffectAddPermanentCorruption : CardEffectBase
  {
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
  {
    return true;
  }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
  {
    // With no selected room the coroutine ends without doing anything.
    RoomState roomState = GetSelectedRoom(cardEffectParams);
    if ((UnityEngine.Object) roomState != (UnityEngine.Object) null)
    {
      int paramInt = cardEffectState.GetParamInt();
      int permanentCorruption = roomState.GetPermanentCorruption();
      roomState.SetPermanentCorruption(permanentCorruption + paramInt);
      // The new current value comes from the room's current corruption, not the permanent one. For
      // example, current 2 plus parameter 3 gives 5, which is passed with the room's maximum.
      int newValue = roomState.GetCurrentCorruption() + paramInt;
      int maxCorruption = roomState.GetMaxCorruption();
      yield return roomState.AdjustCorruption(cardEffectParams.combatManager, cardEffectParams.relicManager, newValue, maxCorruption);
    }
  }
}
