/*
 * Spawns a set number of copies of each target unit into that unit's own slot. Each copy gets the
 * original's stats and one stack of "cardless". Setup reads the copy count from the effect's int
 * parameter. ApplyEffect counts the successful spawns and recenters the room's characters when
 * more than one appeared outside preview mode.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectCopyUnits : CardEffectBase
{
    private int numCopiesOfEachUnit;

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);
        this.numCopiesOfEachUnit = cardEffectState.GetParamInt();
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return cardEffectParams.targets.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int numSpawns = 0;
        foreach (CharacterState copyUnit in cardEffectParams.targets)
        {
            // Targets without a spawn point get no copies.
            SpawnPoint copyUnitsSlot = copyUnit.GetSpawnPoint(false);
            if (copyUnitsSlot != null)
            {
                for (int i = 0; i < this.numCopiesOfEachUnit; ++i)
                {
                    CharacterState newMonster = null;
                    // The callback stores the created unit in newMonster, which is read after the
                    // wait so that only spawns that actually produced a unit are counted.
                    yield return cardEffectParams.monsterManager.CreateMonsterState(copyUnit.GetSourceCharacterData(), copyUnit.GetSpawnerCard(), cardEffectParams.selectedRoom, delegate (CharacterState character)
                    {
                        newMonster = character;
                        if (newMonster != null)
                        {
                            CharacterHelper.CopyCharacterStats(newMonster, copyUnit);
                            newMonster.AddStatusEffect("cardless", 1);
                        }
                    }, SpawnMode.SelectedSlot, copyUnitsSlot, null, false, null, null, false);
                    if (newMonster != null)
                    {
                        ++numSpawns;
                    }
                }
            }
        }

        // With one spawn or none, the layout is left as it is.
        if (numSpawns > 1 && !cardEffectParams.saveManager.PreviewMode)
        {
            yield return cardEffectParams.roomManager.GetRoomUI().CenterCharacters(cardEffectParams.GetSelectedRoom(), false, false, false);
        }
    }
}
