/*
 * On the first turn, before drawing, changes one room's monster capacity by the configured amount.
 * Scrolling stays disabled so the view remains on that room until the post-fire wait ends.
 */
using System.Collections;

public sealed class RelicEffectChangeSingleFloorCapacity : RelicEffectBase, IStartOfPlayerTurnBeforeDrawRelicEffect, ITurnTimingRelicEffect, IRelicEffect
{
	private int floorIndex;

	private int adjustAmount;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		// The room index comes from the float parameter, truncated toward zero, so 2.7 becomes 2.
		floorIndex = (int)relicEffectData.GetParamFloat();
		adjustAmount = relicEffectData.GetParamInt();
	}

	public override string GetActivatedDescription()
	{
		// Fills the first placeholder of the localized text with the adjustment amount.
		return string.Format(base.GetActivatedDescription(), adjustAmount);
	}

	private RoomState GetRoom(RelicEffectParams relicEffectParams)
	{
		return relicEffectParams.roomManager.GetRoom(floorIndex);
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		if (relicEffectParams.combatManager.GetTurnCount() == 1)
		{
			// Also fails when the index names no room.
			return GetRoom(relicEffectParams) != null;
		}
		return false;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		RoomState roomState = GetRoom(relicEffectParams);
		RoomUI roomUI = relicEffectParams.roomManager.GetRoomUI();
		roomUI.DisableScrolling();
		yield return roomUI.SetSelectedRoom(roomState.GetRoomIndex());
		yield return roomState.AdjustCapacity(Team.Type.Monsters, adjustAmount, showPipsEffect: true);
		NotifyRoomRelicTriggered(relicEffectParams);
		yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.saveManager.GetActiveTiming().CharacterTriggerPostFire);
		roomUI.EnableScrolling();
	}
}
