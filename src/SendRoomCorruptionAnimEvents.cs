/*
 * Finds the parent RoomCorruptionFX at start and passes each named animation event on to it.
 */
using UnityEngine;

public class SendRoomCorruptionAnimEvents : MonoBehaviour
{
	private RoomCorruptionFX _roomCorruptionFX;
	private void Start()
	{
		_roomCorruptionFX = GetComponentInParent<RoomCorruptionFX>();
	}

	public void OnAnimEvent(string eventName)
	{
		_roomCorruptionFX.OrNull()?.OnAnimEvent(eventName);
	}


}
