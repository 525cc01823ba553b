/*
 * At start of combat, random units are spawned into a configured room. A hero is drawn from a
 * character list and/or a monster from a card pool, depending on which team flags the effect data
 * sets. TestEffect validates the room index and stores it for ApplyEffect, so it must run first.
 * ApplyEffect selects the room, spawns the hero and then the monster, pausing after each
 * successful spawn and once more at the end. The monster goes into the front slot and receives the
 * cardless status.
 */
using LansaLix;
using System.Collections;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class RelicEffectSpawnRandomUnitStartOfCombat : RelicEffectBase, IStartOfCombatRelicEffect
{
    private int roomIndex;

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        // The room index is read and range-checked here. For example, with 3 rooms only indexes 0
        // to 2 pass. ApplyEffect reuses the stored value.
        roomIndex = _srcRelicEffectData.GetParamInt();
        if(roomIndex < 0 || roomIndex >= relicEffectParams.roomManager.GetNumRooms())
        {
            Log.Error(LogGroups.Gameplay, "Invalid room index for spawning units - " + _srcRelicData.GetName());
            return false;
        }
        
        return true;
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(roomIndex);

        // Heroes
        if(_srcRelicEffectData.GetParamSourceTeam().HasFlag(Team.Type.Heroes))
        {
            CharacterData hero = GetRandomCharacterFromParams();

            CharacterState characterState = null;
            // The spawn reports through a callback. If the callback receives null, characterState
            // stays null, which skips the position update, notification and delay.
            yield return relicEffectParams.heroManager.SpawnHeroInRoom(hero, roomIndex, null, (character) => 
            {
                if (character != null)
                {
                    characterState = character;
                }
            });

            if(characterState != null)
            {
                relicEffectParams.roomManager.GetRoom(roomIndex).UpdateSpawnPointPositions();
                characterState.ShowNotification(string.Empty, PopupNotificationUI.Source.General, _srcRelicState);

                yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.combatManager.ActiveTiming.RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay);
            }
        }

        // Monsters
        if(_srcRelicEffectData.GetParamSourceTeam().HasFlag(Team.Type.Monsters))
        {
            CharacterState characterState = null;
            CardData cardToSpawn = GetRandomCharacterCardFromCardPool();
            // A null from the card pool pick, for a non-spawner card, skips the monster spawn.
            if(cardToSpawn != null)
            {
                CharacterData spawnCharacterData = cardToSpawn.GetSpawnCharacterData();
                yield return relicEffectParams.monsterManager.CreateMonsterState(spawnCharacterData, null, roomIndex,
                    monsterState => { characterState = monsterState; }, SpawnMode.FrontSlot);
            }

            if(characterState != null)
            {
                // Only the monster receives cardless; the hero branch adds no status.
                characterState.AddStatusEffect("cardless", 1);
                characterState.ShowNotification(string.Empty, PopupNotificationUI.Source.General, _srcRelicState);
                
                yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.combatManager.ActiveTiming.RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay);
            }
        }

        // This final pause runs even when nothing was spawned.
        yield return CoreUtil.WaitForSecondsOrBreak(relicEffectParams.combatManager.ActiveTiming.RelicEffectPostUnitSpawnPause);
    }

    public override string GetActivatedDescription()
    {
        return string.Empty;
    }

    private CardData GetRandomCharacterCardFromCardPool()
    {
        CardPool cardPool = _srcRelicEffectData.GetParamCardPool();
        
        // Picks from the whole pool with RngId.Battle. A non-spawner pick is logged and returns
        // null rather than drawing again.
        int randomCardIndex = RandomManager.Range(0, cardPool.GetNumCards(), RngId.Battle);
        CardData cardData = cardPool.GetCardAtIndex(randomCardIndex);
        if(!cardData.IsSpawnerCard())
        {
            Log.Error(LogGroups.Gameplay, $"RelicEffectSpawnRandomUnitStartOfCombat - Trying to grab CharacterData for non-character card: {cardData}");
            return null;
        }
        return cardData;
    }

    private CharacterData GetRandomCharacterFromParams()
    {
        // Picks from the character list with RngId.Battle. The list is fetched once for its count
        // and again for the index.
        int rand = RandomManager.Range(0, _srcRelicEffectData.GetParamCharacters().Count, RngId.Battle);
        return _srcRelicEffectData.GetParamCharacters()[rand];
    }
}
