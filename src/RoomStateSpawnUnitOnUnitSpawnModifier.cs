/*
 * Spawn modifier that reacts when a non-clone unit spawns and passes the optional subtype filter:
 * it creates a second monster from the same source data, spawner card and room at the same spawn
 * point. The copy is flagged as a clone through the creation callback, takes stats from the
 * original when both are alive, and gets one "cardless" stack.
 */
using LansaLix;
using System.Collections;

public sealed class RoomStateSpawnUnitOnUnitSpawnModifier : RoomStateModifierBase, IRoomStateSpawnModifier
{
    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);
    }

    public IEnumerator CharacterSpawned(CharacterState spawnedChar, MonsterManager monsterManager, HeroManager heroManager)
    {
        // When this modifier sees a copy spawn, this check returns early, so copies do not produce
        // further copies.
        if (spawnedChar.GetIsClone())
        {
            yield break;
        }

        SubtypeData subtype = GetParamSubtype();

        // A null or None subtype lets every spawned unit through.
        if (subtype == null || subtype.IsNone || spawnedChar.GetCharacterManager().DoesCharacterPassSubtypeCheck(spawnedChar, subtype))
        {
            SpawnPoint spawnPoint = spawnedChar.GetSpawnPoint(false);
            CharacterState newMonster = null;
            yield return monsterManager.CreateMonsterState(
                spawnedChar.GetSourceCharacterData(),
                spawnedChar.GetSpawnerCard(),
                spawnedChar.GetCurrentRoomIndex(),
                character =>
                {
                    // Assigned by the callback while CreateMonsterState runs, so it is read only
                    // after that yield returns; it stays null if no monster was created.
                    newMonster = character;
                },
                SpawnMode.SelectedSlot,
                spawnPoint,
                OnCharacterStateCreated);

            // Only continue if the new monster is alive
            if(newMonster != null && newMonster.IsAlive)
            {
                // Only copy stats if the incomming unit is alive
                if(spawnedChar.IsAlive)
                {
                    CharacterHelper.CopyCharacterStats(newMonster, spawnedChar);
                }
                
                // Give player & hero a visual cue that they're not dealing with a normal unit
                newMonster.AddStatusEffect("cardless", 1);
            }
        }
    }

    /// <summary>
    /// Passed to CreateMonsterState so the new character is marked as a clone.
    /// </summary>
    private void OnCharacterStateCreated(CharacterState charState)
    {
        charState.SetIsClone();
    }
}
