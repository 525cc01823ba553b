/*
 * Before the card is played, raises the selected room's corruption by the amount the save manager
 * gives for each corrupt trait, passing the room's maximum to AdjustCorruption. The card text
 * comes from the trait's localized key.
 */
using System.Collections;
using LansaLix;

public sealed class CardTraitCorruptState : CardTraitState
{
	public override IEnumerator OnPreCardPlayed(CardState cardState, CardManager cardManager, RoomManager roomManager, CombatManager combatManager, RelicManager relicManager)
	{
		RoomState selectedRoomState = roomManager.GetRoom(roomManager.GetSelectedRoom());
		int numCardsThatCorrupt = combatManager.GetSaveManager().GetNumCorruptionAddedPerTraitCorrupt();
		int targetCorruption = selectedRoomState.GetCurrentCorruption() + numCardsThatCorrupt;
		yield return selectedRoomState.AdjustCorruption(combatManager, relicManager, targetCorruption, selectedRoomState.GetMaxCorruption());
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitCorruptState_CardText");
	}
}
