/*
 * Changes the selected room's capacity for the effect's target team. It first stops room scrolling
 * and selects the room. CanAdjustCapacity may fail, and then a localized error named after the
 * failure is shown instead. Scrolling is enabled again on both the error path and the success
 * path. Pyre rooms are rejected in TestEffect, and the effect is blocked in the engine room, in
 * preview and after the boss dies.
 */
using System.Collections;
using UnityEngine;
using LansaLix;
public sealed class CardEffectAdjustRoomCapacity : CardEffectBase {
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;
    public override bool CanPlayInEngineRoom => false;
    
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        return !cardEffectParams.roomManager.GetRoom(cardEffectParams.selectedRoom).GetIsPyreRoom();
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        RoomUI roomUIManager = cardEffectParams.roomManager.GetRoomUI();
        RoomState selectedRoom = cardEffectParams.roomManager.GetRoom(cardEffectParams.selectedRoom);
        Team.Type teamType = cardEffectState.GetTargetTeamType();
        int adjustAmount = cardEffectState.GetParamInt();
        // Scrolling stays disabled until one of the two exits below enables it again.
        roomUIManager.DisableScrolling();
        yield return roomUIManager.SetSelectedRoom(cardEffectParams.selectedRoom);
        SpawnPointGroup.CapacityAdjustmentError error;
        // adjustAmount is passed by ref, so the check can change the amount that AdjustCapacity
        // receives.
        if (!selectedRoom.CanAdjustCapacity(teamType, ref adjustAmount, out error)) {
            var notificationData = new PopupNotificationUI.NotificationData {
                text = string.Format("CardEffectAdjustRoomCapacity_{0}", error).Localize(),
                colorType = ColorDisplayData.ColorType.Negative,
                source = PopupNotificationUI.Source.Room
            };
            cardEffectParams.popupNotificationManager.ShowNotification(notificationData, selectedRoom);
            roomUIManager.EnableScrolling();
            yield break;
        }
        
        yield return selectedRoom.AdjustCapacity(cardEffectState.GetTargetTeamType(), adjustAmount, true);
        // After the change, it waits the trigger post-fire time from the active timing data before
        // scrolling is enabled again.
        yield return CoreUtil.WaitForSecondsOrBreak(cardEffectParams.saveManager.GetActiveTiming().CharacterTriggerPostFire);
        roomUIManager.EnableScrolling();
    }
}
