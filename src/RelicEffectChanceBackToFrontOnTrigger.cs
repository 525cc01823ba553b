/*
 * After the hero group spawns, may swap the first and last movable heroes in room 0. It then
 * updates positions for both teams and waits the movement time.
 */
using System.Collections;

public sealed class RelicEffectChanceBackToFrontOnTrigger : RelicEffectBase, IPostHeroGroupSpawnRelicEffect, IRelicEffect
{
	private int percentChance;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		percentChance = relicEffectData.GetParamInt();
	}

	public bool TestPostHeroGroupSpawnEffect(RelicEffectParams relicEffectParams)
	{
		// A roll is always drawn, even at 100, and fewer than two movable heroes fails whatever
		// the roll.
		int roll = RandomManager.Range(0, 100, RngId.Battle);
		RoomState room = relicEffectParams.roomManager.GetRoom(0);
		System.Collections.Generic.List<CharacterState> list = new System.Collections.Generic.List<CharacterState>();
		room.AddMovableCharactersToList(list, Team.Type.Heroes);
		if (roll < percentChance)
		{
			return list.Count > 1;
		}
		return false;
	}

	public IEnumerator ApplyPostHeroGroupSpawnEffect(RelicEffectParams relicEffectParams)
	{
		RoomState room = relicEffectParams.roomManager.GetRoom(0);
		System.Collections.Generic.List<CharacterState> list = new System.Collections.Generic.List<CharacterState>();
		room.AddMovableCharactersToList(list, Team.Type.Heroes);
		// Heroes [A, B, C] become A at C's point and C at A's point, with B unchanged.
		CharacterState firstHero = list[0];
		CharacterState lastHero = list[list.Count - 1];
		SpawnPoint spawnPoint = firstHero.GetSpawnPoint();
		firstHero.SetSpawnPoint(lastHero.GetSpawnPoint());
		lastHero.SetSpawnPoint(spawnPoint);
		VfxAtLoc appliedVfx = _srcRelicEffectData.GetAppliedVfx();
		if (appliedVfx != null)
		{
			firstHero.GetCharacterUI().ShowEffectVFX(firstHero, appliedVfx);
			lastHero.GetCharacterUI().ShowEffectVFX(lastHero, appliedVfx);
		}
		room.UpdateSpawnPointPositions(Team.Type.Heroes | Team.Type.Monsters);
		// Credited to the hero that now holds the former first spawn point.
		NotifyRelicTriggered(relicEffectParams.relicManager, lastHero);
		yield return new UnityEngine.WaitForSeconds(relicEffectParams.saveManager.GetActiveTiming().MovementTime);
	}
}
