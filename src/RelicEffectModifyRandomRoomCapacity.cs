/*
 * On the first turn only, before the draw, picks a room with the battle RNG and changes its
 * monster capacity by the integer read in Initialize. Room scrolling is turned off while the room
 * is selected and changed, and turned back on after the post-fire wait. The activated text is the
 * base description with that amount filled in.
 */
using System.Collections;

public sealed class RelicEffectModifyRandomRoomCapacity : RelicEffectBase, IStartOfPlayerTurnBeforeDrawRelicEffect
{
	private int adjustAmount;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		adjustAmount = relicEffectData.GetParamInt();
	}
	public override string GetActivatedDescription()
	{
		return string.Format(base.GetActivatedDescription(), adjustAmount);
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		return relicEffectParams.combatManager.GetTurnCount() == 1;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		// The room index is drawn by RandomManager.Range between 0 and the room count minus one.
		int randomRoom = RandomManager.Range(0, relicEffectParams.roomManager.GetNumRooms() - 1, RngId.Battle);
		RoomUI roomUI = relicEffectParams.roomManager.GetRoomUI();
		roomUI.DisableScrolling();
		yield return roomUI.SetSelectedRoom(randomRoom);
		yield return relicEffectParams.roomManager.GetRoom(randomRoom).AdjustCapacity(Team.Type.Monsters, adjustAmount, showPipsEffect: false);
		NotifyRoomRelicTriggered(relicEffectParams);
		yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.saveManager.GetActiveTiming().CharacterTriggerPostFire);
		roomUI.EnableScrolling();
	}
}
