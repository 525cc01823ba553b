/*
 * Spawn modifier that copies the data's status stacks during Initialize and adds each of them,
 * with its count, to a spawned unit that is alive.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RoomStateStatusEffectOnSpawnModifier : RoomStateModifierBase, IRoomStateSpawnModifier
{
    private List<StatusEffectStackData> statusEffects = new List<StatusEffectStackData>();

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        foreach (StatusEffectStackData paramStatusEffectStackData in roomModifierData.GetParamStatusEffects())
        {
            // Intentionally copy so the source data is left untouched
            StatusEffectStackData statusEffect = new StatusEffectStackData();
            statusEffect.statusId = paramStatusEffectStackData.statusId;
            statusEffect.count = paramStatusEffectStackData.count;

            statusEffects.Add(statusEffect);
        }
    }

    public IEnumerator CharacterSpawned(CharacterState spawnedChar, MonsterManager monsterManager, HeroManager heroManager)
    {
        if (!spawnedChar.IsAlive)
        {
            yield break;
        }

        // Stacks are added in list order; a status listed twice leads to two AddStatusEffect
        // calls.
        foreach (StatusEffectStackData statusEffect in statusEffects)
        {
            spawnedChar.AddStatusEffect(statusEffect.statusId, statusEffect.count);
        }

        yield break;
    }
}
