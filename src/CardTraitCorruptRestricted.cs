/*
 * Gates a card on the selected room's corruption and then spends it. The hand and play checks
 * share one test: the current corruption, plus 1 if this card also has the corrupt trait, must
 * reach the integer parameter. Before the card is played, the room's corruption drops by that
 * parameter, floored at 0.
 */
using System.Collections;
using LansaLix;
using UnityEngine;

public sealed class CardTraitCorruptRestricted : CardTraitState
{
	public override bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		return SharedCheckCorrupt(roomManager, out selectionError);
	}

	public override bool GetIsPlayableFromPlay(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		return SharedCheckCorrupt(roomManager, out selectionError);
	}

	public override IEnumerator OnPreCardPlayed(CardState cardState, CardManager cardManager, RoomManager roomManager, CombatManager combatManager, RelicManager relicManager)
	{
		RoomState selectedRoomState = roomManager.GetRoom(roomManager.GetSelectedRoom());
		// For example, corruption 5 with parameter 3 becomes 2, and corruption 1 becomes 0.
		int targetCorruption = Mathf.Max(0, selectedRoomState.GetCurrentCorruption() - GetParamInt());
		yield return selectedRoomState.AdjustCorruption(combatManager, relicManager, targetCorruption, selectedRoomState.GetMaxCorruption());
	}

	private bool SharedCheckCorrupt(RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		int extraCorruption = 0;
		// This counts the corruption the card's own corrupt trait will add: corruption 2 with
		// parameter 3 passes only when that trait is present.
		if (GetCard() != null && GetCard().HasTrait(typeof(CardTraitCorruptState)))
		{
			extraCorruption++;
		}
		int selectedRoom = roomManager.GetSelectedRoom();
		if (roomManager.GetRoom(selectedRoom).GetCurrentCorruption() + extraCorruption >= GetParamInt())
		{
			selectionError = CardSelectionBehaviour.SelectionError.None;
			return true;
		}
		selectionError = CardSelectionBehaviour.SelectionError.InsufficientCorruption;
		return false;
	}

	public override string GetCardText()
	{
		string text = "CardTraitCorruptRestricted_CardText".Localize();
		text = string.Format(text, GetParamInt());
		return "<b>" + $"{text}" + "</b>";
	}
}
