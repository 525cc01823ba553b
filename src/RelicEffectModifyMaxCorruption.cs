/*
 * At the start of combat, raises or lowers the maximum corruption of every room by the integer
 * read in Initialize, and keeps each room's current corruption as it is. A zero value logs an
 * error during setup, makes TestEffect return false, and makes ApplyEffect end at once.
 */
using System.Collections;
using LansaLix.Logging;

public sealed class RelicEffectModifyMaxCorruption : RelicEffectBase, IStartOfCombatRelicEffect
{
	private int corruptionChange;

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		corruptionChange = relicEffectData.GetParamInt();
		if (corruptionChange == 0)
		{
			Log.Error(LogGroups.Gameplay, "Corruption change from relic effect should be a non-zero value.");
		}
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		return corruptionChange != 0;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		if (corruptionChange == 0)
		{
			yield break;
		}
		int numRooms = relicEffectParams.roomManager.GetNumRooms();
		for (int roomIndex = 0; roomIndex < numRooms; roomIndex++)
		{
			RoomState room = relicEffectParams.roomManager.GetRoom(roomIndex);
			// A room with a maximum of 5 and a change of -2 is given a maximum of 3.
			int maxCorruption = room.GetMaxCorruption() + corruptionChange;
			yield return room.AdjustCorruption(relicEffectParams.combatManager, relicEffectParams.relicManager, room.GetCurrentCorruption(), maxCorruption);
		}
	}
}
