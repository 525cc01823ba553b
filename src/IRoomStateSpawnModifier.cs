/*
 * Room modifier that reacts to a spawned character and returns an IEnumerator.
 */
using UnityEngine;
using System.Collections;

public interface IRoomStateSpawnModifier : IRoomStateModifier
{
    IEnumerator CharacterSpawned(CharacterState spawnedChar, MonsterManager monsterManager, HeroManager heroManager);
}
