/*
 * Raises or lowers the maximum corruption of the selected room by the effect's integer parameter,
 * and TestEffect rejects the pyre room. Application locks scrolling, moves the room view to the
 * target, awaits the corruption change, then waits a timing delay before scrolling is re-enabled,
 * so the view stays fixed until the change has settled.
 */
using System.Collections;

public sealed class CardEffectAdjustRoomMaxCorruption : CardEffectBase
{
    public override bool CanPlayAfterBossDead => false;

    public override bool CanApplyInPreviewMode => false;

    public override bool CanPlayInEngineRoom => false;

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        var isSelectedRoomPyre = cardEffectParams.roomManager.GetRoom(cardEffectParams.selectedRoom).GetIsPyreRoom();

        return !isSelectedRoomPyre;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        var roomUI    = cardEffectParams.roomManager.GetRoomUI();
        var roomState = cardEffectParams.roomManager.GetRoom(cardEffectParams.selectedRoom);

        var targetTeam   = cardEffectState.GetTargetTeamType();
        var adjustAmount = cardEffectState.GetParamInt();

        roomUI.DisableScrolling();

        yield return roomUI.SetSelectedRoom(cardEffectParams.selectedRoom, fromPlayerInput: false);

        // Current corruption is passed through unchanged and only the maximum moves; e.g. a
        // maximum of 5 with a parameter of -2 requests a new maximum of 3.
        yield return roomState.AdjustCorruption(cardEffectParams.combatManager, cardEffectParams.relicManager, roomState.GetCurrentCorruption(), roomState.GetMaxCorruption() + adjustAmount);

        yield return CoreUtil.WaitForSecondsOrBreak(cardEffectParams.saveManager.GetActiveTiming().CharacterTriggerPostFire);

        roomUI.EnableScrolling();
    }
}
