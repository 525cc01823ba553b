/*
 * Room display that sends a room's monster-team capacity to a RoomCapacityIndicator. It skips
 * rooms in preview mode and skips the update when the capacity info equals the cached copy.
 */
using LansaLix;
using UnityEngine;

public sealed class RoomCapacityUI : RoomUIDisplayBase
{
	[SerializeField] private RoomCapacityIndicator capacityIndicator;

	private CapacityInfo currentCapacityInfo;

	#region MonoBehaviour

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Stops the indicator's looping pip tweens along with the base teardown.
		KillPipsTween();
	}

	#endregion

	public void KillPipsTween()
	{
		capacityIndicator?.KillPipsTweens();
	}

	#region RoomUIDisplayBase

	private bool GetAndCompareCapacityInfo(RoomState room)
	{
		// Rooms in preview mode never change the indicator.
		if (room.PreviewMode)
		{
			return false;
		}

		// The new value is cached only when it differs, so an unchanged room causes no pip rebuild
		// or tween restart.
		var newCapacity = room.GetCapacityInfo(Team.Type.Monsters);
		//only need to replenish capacity indicators if the room capacity info has changed
		if (currentCapacityInfo.Equals(newCapacity) == false)
		{
			//cache currentCapacityInfo
			currentCapacityInfo = newCapacity;
			return true;
		}
		return false;
	}

	protected override void DoShowAnimate(RoomState room)
	{
		// The animated show does the same as the non-animated one.
		DoShowNonAnimate(room);
	}

	protected override void DoShowNonAnimate(RoomState room)
	{
		var shouldReplenish = GetAndCompareCapacityInfo(room);
		if (shouldReplenish)
		{
			capacityIndicator.SetCapacity(currentCapacityInfo);
		}
	}

	public RectTransform GetContentRectTransform()
	{
		return capacityIndicator.GetComponent<RectTransform>();
	}

	#endregion
}
