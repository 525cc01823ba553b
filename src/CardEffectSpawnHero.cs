/*
 * Spawns the effect's configured hero into the selected room, with no spawning character. It is
 * allowed only while that room has an empty hero point.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class CardEffectSpawnHero : CardEffectBase
{
	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		return cardEffectParams.GetSelectedRoom().GetFirstEmptyHeroPoint() != null;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		CharacterState spawner = null;
		yield return cardEffectParams.heroManager.SpawnHeroInRoom(cardEffectState.GetParamCharacterData(), cardEffectParams.selectedRoom, spawner);
	}
}
