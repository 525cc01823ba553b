/*
 * Tracks per-card and battle-wide statistics for the current deck and answers numeric queries
 * about them. Manager references arrive and leave through the provider callbacks, and most methods
 * null-check them before use. Before most reads and writes, UpdateDeckStats brings deckStats in
 * line with the card manager's cards, or with the saved deck when the card manager yields none.
 * Spawn, death and increment events feed the counters, and GetStatValue reads them, routing pile
 * and type queries to list filters, spawn and death queries to plain counters, and "Any" values to
 * a sum over every card. UpdateStatsForNextTurn and OnBattleEnd roll the turn and battle counters
 * over and dispatch onEndDurationSignal, while IncrementStat dispatches onIncrementedSignal after
 * each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

using LansaLix.Logging;

/// <summary>
/// Registers itself with DepInjector in Start and unregisters in OnDestroy, and receives its eight
/// manager references through the IClient callbacks.
/// </summary>
public sealed class CardStatistics : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Dispatched last in every IncrementStat call, after counters and traits are updated, with the
    /// card (which may be null) and the tracked value; OnDestroy removes all of its listeners.
    /// </summary>
    [field:NonSerialized] public Signal<CardState, TrackedValueType> onIncrementedSignal { get; } = new Signal<CardState, TrackedValueType>();
    /// <summary>
    /// At turn rollover this fires PreviousTurn and then ThisTurn; at battle end it also fires
    /// ThisBattle.
    /// </summary>
    [field:NonSerialized] public Signal<EntryDuration> onEndDurationSignal { get; } = new Signal<EntryDuration>();

    [Serializable]
    public enum EntryDuration
    {
        /// <summary>
        /// IncrementValue is only ever called here with ThisTurn and ThisBattle; PreviousTurn is
        /// only read, and TryApplyTrait skips traits set to it.
        /// </summary>
        ThisTurn,
        PreviousTurn,
        ThisBattle,
    }

    [Serializable]
    public enum TrackedValueType
    {
        /// <summary>
        /// Numbers are assigned explicitly and out of declaration order, so a new member needs an
        /// unused number, and changing an existing one changes which member a stored integer maps
        /// to.
        /// </summary>
        SubtypeInDeck = 0,
        SubtypeInDiscardPile = 20,
        SubtypeInExhaustPile = 21,
        SubtypeInDrawPile = 22,
        SubtypeInEatenPile = 26,
        TypeInDeck = 15,
        TypeInDiscardPile = 16, // This is grouped with CardTypes (anys are mapped) (Use CardTypeTarget)
        TypeInExhaustPile = 18,
        TypeInDrawPile = 19,
        TypeInEatenPile = 27,
        /// <summary>
        /// Reads the cost stored by UpdateCardPlayedCost plus relic and card modifiers;
        /// UnmodifiedPlayedCost reads the stored cost without modifiers.
        /// </summary>
        PlayedCost = 1,
        UnmodifiedPlayedCost = 24,
        HeroesKilled = 2,
        SpawnedMonsterDeaths = 3,
        TimesDiscarded = 4,
        TimesPlayed = 5,
        TimesDrawn = 6, 
        TimesExhausted = 7,
        /// <summary>
        /// Raised by the sacrificed character's attack damage instead of by 1, and credited to the
        /// attacking card.
        /// </summary>
        LastSacrificedMonsterStats = 8,
        /// <summary>
        /// Each Any value pairs with a per-card value through anyToCardTrackedValues and
        /// cardToAnyTrackedValues; GetStatValue answers it by summing the per-card value over the
        /// deck.
        /// </summary>
        AnyHeroKilled = 9,
        AnyMonsterDeath = 10,
        AnyMonsterSpawned = 23,
        AnyDiscarded = 11,
        AnyCardPlayed = 12,
        AnyCardDrawn = 13,
        AnyExhausted = 14,
        /// <summary>
        /// Reads the spawn count stored under room index 2.
        /// </summary>
        AnyMonsterSpawnedTopFloor = 32,
        MonsterSubtypePlayed = 25,
        StatusEffectCountInTargetRoom = 17,
        CorruptionInTargetRoom = 30,
        TurnCount = 31,
    }

    [Serializable]
    public enum CardTypeTarget
    {
        /// <summary>
        /// Any has no entry in cardTargetToType, so every lookup in that map must test for Any
        /// first.
        /// </summary>
        Any,
        Spell,
        Monster,
        Blight,
    }

    /// <summary>
    /// Bundles the parameters for GetStatValue; each tracked value reads only the fields it needs
    /// and ignores the rest.
    /// </summary>
    public struct StatValueData
    {
        public CardState                cardState;
        public TrackedValueType         trackedValue;
        public EntryDuration            entryDuration;
        public CardTypeTarget           cardTypeTarget;
        public SubtypeData              paramSubtype;
        public StatusEffectStackData[]  paramStatusEffects;
        /// <summary>
        /// Tested with HasFlag, so a value carrying both the Heroes and Monsters flags gathers
        /// characters from both teams.
        /// </summary>
        public Team.Type                paramTeamType;
        /// <summary>
        /// Only CorruptionInTargetRoom reads this.
        /// </summary>
        public bool                     forPreviewText;
    }

    // Interface methods

    public void NewProviderAvailable(IProvider newProvider)
    {
        // A field may still be null after this call, which is why most methods below check the
        // managers before use.
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref cardManager);
        DepInjector.MapProvider(newProvider, ref heroManager);
        DepInjector.MapProvider(newProvider, ref monsterManager);
        DepInjector.MapProvider(newProvider, ref roomManager);
        DepInjector.MapProvider(newProvider, ref relicManager);
        DepInjector.MapProvider(newProvider, ref playerManager);
        DepInjector.MapProvider(newProvider, ref combatManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {

    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        // Clears the same eight fields that NewProviderAvailable fills.
        DepInjector.UnmapProvider(removeProvider, ref saveManager);
        DepInjector.UnmapProvider(removeProvider, ref cardManager);
        DepInjector.UnmapProvider(removeProvider, ref heroManager);
        DepInjector.UnmapProvider(removeProvider, ref monsterManager);
        DepInjector.UnmapProvider(removeProvider, ref roomManager);
        DepInjector.UnmapProvider(removeProvider, ref relicManager);
        DepInjector.UnmapProvider(removeProvider, ref playerManager);
        DepInjector.UnmapProvider(removeProvider, ref combatManager);
    }

    // Public Methods
    public void ResetAllStats()
    {
        // Entries are reset in place rather than removed, so the set of tracked cards survives;
        // unlike OnBattleEnd, no end-duration signal is dispatched.
        foreach (KeyValuePair<CardState, CardStatsEntry> item in deckStats)
        {
            item.Value.Reset();
        }

        playedCardCostStats.Clear();
        cardsPlayedThisTurn.Clear();

        numMonstersDeadThisTurn = 0;
        numMonstersDeadThisBattle = 0;

        numMonsterSubtypesSpawnedThisTurn.Clear();
        numMonsterSubtypesSpawnedThisBattle.Clear();

        ResetSpawnDictionary(numMonstersSpawnedThisTurnPerFloor);
        ResetSpawnDictionary(numMonstersSpawnedThisBattlePerFloor);
    }

    private void UpdateDeckStats()
    {
        // Builds the current card set; the save manager's deck is used only when the card manager
        // is missing or returns no cards.
        addCardList.Clear();

        if (cardManager != null)
            addCardList.AddRange(cardManager.GetAllCards());

        if (addCardList.Count == 0 && saveManager != null)
            addCardList.AddRange(saveManager.GetDeckState());

        // New cards get a fresh entry and existing cards keep their counts. Example: deckStats
        // {A,B} with current cards {B,C} ends as {B,C}, with B unchanged and C new.
        foreach (CardState card in addCardList)
        {
            if (!deckStats.ContainsKey(card))
                deckStats.Add(card, new CardStatsEntry());
        }

        // Stale keys are collected first and removed in a second loop because a Dictionary cannot
        // be changed while it is enumerated; if both sources give nothing, every entry is removed.
        removeCardList.Clear();
        foreach (KeyValuePair<CardState, CardStatsEntry> keyVal in deckStats)
        {
            if (!addCardList.Contains(keyVal.Key))
                removeCardList.Add(keyVal.Key);
        }

        foreach (CardState card in removeCardList)
            deckStats.Remove(card);
    }

    /// <summary>
    /// Returns the shared cardsWithType buffer, which the next call to this method or to
    /// GetCardsWithType clears, so callers must read the result first; GetStatValue only reads
    /// Count.
    /// </summary>
    private List<CardState> GetCardsWithCharacterSubtype(SubtypeData subtype, CardTypeTarget targetType, RelicManager relicManager, TargetMode targetMode = TargetMode.Room)
    {
        cardsWithType.Clear();

        // Without a card manager the piles can't be inspected, so pile modes return an empty list,
        // while Room still counts whatever UpdateDeckStats loaded from the saved deck.
        if (cardManager == null && targetMode.TargetModeIsACardPile())
            return cardsWithType;

        UpdateDeckStats();

        foreach (CardState state in deckStats.Keys)
        {
            // Does the card's character spawned match the subtype we're looking for?
            if (!CheckSubtypeMatch(state, subtype, relicManager))
                continue;

            // are we supposed to count anywhere (Room), just in a certain pile, or on the target?
            switch (targetMode)
            {
                // Modes with no case here, such as Room, leave the switch and count every matching
                // card in the deck.
                case TargetMode.DrawPile:
                    if (!cardManager.GetDrawPile(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Discard:
                    if (!cardManager.GetDiscardPile(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Hand:
                    if (!cardManager.GetHand(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Exhaust:
                    if (!cardManager.GetExhaustedPile(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Eaten:
                    if (!cardManager.GetEatenPile(false).Contains(state))
                        continue;
                    break;
            }

            cardsWithType.Add(state);
        }

        return cardsWithType;
    }

    /// <summary>
    /// Same filtering as GetCardsWithCharacterSubtype, but it matches on card type and returns the
    /// same shared buffer.
    /// </summary>
    private List<CardState> GetCardsWithType(CardTypeTarget targetType, TargetMode targetMode = TargetMode.Room)
    {
        cardsWithType.Clear();

        // Pile modes return empty without a card manager; Room still counts the saved deck.
        if (cardManager == null && targetMode.TargetModeIsACardPile())
            return cardsWithType;

        UpdateDeckStats();

        foreach (CardState state in deckStats.Keys)
        {
            // Is the card the right type for what we're looking for?
            if (!CheckTypeMatch(state, targetType))
                continue;

            // are we supposed to count anywhere (Room), just in a certain pile, or on the target?
            switch (targetMode)
            {
                // Any mode without a case, such as Room, keeps every card whose type matches.
                case TargetMode.DrawPile:
                    if (!cardManager.GetDrawPile(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Discard:
                    if (!cardManager.GetDiscardPile(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Hand:
                    if (!cardManager.GetHand(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Exhaust:
                    if (!cardManager.GetExhaustedPile(false).Contains(state))
                        continue;
                    break;
                case TargetMode.Eaten:
                    if (!cardManager.GetEatenPile(false).Contains(state))
                        continue;
                    break;
            }

            cardsWithType.Add(state);
        }

        return cardsWithType;
    }

    /// <summary>
    /// Resyncs the deck, then answers through the switch. Cases that return answer directly. Cases
    /// that break, such as an unhandled duration or a missing manager, fall through to the Any sum
    /// and then to the card's own entry, and 0 is returned when neither applies.
    /// </summary>
    public int GetStatValue(StatValueData statValueData)
    {
        UpdateDeckStats();
        CardState            card               = statValueData.cardState;
        TrackedValueType     trackedValue       = statValueData.trackedValue;
        EntryDuration        entryDuration      = statValueData.entryDuration;
        CardTypeTarget       targetCardType     = statValueData.cardTypeTarget;
        SubtypeData          paramSubtype       = statValueData.paramSubtype;
        StatusEffectStackData[] paramStatusEffect = statValueData.paramStatusEffects;
        Team.Type            paramTeamType      = statValueData.paramTeamType;
        bool                 forPreviewText     = statValueData.forPreviewText;

        switch (trackedValue)
        {
            case TrackedValueType.SubtypeInDeck:
                return GetCardsWithCharacterSubtype(paramSubtype, targetCardType, relicManager).Count;
            case TrackedValueType.SubtypeInDiscardPile:
                return GetCardsWithCharacterSubtype(paramSubtype, targetCardType, relicManager, TargetMode.Discard).Count;
            case TrackedValueType.SubtypeInExhaustPile:
                return GetCardsWithCharacterSubtype(paramSubtype, targetCardType, relicManager, TargetMode.Exhaust).Count;
            case TrackedValueType.SubtypeInDrawPile:
                return GetCardsWithCharacterSubtype(paramSubtype, targetCardType, relicManager, TargetMode.DrawPile).Count;
            case TrackedValueType.SubtypeInEatenPile:
                return GetCardsWithCharacterSubtype(paramSubtype, targetCardType, relicManager, TargetMode.Eaten).Count;
            case TrackedValueType.TypeInDeck:
                return GetCardsWithType(targetCardType).Count;
            case TrackedValueType.TypeInDiscardPile:
                return GetCardsWithType(targetCardType, TargetMode.Discard).Count;
            case TrackedValueType.TypeInExhaustPile:
                return GetCardsWithType(targetCardType, TargetMode.Exhaust).Count;
            case TrackedValueType.TypeInDrawPile:
                return GetCardsWithType(targetCardType, TargetMode.DrawPile).Count;
            case TrackedValueType.TypeInEatenPile:
                return GetCardsWithType(targetCardType, TargetMode.Eaten).Count;
            case TrackedValueType.AnyMonsterSpawned:
                // Sums the spawn counts over every floor. PreviousTurn breaks, and because this
                // value has no Any mapping, it ends in the per-card lookup.
                if (entryDuration == EntryDuration.ThisTurn)
                    return GetSpawnDictionaryTotalSum(numMonstersSpawnedThisTurnPerFloor);
                else if (entryDuration == EntryDuration.ThisBattle)
                    return GetSpawnDictionaryTotalSum(numMonstersSpawnedThisBattlePerFloor);
                break;
            case TrackedValueType.AnyMonsterSpawnedTopFloor:
                // Example: spawns on rooms 0, 2 and 2 this turn give {0:1, 2:2}, so the result is
                // 2.
                if (entryDuration == EntryDuration.ThisTurn)
                    return GetSpawnDictionaryEntryOnFloor(numMonstersSpawnedThisTurnPerFloor, 2);
                else if (entryDuration == EntryDuration.ThisBattle)
                    return GetSpawnDictionaryEntryOnFloor(numMonstersSpawnedThisBattlePerFloor, 2);
                break;
            case TrackedValueType.MonsterSubtypePlayed:
                int stat = 0;
                // With this relic effect the subtype count is replaced by every monster spawned in
                // the period. Unlike CheckSubtypeMatch, champion subtypes are not excluded here.
                bool ignoreSubtype = relicManager?.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null;
                
                if (entryDuration == EntryDuration.ThisTurn)
                {
                    // TryGetValue leaves stat at 0 for an unseen subtype. PreviousTurn runs
                    // neither branch, so it returns 0.
                    numMonsterSubtypesSpawnedThisTurn.TryGetValue(paramSubtype, out stat);
                    stat = ignoreSubtype ? GetSpawnDictionaryTotalSum(numMonstersSpawnedThisTurnPerFloor) : stat;
                }
                else if (entryDuration == EntryDuration.ThisBattle)
                {
                    numMonsterSubtypesSpawnedThisBattle.TryGetValue(paramSubtype, out stat);
                    stat = ignoreSubtype ? GetSpawnDictionaryTotalSum(numMonstersSpawnedThisBattlePerFloor) : stat;
                }

                return stat;
            case TrackedValueType.AnyMonsterDeath:
                // These counters include monster deaths that no card is credited for. PreviousTurn
                // breaks and reaches GetTotalValue, which sums SpawnedMonsterDeaths over the
                // cards.
                if (entryDuration == EntryDuration.ThisTurn)
                    return numMonstersDeadThisTurn;
                else if (entryDuration == EntryDuration.ThisBattle)
                    return numMonstersDeadThisBattle;
                break;
            case TrackedValueType.PlayedCost:
                int cardCost;
                // Example: a stored cost of 2, a relic modifier of -3 and a card modifier of 0
                // give -1, which the clamp below turns into 0.
                if (playedCardCostStats.TryGetValue(card, out cardCost))
                {
                    // Like the energy branch below, this branch skips relicManager when it is null.
                    if (relicManager != null)
                        cardCost += relicManager.GetCardPlayedCostStatModifier();
                    cardCost += card.GetCardPlayedCostStatModifier();
                }
                else if (card.IsConsumeRemainingEnergyCostType() && GetIsInActiveBattle())
                {
                    if (playerManager != null)
                        cardCost = playerManager.GetEnergy();

                    if (relicManager != null)
                        cardCost += relicManager.GetCardPlayedCostStatModifier();

                    cardCost += card.GetCardPlayedCostStatModifier();
                }

                // Also covers a card with no stored cost that doesn't use remaining energy:
                // cardCost stays at the 0 set by the failed TryGetValue.
                cardCost = Mathf.Max(cardCost, 0);
                return cardCost;
            case TrackedValueType.UnmodifiedPlayedCost:
                int unmodifiedCost;
                // A stored cost is returned as stored, without the clamp applied below.
                if (playedCardCostStats.TryGetValue(card, out unmodifiedCost))
                    return unmodifiedCost;

                if (card.IsConsumeRemainingEnergyCostType() && GetIsInActiveBattle() && playerManager != null)
                    unmodifiedCost = playerManager.GetEnergy();

                unmodifiedCost = Mathf.Max(unmodifiedCost, 0);
                return unmodifiedCost;
            case TrackedValueType.StatusEffectCountInTargetRoom:
                // Sums stacks across every character of the chosen teams in the selected room and
                // every listed status, clamping each term at 0. Example: two monsters with 3 and 1
                // stacks of one listed status give 4, and a status listed twice is counted twice.
                if (paramStatusEffect != null && paramStatusEffect.Length > 0)
                {
                    int totalEffectsApplied = 0;
                    List<CharacterState> charactersInRoom = new List<CharacterState>();

                    if (paramTeamType.HasFlag(Team.Type.Heroes) && roomManager != null)
                        heroManager?.AddCharactersInRoomToList(charactersInRoom, roomManager.GetSelectedRoom());

                    if (paramTeamType.HasFlag(Team.Type.Monsters) && roomManager != null)
                        monsterManager?.AddCharactersInRoomToList(charactersInRoom, roomManager.GetSelectedRoom());

                    foreach (CharacterState character in charactersInRoom)
                    {
                        foreach (StatusEffectStackData statusEffectData in paramStatusEffect)
                        {
                            string statusEffectIdToCheck = statusEffectData.statusId;
                            totalEffectsApplied += Mathf.Max(0, character.GetStatusEffectStacks(statusEffectIdToCheck));
                        }
                    }
                    return totalEffectsApplied;
                }
                // After this error the case breaks, so the query falls through to the per-card
                // lookup.
                Log.Error(LogGroups.Gameplay, "Scaling by status effects can't scale if no status effects are specified in data.");
                break;
            case TrackedValueType.CorruptionInTargetRoom:
                if (roomManager != null)
                {
                    // Uses the room currently selected in the room manager.
                    int corruption = roomManager.GetRoom(roomManager.GetSelectedRoom()).GetCurrentCorruption();
                    if (forPreviewText)
                    {
                        // We want to display what the corruption will be after playing this card
                        if (card.HasTrait(typeof(CardTraitCorruptState)))
                        {
                            corruption++;
                        }
                    }
                    return corruption;
                }
                return 0;
            case TrackedValueType.TurnCount:
                // Without a combat manager this breaks and falls through, usually to 0.
                if (combatManager != null)
                    return combatManager.GetTurnCount();
                break;
        }

        // Reached for Any values with no case above, and for AnyMonsterDeath with PreviousTurn.
        if (anyToCardTrackedValues.ContainsKey(trackedValue))
            return GetTotalValue(paramSubtype, trackedValue, entryDuration, targetCardType);

        // The card must be in the resynced deck; otherwise the result is 0.
        if (card != null && deckStats.ContainsKey(card))
        {
            // Any is tested first because it has no key in cardTargetToType. A type mismatch only
            // logs, and the card's value is still returned.
            if (targetCardType != CardTypeTarget.Any && card.GetCardType() != cardTargetToType[targetCardType])
                Log.Error(LogGroups.Gameplay, $"Card <{card.GetTitle()}> should have Param Card Type set to [Any] or [{card.GetCardType()}] for non-global tracked value [{trackedValue}]!");

            return deckStats[card].GetValue(trackedValue, entryDuration);
        }

        return 0;
    }

    public bool GetIsInActiveBattle()
    {
        // True only when a save manager is present and its game sequence is InBattle.
        return saveManager != null && saveManager.GetGameSequence() == SaveData.GameSequence.InBattle;
    }

    public int GetRelicBattleCount(RelicState relicState)
    {
        return saveManager.GetRelicBattleCount(relicState);
    }

    public static bool GetTrackedValueIsValidOutsideBattle(TrackedValueType trackedValueType)
    {
        // Only the two whole-deck counts are meaningful outside a battle.
        return trackedValueType == TrackedValueType.SubtypeInDeck || trackedValueType == TrackedValueType.TypeInDeck;
    }

    public bool GetStatValueShouldDisplayOnCardNow(StatValueData statValueData)
    {
        // Deck counts can show at any time, while every other value shows only during an active
        // battle.
        if (GetTrackedValueIsValidOutsideBattle(statValueData.trackedValue))
            return true;

        return GetIsInActiveBattle();
    }

    public int GetNumCardsPlayedThisTurnOfType(CardType cardType)
    {
        // cardsPlayedThisTurn gains an entry for each TimesPlayed increment, so a card played
        // twice counts twice.
        int cardsTotal = 0;

        foreach (CardState cardState in cardsPlayedThisTurn)
        {
            if(cardState.GetCardType() == cardType)
            {
                cardsTotal++;
            }
        }

        return cardsTotal;
    }

    // Internal calls
    public void UpdateStatsForNextTurn()
    {
        // Each entry rolls its turn stats in CardStatsEntry, then the turn-level counters here are
        // cleared while the battle counters keep running.
        UpdateDeckStats();
        foreach (var keyVal in deckStats)
        {
            deckStats[keyVal.Key].UpdateTurnStats();
        }

        cardsPlayedThisTurn.Clear();
        ResetSpawnDictionary(numMonstersSpawnedThisTurnPerFloor);
        numMonstersDeadThisTurn = 0;
        numMonsterSubtypesSpawnedThisTurn.Clear();
        // Listeners receive PreviousTurn before ThisTurn.
        onEndDurationSignal.Dispatch(EntryDuration.PreviousTurn);
        onEndDurationSignal.Dispatch(EntryDuration.ThisTurn);
    }

    public void OnBattleEnd()
    {
        // Resets everything UpdateStatsForNextTurn does, plus the stored played costs and the
        // battle counters, and dispatches three signals in order.
        UpdateDeckStats();
        foreach (var deckKeyVal in deckStats)
        {
            deckStats[deckKeyVal.Key].UpdateBattleStats();
        }

        playedCardCostStats.Clear();

        cardsPlayedThisTurn.Clear();

        ResetSpawnDictionary(numMonstersSpawnedThisTurnPerFloor);
        ResetSpawnDictionary(numMonstersSpawnedThisBattlePerFloor);

        numMonstersDeadThisTurn = 0;
        numMonstersDeadThisBattle = 0;

        numMonsterSubtypesSpawnedThisTurn.Clear();
        numMonsterSubtypesSpawnedThisBattle.Clear();

        onEndDurationSignal.Dispatch(EntryDuration.PreviousTurn);
        onEndDurationSignal.Dispatch(EntryDuration.ThisTurn);
        onEndDurationSignal.Dispatch(EntryDuration.ThisBattle);
    }

    /// <summary>
    /// Raises the card's own counter for both ThisTurn and ThisBattle by additionalAmount, but only
    /// if the card is in the resynced deck. Scaling traits, the TimesPlayed list and the signal
    /// still run for a null card or a card outside the deck.
    /// </summary>
    public void IncrementStat(CardState cardState, TrackedValueType trackedValue, int additionalAmount = 1)
    {
        UpdateDeckStats();

        if (cardState != null)
        {
            if (deckStats.ContainsKey(cardState))
            {
                deckStats[cardState].IncrementValue(trackedValue, additionalAmount, EntryDuration.ThisTurn);
                deckStats[cardState].IncrementValue(trackedValue, additionalAmount, EntryDuration.ThisBattle);
            }
        }

        // Also raises the value's Any counterpart across the deck and refreshes the traits that
        // watch it.
        UpdateScalingTraits(cardState, trackedValue);
        if (trackedValue == TrackedValueType.TimesPlayed)
        {
            cardsPlayedThisTurn.Add(cardState);
        }

        onIncrementedSignal.Dispatch(cardState, trackedValue);
    }

    // ------------------------------------ EVENT HANDLING ------------------------------------

    public void OnCharacterAdded(CharacterState addedChar)
    {
        // Spawns are ignored in preview mode, and only monster-team characters that aren't the
        // pyre heart are counted.
        if (!saveManager.PreviewMode)
        {
            if (addedChar.GetTeamType() == Team.Type.Monsters && !addedChar.IsPyreHeart())
            {
                // The floor key is the room index of the room that owns the spawn point.
                int spawnFloor = addedChar.GetSpawnPoint(false).GetRoomOwner().GetRoomIndex();

                IncrementSpawnDictionaryEntry(numMonstersSpawnedThisTurnPerFloor, spawnFloor);
                IncrementSpawnDictionaryEntry(numMonstersSpawnedThisBattlePerFloor, spawnFloor);
                // Each subtype the character carries is counted, so a monster with two subtypes
                // raises both.
                IncrementSubtypeDictionaryEntry(addedChar.GetSubtypes(), numMonsterSubtypesSpawnedThisTurn);
                IncrementSubtypeDictionaryEntry(addedChar.GetSubtypes(), numMonsterSubtypesSpawnedThisBattle);
            }
        }
    }

    /// <summary>
    /// Clearing is enough because a floor missing from the dictionary reads as 0.
    /// </summary>
    private void ResetSpawnDictionary(Dictionary<int, int> spawnDictionary)
    {
        spawnDictionary.Clear();
    }

    /// <summary>
    /// Example: {0:1, 1:2, 2:2} sums to 5; an empty dictionary gives 0.
    /// </summary>
    private int GetSpawnDictionaryTotalSum(Dictionary<int, int> spawnDictionary)
    {
        int totalSum = 0;
        foreach (KeyValuePair<int, int> item in spawnDictionary)
            totalSum += item.Value;

        return totalSum;
    }

    private int GetSpawnDictionaryEntryOnFloor(Dictionary<int, int> spawnDictionary, int floor)
    {
        int spawnCount;
        if (spawnDictionary.TryGetValue(floor, out spawnCount))
            return spawnCount;

        return 0;
    }

    /// <summary>
    /// The first spawn on a floor inserts 1.
    /// </summary>
    private void IncrementSpawnDictionaryEntry(Dictionary<int, int> spawnDictionary, int floor)
    {
        if (spawnDictionary.ContainsKey(floor))
            spawnDictionary[floor]++;
        else
            spawnDictionary.Add(floor, 1);
    }

    private void ResetSubtypeDictionaryEntry(List<SubtypeData> subtypes, Dictionary<SubtypeData, int> dictionary)
    {
        foreach (var subtype in subtypes)
        {
            int count;
            if (dictionary.TryGetValue(subtype, out count))
                count = 0;
        }
    }

    /// <summary>
    /// A missing subtype is inserted at 0 and then incremented, so its first spawn leaves it at 1.
    /// </summary>
    private void IncrementSubtypeDictionaryEntry(List<SubtypeData> subtypes, Dictionary<SubtypeData, int> dictionary)
    {
        foreach (var subtype in subtypes)
        {
            if (!dictionary.ContainsKey(subtype))
                dictionary.Add(subtype, 0);

            dictionary[subtype]++;
        }
    }

    /// <summary>
    /// Runs as a coroutine but does all of its work synchronously before yield break; preview mode
    /// is ignored, and null params only log a warning.
    /// </summary>
    public IEnumerator OnCharacterDeath(CharacterDeathParams deathParams)
    {
        if (!saveManager.PreviewMode)
        {
            if (deathParams != null)
            {
                CharacterState deadCharacter = deathParams.deadCharacter;
                if (deadCharacter != null)
                {
                    // Monster deaths go to SpawnedMonsterDeaths; a dead character on any other
                    // team counts as HeroesKilled.
                    TrackedValueType valueForTeam = deadCharacter.GetTeamType() == Team.Type.Monsters ? TrackedValueType.SpawnedMonsterDeaths : TrackedValueType.HeroesKilled;
                    OnCharacterKilled(deadCharacter, deathParams.attackingCard, valueForTeam);

                    if (deadCharacter.IsSacrifice)
                    {
                        // A sacrifice is credited a second time, raising
                        // LastSacrificedMonsterStats by the dead character's attack damage.
                        OnCharacterSacrificed(deadCharacter, deathParams.attackingCard, TrackedValueType.LastSacrificedMonsterStats);
                    }
                }
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, "CardStatistics.OnCharacterDeath() received NULL death params!");
            }
        }
        yield break;
    }

    public void AddOnStatIncrementedSignal(Action<CardState, TrackedValueType> callback)
    {
        // Null callbacks are ignored.
        if (callback != null)
            onIncrementedSignal.AddListener(callback);
    }

    public void RemoveOnStatIncrementedSignal(Action<CardState, TrackedValueType> callback)
    {
        if (callback != null)
            onIncrementedSignal.RemoveListener(callback);
    }

    // ------------------------------------ Logic---- ------------------------------------
    public void UpdateCardPlayedCost(CardState cardState, int cost)
    {
        // Overwrites any earlier cost. The entry lasts until ClearCardPlayedCost, OnBattleEnd or
        // ResetAllStats.
        playedCardCostStats[cardState] = cost;
    }

    public void ClearCardPlayedCost(CardState cardState)
    {
        playedCardCostStats.Remove(cardState);
    }

    public CardTypeTarget ConvertCardTypeToCardTargetType(CardType cardType)
    {
        // Reverse lookup in cardTargetToType; a type with no mapping logs an error and yields Any.
        foreach (var keyVal in cardTargetToType)
        {
            if (keyVal.Value == cardType)
                return keyVal.Key;
        }

        Log.Error(LogGroups.Gameplay, $"CardStatistics: Failed to find matching CardTypeTarget for [{cardType}]");
        return CardTypeTarget.Any;
    }

    private bool IsCardTypeValid(CardState cardState, CardTypeTarget targetType)
    {
        // A null card fails even for Any, whereas CheckTypeMatch accepts Any without looking at
        // the card.
        return cardState != null && (targetType == CardTypeTarget.Any || (cardTargetToType.ContainsKey(targetType) && cardState.GetCardType() == cardTargetToType[targetType]));
    }

    /// <summary>
    /// Sums the per-card counterpart of an Any value over the deck. A null or IsNone subtype
    /// applies no subtype filter.
    /// </summary>
    private int GetTotalValue(SubtypeData subtype, TrackedValueType trackedValue, EntryDuration entryDuration, CardTypeTarget targetType)
    {
        UpdateDeckStats();
        bool ignoreSubtype = subtype == null || subtype.IsNone;

        if (!anyToCardTrackedValues.ContainsKey(trackedValue))
            return 0;

        TrackedValueType cardValue = anyToCardTrackedValues[trackedValue];
        int totalValue = 0;

        // Example: AnyCardPlayed for ThisTurn with target Spell, where spell A was played 2 times
        // and monster B once, gives 2.
        foreach (var keyVal in deckStats)
        {
            CardState card = keyVal.Key;
            if ((ignoreSubtype || CheckSubtypeMatch(card, subtype, relicManager)) && IsCardTypeValid(card, targetType))
                totalValue += deckStats[card].GetValue(cardValue, entryDuration);
        }

        return totalValue;
    }

    private void OnCharacterKilled(CharacterState deadCharacter, CardState attackingCard, TrackedValueType valueForTeam)
    {
        // Monster deaths are counted even when no card can be credited.
        if (deadCharacter.GetTeamType() == Team.Type.Monsters)
        {
            numMonstersDeadThisTurn++;
            numMonstersDeadThisBattle++;
        }

        // The attacking card is credited first, then the card that spawned the dead character;
        // with neither, only the global counters change.
        CardState cardThatCausedDeath = attackingCard ?? deadCharacter.GetSpawnerCard();
        if (cardThatCausedDeath == null)
            return;

        IncrementStat(cardThatCausedDeath, valueForTeam, 1);
    }

    private void OnCharacterSacrificed(CharacterState deadCharacter, CardState attackingCard, TrackedValueType valueForTeam)
    {
        // The increment is the dead character's attack damage. With a null attacking card,
        // IncrementStat skips the per-card counter but still updates traits and dispatches the
        // signal.
        int deadCharDamage = deadCharacter.GetAttackDamage();
        IncrementStat(attackingCard, valueForTeam, deadCharDamage);
    }

    /// <summary>
    /// Matches only cards that spawn a character; a null card or subtype never matches.
    /// </summary>
    private bool CheckSubtypeMatch(CardState card, SubtypeData subtype, RelicManager relicManager)
    {
        if (card != null && subtype != null)
        {
            CharacterData characterForSubtype = card.GetSpawnCharacterData();
            // This relic makes every non-champion subtype match any card that spawns a character.
            // Champion subtypes still need a real match. Without a relic manager no relic
            // applies.
            bool ignoreSubtype = relicManager?.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null && !subtype.IsChampion;
            if (characterForSubtype != null)
            {
                List<SubtypeData> cardSubtypes = characterForSubtype.GetSubtypes();
                // A null subtype list on the character counts as no match unless the relic
                // applies.
                if (ignoreSubtype || (cardSubtypes?.Contains(subtype) ?? false))
                    return true;
            }
        }

        return false;
    }

    private bool CheckTypeMatch(CardState card, CardTypeTarget cardTypeTarget)
    {
        if (cardTypeTarget == CardTypeTarget.Any)
            return true;

        // Any returns before the map lookup because it has no key there.
        return card != null && card.GetCardType() == cardTargetToType[cardTypeTarget];
    }

    /// <summary>
    /// Calls OnTraitUpdated on every trait of the card that watches this tracked value, is not set
    /// to PreviousTurn, and whose card type is Any or matches the card. The damage text is
    /// refreshed once if at least one trait was updated.
    /// </summary>
    private void TryApplyTrait(CardState cardState, TrackedValueType trackedValue)
    {
        if (cardState != null)
        {
            bool applied = false;
            foreach (CardTraitState trait in cardState.GetTraitStates())
            {
                bool durationIsRightForTrait = trait.GetParamEntryDuration() != EntryDuration.PreviousTurn;
                bool typeIsRightForTrait = (trait.GetParamCardType() == CardTypeTarget.Any) ||
                    cardTargetToType[trait.GetParamCardType()] == cardState.GetCardType();
                if (trait.GetParamTrackedValue() == trackedValue && durationIsRightForTrait && typeIsRightForTrait)
                {
                    trait.OnTraitUpdated(cardState, cardManager);
                    applied = true;
                }
            }

            if (applied)
                cardState.UpdateDamageText();
        }
    }

    /// <summary>
    /// The card's own traits are refreshed first. Values with no Any counterpart, such as
    /// PlayedCost, stop there.
    /// </summary>
    private void UpdateScalingTraits(CardState cardState, TrackedValueType trackedValue)
    {
        UpdateDeckStats();
        TryApplyTrait(cardState, trackedValue);

        TrackedValueType anyValue;
        // Past this point every card in the deck gets the Any counterpart raised by 1, whatever
        // additionalAmount was, and its traits watching that Any value refreshed.
        if (!cardToAnyTrackedValues.TryGetValue(trackedValue, out anyValue))
            return;

        if (cardState != null && deckStats.ContainsKey(cardState))
        {
            deckStats[cardState].IncrementValue(anyValue, 1, EntryDuration.ThisTurn);
            deckStats[cardState].IncrementValue(anyValue, 1, EntryDuration.ThisBattle);
        }

        foreach (var keyVal in deckStats)
        {
            CardState card = keyVal.Key;
            if (card != null)
            {
                if (deckStats.ContainsKey(card))
                {
                    deckStats[card].IncrementValue(anyValue, 1, EntryDuration.ThisTurn);
                    deckStats[card].IncrementValue(anyValue, 1, EntryDuration.ThisBattle);
                }

                TryApplyTrait(card, anyValue);
            }
        }
    }

    /// <summary>
    /// Maps a target to a CardType; Any is deliberately left out, so lookups must exclude it first.
    /// </summary>
    private Dictionary<CardTypeTarget, CardType> cardTargetToType = new Dictionary<CardTypeTarget, CardType>()
    {
        { CardTypeTarget.Monster, CardType.Monster },
        { CardTypeTarget.Spell, CardType.Spell },
        { CardTypeTarget.Blight, CardType.Blight },
    };

    // These tracked values are grouped together to track values of all the monster/hero deaths, discard, and card playes, etc.
    private Dictionary<TrackedValueType, TrackedValueType> anyToCardTrackedValues = new Dictionary<TrackedValueType, TrackedValueType>()
    {
        { TrackedValueType.AnyHeroKilled, TrackedValueType.HeroesKilled },
        { TrackedValueType.AnyMonsterDeath, TrackedValueType.SpawnedMonsterDeaths },
        { TrackedValueType.AnyDiscarded, TrackedValueType.TimesDiscarded },
        { TrackedValueType.AnyCardPlayed, TrackedValueType.TimesPlayed },
        { TrackedValueType.AnyCardDrawn, TrackedValueType.TimesDrawn },
        { TrackedValueType.AnyExhausted, TrackedValueType.TimesExhausted },
    };

    /// <summary>
    /// The exact inverse of anyToCardTrackedValues; a pair added to one map must be added to the
    /// other.
    /// </summary>
    private Dictionary<TrackedValueType, TrackedValueType> cardToAnyTrackedValues = new Dictionary<TrackedValueType, TrackedValueType>()
    {
        { TrackedValueType.HeroesKilled, TrackedValueType.AnyHeroKilled },
        { TrackedValueType.SpawnedMonsterDeaths, TrackedValueType.AnyMonsterDeath },
        { TrackedValueType.TimesDiscarded, TrackedValueType.AnyDiscarded },
        { TrackedValueType.TimesPlayed, TrackedValueType.AnyCardPlayed },
        { TrackedValueType.TimesDrawn, TrackedValueType.AnyCardDrawn },
        { TrackedValueType.TimesExhausted, TrackedValueType.AnyExhausted },
    };

    /// <summary>
    /// The cost recorded when a card is played; read by PlayedCost and UnmodifiedPlayedCost.
    /// </summary>
    private Dictionary<CardState, int> playedCardCostStats        = new Dictionary<CardState, int>();
    /// <summary>
    /// One entry per card currently in the deck, added and removed by UpdateDeckStats.
    /// </summary>
    private Dictionary<CardState, CardStatsEntry> deckStats       = new Dictionary<CardState, CardStatsEntry>();
    /// <summary>
    /// Holds one entry per TimesPlayed increment, so duplicates are expected; cleared each turn.
    /// </summary>
    private List<CardState> cardsPlayedThisTurn = new List<CardState>();
    /// <summary>
    /// Keyed by room index, holding the number of monsters spawned there.
    /// </summary>
    private Dictionary<int, int> numMonstersSpawnedThisTurnPerFloor  = new Dictionary<int, int>();
    private Dictionary<int, int> numMonstersSpawnedThisBattlePerFloor = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by subtype and counted per spawned monster; the relic effect in GetStatValue can
    /// override these counts.
    /// </summary>
    private Dictionary<SubtypeData, int> numMonsterSubtypesSpawnedThisTurn = new Dictionary<SubtypeData, int>();
    private Dictionary<SubtypeData, int> numMonsterSubtypesSpawnedThisBattle = new Dictionary<SubtypeData, int>();


    private int numMonstersDeadThisTurn = 0;
    private int numMonstersDeadThisBattle = 0;

    /// <summary>
    /// Scratch lists reused across calls; their contents are valid only until the next call that
    /// fills them.
    /// </summary>
    private List<CardState> cardsWithType = new List<CardState>(8);
    private List<CardState> addCardList = new List<CardState>();
    private List<CardState> removeCardList = new List<CardState>();

    private CardManager   cardManager;
    private HeroManager   heroManager;
    private MonsterManager monsterManager;
    private RoomManager   roomManager;
    private SaveManager   saveManager;
    private RelicManager  relicManager;
    private PlayerManager playerManager;
    private CombatManager combatManager;

    /// <summary>
    /// Registers this object with DepInjector.
    /// </summary>
    private void Start()
    {
        AppManager.LogManagerStartBegin(this.GetType());
        DepInjector.AddProvider(this);
        AppManager.LogManagerStartEnd(this.GetType());
    }

    private void OnDestroy()
    {
        // Listeners are dropped before the object is unregistered with DepInjector.
        onIncrementedSignal.RemoveAllListeners();
        DepInjector.RemoveProvider(this);
    }
}
