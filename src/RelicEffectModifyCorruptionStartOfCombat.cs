/*
 * Once after the opening draw, shifts every room's corruption by a fixed amount. Rooms are handled
 * in index order, and each adjustment finishes before the next begins. A zero value logs an error
 * and makes TestEffect fail. ApplyEffect checks the value again, so it does nothing if called with
 * zero.
 */
using System.Collections;

public sealed class RelicEffectModifyCorruptionStartOfCombat : RelicEffectBase, IPostOpeningDrawRelicEffect, IRelicEffect
{
	private int corruptionChange;

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		corruptionChange = relicEffectData.GetParamInt();
		if (corruptionChange == 0)
		{
			LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Corruption change from relic effect should be a non-zero value.");
		}
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		return corruptionChange != 0;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		if (corruptionChange != 0)
		{
			int numRooms = relicEffectParams.roomManager.GetNumRooms();
			for (int i = 0; i < numRooms; i++)
			{
				RoomState room = relicEffectParams.roomManager.GetRoom(i);
				// For example, corruption 2 with corruptionChange 1 asks for 3, passed together
				// with that room's max.
				int newCorruption = room.GetCurrentCorruption() + corruptionChange;
				yield return room.AdjustCorruption(relicEffectParams.combatManager, relicEffectParams.relicManager, newCorruption, room.GetMaxCorruption());
			}
		}
	}
}
