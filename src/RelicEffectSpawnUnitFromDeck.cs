/*
 * At start of combat, a random non-champion unit card is taken from the draw pile and its
 * character is spawned into a configured room. TestEffect validates the room index, keeps the card
 * manager and gathers the candidate cards, returning false when there are none. ApplyEffect relies
 * on all three, so it must follow a passing test. The chosen card is made undrawable during the
 * spawn and raises room corruption if it has the corrupt trait. It is then discarded as played and
 * made drawable again.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

public sealed class RelicEffectSpawnUnitFromDeck : RelicEffectBase, IStartOfCombatRelicEffect
{
    private CardManager cardManager;
    private int roomIndex;
    
    /// <summary>
    /// Rebuilt on each TestEffect call; ApplyEffect picks from whatever the last test left.
    /// </summary>
    private List<CardState> toProcessCards = new List<CardState>();

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        roomIndex = _srcRelicEffectData.GetParamInt();
        if(roomIndex < 0 || roomIndex >= relicEffectParams.roomManager.GetNumRooms())
        {
            Log.Error(LogGroups.Gameplay, "Invalid room index for spawning units - " + _srcRelicData.GetName());
            return false;
        }

        cardManager = relicEffectParams.cardManager;
        toProcessCards.Clear();
        foreach (CardState drawPileCard in cardManager.GetDrawPile())
        {
            // Only spawner cards that are not champions qualify.
            if (drawPileCard.IsSpawnerCard() && !drawPileCard.IsChampionCard())
            {
                toProcessCards.Add(drawPileCard);
            }
        }

        if (toProcessCards.Count <= 0)
        {
            Log.Warning(LogGroups.Gameplay,"Could not find a unit card to spawn for blessing - " + _srcRelicData.GetName());
            return false;
        }
        return true;
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        yield return relicEffectParams.roomManager.GetRoomUI().SetSelectedRoom(roomIndex);

        // Spawn card from deck
        toProcessCards.Shuffle(RngId.CardDraw);
        // The candidates are shuffled with RngId.CardDraw and the first entry is taken.
        CardState cardState = toProcessCards[0];
        // The card is made undrawable before the spawn, and both exits below make it drawable
        // again.
        cardManager.SetCardIsDrawable(cardState, false);
        CharacterState characterState = null;
        // The monster spawns in the front slot, and the callback stores the new character.
        yield return relicEffectParams.monsterManager.CreateMonsterState(cardState.GetSpawnCharacterData(), cardState,
            roomIndex, spawnedCharacter => { characterState = spawnedCharacter; }, SpawnMode.FrontSlot);

        // If the spawn fails, the card is made drawable again.
        if (characterState == null) { cardManager.SetCardIsDrawable(cardState, true); yield break; }
        
        if (cardState.HasTrait(typeof(CardTraitCorruptState)))
        {
            RoomState room = relicEffectParams.roomManager.GetRoom(roomIndex);
            int corruptionToAdd = relicEffectParams.saveManager.GetNumCorruptionAddedPerTraitCorrupt();
            // The per-trait amount is added to the room's current corruption and the total is
            // passed along with the room's maximum. For example, a current value of 2 plus 3
            // requests 5.
            int corruption = room.GetCurrentCorruption() + corruptionToAdd;
            yield return room.AdjustCorruption(relicEffectParams.combatManager, relicEffectParams.relicManager, corruption, room.GetMaxCorruption());
        }
        
        characterState.ShowNotification(string.Empty, PopupNotificationUI.Source.General, _srcRelicState);
        // The card is discarded flagged as played, with the summoned character attached.
        yield return cardManager.DiscardCard(new CardManager.DiscardCardParams
        {
            discardCard = cardState,
            wasPlayed = true,
            characterSummoned = characterState,
        }, false);
        cardManager.SetCardIsDrawable(cardState, true);
    }
}
