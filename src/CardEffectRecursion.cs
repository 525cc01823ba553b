/*
 * Brings cards back from a pile (draw, discard, exhaust or eaten) into the hand, into the deck or,
 * for monster cards, straight into a room. TestEffect stores the selection mode in a field that
 * CanApplyInPreviewMode and ApplyEffect read later, so TestEffect must run before either of them.
 * ApplyEffect checks a battle statistic from GetNumCardTargets and then hands off to one handler
 * per mode. The choose modes take a lone match directly or open the deck screen, while the random
 * modes work on a shuffled list from PickRandomCards. Most handlers restore the card from its pile
 * and pass it through ApplyCardUpgrade before moving it.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

public sealed class CardEffectRecursion : CardEffectBase, ICardTargetingCardEffect, ICardEffectStatuslessTooltip
{
    /// <summary>
    /// Written only by TestEffect. Until TestEffect has run it holds the enum's default value,
    /// which both the preview check and the ApplyEffect switch would then use.
    /// </summary>
    private CardEffectData.CardSelectionMode cardSelectionMode;

    public override bool CanPlayAfterBossDead
    {
        get
        {
            return false;
        }
    }

    public override bool CanApplyInPreviewMode
    {
        get
        {
            // Only the RandomToRoom mode may run during a preview. Every other mode, including
            // RandomToRoomUntilCapacityFull, is skipped while previewing.
            return cardSelectionMode == CardEffectData.CardSelectionMode.RandomToRoom;
        }
    }

    /// <summary>
    /// Counts how many matching cards this battle's statistics record in the pile named by the
    /// target mode. ApplyEffect does nothing but report an error when this count is zero.
    /// </summary>
    public int GetNumCardTargets(CardState cardState, CardEffectState cardEffectState, CardStatistics cardStatistics)
    {
        SubtypeData targetCharacterSubtype = cardEffectState.GetTargetCharacterSubtype();
        bool hasCharacterSubtype = targetCharacterSubtype != null && !targetCharacterSubtype.IsNone;
        // Target modes not listed in the switch fall back to this whole-deck count.
        CardStatistics.TrackedValueType trackedValueType = CardStatistics.TrackedValueType.TypeInDeck;

        switch (cardEffectState.GetTargetMode())
        {
            case TargetMode.DrawPile:
                // The subtype variant is used only when a real subtype is set. For example,
                // DrawPile with no subtype reads TypeInDrawPile.
                trackedValueType = hasCharacterSubtype ? CardStatistics.TrackedValueType.SubtypeInDrawPile : CardStatistics.TrackedValueType.TypeInDrawPile;
                break;

            case TargetMode.Discard:
                trackedValueType = hasCharacterSubtype ? CardStatistics.TrackedValueType.SubtypeInDiscardPile : CardStatistics.TrackedValueType.TypeInDiscardPile;
                break;

            case TargetMode.Exhaust:
                trackedValueType = hasCharacterSubtype ? CardStatistics.TrackedValueType.SubtypeInExhaustPile : CardStatistics.TrackedValueType.TypeInExhaustPile;
                break;

            case TargetMode.Eaten:
                trackedValueType = hasCharacterSubtype ? CardStatistics.TrackedValueType.SubtypeInEatenPile : CardStatistics.TrackedValueType.TypeInEatenPile;
                break;
        }
        var statData = new CardStatistics.StatValueData()
        {
            cardState = cardState,
            trackedValue = trackedValueType,
            entryDuration = CardStatistics.EntryDuration.ThisBattle,
            cardTypeTarget = cardStatistics.ConvertCardTypeToCardTargetType(cardEffectState.GetTargetCardType()),
            paramSubtype = cardEffectState.GetTargetCharacterSubtype(),
        };

        return cardStatistics.GetStatValue(statData);
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Room-spawning modes cannot target the pyre room, so they fail here before the selection
        // mode is recorded.
        if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.RandomToRoom ||
            cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.RandomToRoomUntilCapacityFull)
        {
            RoomState selectedRoom = CardEffectBase.GetSelectedRoom(cardEffectParams);
            if (selectedRoom != null && selectedRoom.GetIsPyreRoom())
            {
                return false;
            }
        }

        // Recorded before the base test runs, so it is set even when the base test returns false.
        cardSelectionMode = cardEffectState.GetTargetCardSelectionMode();
        return base.TestEffect(cardEffectState, cardEffectParams);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // An empty target list, or a zero statistic count, falls through to the no-cards error
        // below.
        if (cardEffectParams.targetCards.Count > 0)
        {
            int numCardTargets = GetNumCardTargets(cardEffectParams.playedCard, cardEffectState, cardEffectParams.cardManager.GetCardStatistics());
            if (numCardTargets > 0)
            {
                switch (cardSelectionMode)
                {
                    case CardEffectData.CardSelectionMode.ChooseToHand:
                    case CardEffectData.CardSelectionMode.ChooseToDeck:
                        {
                            CardState singleCardTarget = CheckForSingleCardTarget(cardEffectState, cardEffectParams);
                            if (singleCardTarget != null)
                            {
                                // If there's only one card, don't bother showing the UI and just add the card immediately
                                yield return HandleSingleCard(singleCardTarget, cardEffectState, cardEffectParams);
                            }
                            else
                            {
                                yield return HandleChooseCard(cardEffectState, cardEffectParams);
                            }
                            break;
                        }

                    case CardEffectData.CardSelectionMode.RandomToHand:
                    case CardEffectData.CardSelectionMode.RandomToDeck:
                        {
                            yield return HandleRandomCard(cardEffectState, cardEffectParams);
                            break;
                        }

                    case CardEffectData.CardSelectionMode.RandomToRoom:
                        {
                            yield return HandleRandomToRoom(cardEffectState, cardEffectParams);
                            break;
                        }                        

                    case CardEffectData.CardSelectionMode.RandomToRoomUntilCapacityFull:
                        {
                            yield return HandleRandomToRoomUntilCapacityFull(cardEffectState, cardEffectParams);
                            break;
                        }


                    case CardEffectData.CardSelectionMode.RandomToHandWithUpgrades:
                        {
                            yield return HandleRandomCardWithUpgrades(cardEffectState, cardEffectParams);
                            break;
                        }
                }
                // Ends the coroutine after any handler, including a mode with no case, so the
                // error message is shown only when there were no targets.
                yield break;
            }
        }

        // The error message is a UI message, so it is suppressed during preview.
        if (!cardEffectParams.saveManager.PreviewMode)
        {
            cardEffectParams.cardManager.ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.NoCardsDrawn);
        }
    }

    /// <summary>
    /// Returns the only card in targetCards whose type matches the target type. It returns null
    /// both when none match and when two or more match, and both cases open the choice screen
    /// instead.
    /// </summary>
    private CardState CheckForSingleCardTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Pick the target card to add. If there's more than one, return null.
        CardState targetCard = null;
        foreach (CardState cardState in cardEffectParams.targetCards)
        {
            if (cardState.GetCardType() == cardEffectState.GetTargetCardType())
            {
                // Actually, found more than one, so bail out and return null.
                if (targetCard != null)
                {
                    return null;
                }
                else
                {
                    targetCard = cardState;
                }
            }
        }
        return targetCard;
    }

    private IEnumerator HandleSingleCard(CardState targetCard, CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Guards against a null card or a non-choose mode: it logs the target count and mode and
        // adds nothing.
        if (targetCard == null || (cardEffectState.GetTargetCardSelectionMode() != CardEffectData.CardSelectionMode.ChooseToHand && 
            cardEffectState.GetTargetCardSelectionMode() != CardEffectData.CardSelectionMode.ChooseToDeck))
        {
            Log.Warning(LogGroups.Gameplay, $"HandleSingleCard called with invalid arguments - targetCards count: {cardEffectParams.targetCards.Count}, selection mode: {cardEffectState.GetTargetCardSelectionMode()}");
            yield break;
        }

		// The card is restored from its pile and upgraded before it moves, so it arrives in the
		// hand or deck already changed.
		cardEffectParams.cardManager.RestoreExhaustedOrEatenCard(targetCard);
        ApplyCardUpgrade(cardEffectState, targetCard, cardEffectParams.cardManager, cardEffectParams.relicManager);
        if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.ChooseToHand)
        {
			cardEffectParams.cardManager.DrawSpecificCard(targetCard, 0, GetDrawSource(cardEffectState.GetTargetMode()), cardEffectParams.playedCard);
		}
        else if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.ChooseToDeck)
        {
            // The choose-to-deck path only animates the restore. Index 0 of 1 marks a single card.
            cardEffectParams.cardManager.AnimateRestoreExhaustedCard(targetCard, 0, 1);
        }
    }

    /// <summary>
    /// Opens the deck screen and suspends the coroutine until the player picks a card. The screen
    /// is set up without a cancel button, so the only way out is a pick.
    /// </summary>
    private IEnumerator HandleChooseCard(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
		bool card_chosen = false;
        cardEffectParams.screenManager.SetScreenActive(ScreenName.Deck, true, delegate (IScreen screen)
        {
            // A non-empty parameter string replaces the default instruction text key.
            string instructionsKey = cardEffectState.GetParamStr() != string.Empty ? cardEffectState.GetParamStr() : "ScreenDeck_Select_CardEffectRecursion";
            DeckScreen obj = screen as DeckScreen;
            obj.Setup(new DeckScreen.Params
            {
				mode                = DeckScreen.Mode.CardEffectSelection,
                targetMode          = cardEffectState.GetTargetMode(),
                cardTypeFilter      = cardEffectState.GetTargetCardType(),
                showCancel          = false,
                titleKey            = cardEffectState.GetParentCardState().GetTitleKey(),
                instructionsKey     = instructionsKey,
                cardUpgradeData     = cardEffectState.GetParamCardUpgradeData()
            });


            // When a card is chosen, add it and end the selection
            obj.AddDeckScreenCardStateChosenDelegate(delegate (CardState chosenCardState)
			{
				// Setting the captured flag releases the polling loop at the end of the method on
				// its next frame.
				card_chosen = true;

				cardEffectParams.cardManager.RestoreExhaustedOrEatenCard(chosenCardState);
                ApplyCardUpgrade(cardEffectState, chosenCardState, cardEffectParams.cardManager, cardEffectParams.relicManager);
                if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.ChooseToHand)
                {
				    cardEffectParams.cardManager.DrawSpecificCard(chosenCardState, 0, GetDrawSource(cardEffectState.GetTargetMode()), cardEffectParams.playedCard);
			    }
                else if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.ChooseToDeck)
                {
                    cardEffectParams.cardManager.AnimateRestoreExhaustedCard(chosenCardState, 0, 1);
                }
				// The screen is closed from inside the pick callback after the card has been
				// moved.
				cardEffectParams.screenManager.SetScreenActive(ScreenName.Deck, false, null);
            });
        });

        // Polls once per frame. Nothing else sets the flag, so the coroutine waits as long as the
        // screen stays open.
        while (!card_chosen)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Keeps the cards of the given type other than the played card, then shuffles them with the
    /// Battle random stream. The subtype filter applies only to cards that spawn a character and
    /// only when a real subtype is given. Cards without spawn data pass it, and a character whose
    /// subtype list is null fails it. For example, 5 candidates with 3 monsters, one of them the
    /// played card, leave 2 when filtering to monsters.
    /// </summary>
    private List<CardState> PickRandomCards(List<CardState> allCards, CardType filterToCardType, CardState playedCard, SubtypeData subtypeData)
    {
        List<CardState> cardStates = new List<CardState>(allCards.Count);
        foreach (CardState cardState in allCards)
        {
            bool isValid = true;
            CharacterData spawnCharacterData = cardState.GetSpawnCharacterData();
            if(spawnCharacterData != null && subtypeData != null && !subtypeData.IsNone)
            {
                isValid = spawnCharacterData.GetSubtypes()?.Contains(subtypeData) ?? false;
            }
            if (cardState.GetCardType() == filterToCardType && isValid && cardState != playedCard)
            {
                cardStates.Add(cardState);
            }
        }
        cardStates.Shuffle(RngId.Battle);

        return cardStates;
    }

    private IEnumerator HandleRandomCard(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CardState> cards = PickRandomCards(cardEffectParams.targetCards, cardEffectState.GetTargetCardType(), cardEffectParams.playedCard, cardEffectState.GetTargetCharacterSubtype());
        // The card count is capped by the candidates. For example, 4 candidates with a parameter
        // of 2 pick cards[1] and then cards[0].
        int numCardsToPick = Mathf.Min(cards.Count, cardEffectState.GetParamInt());
        int maxCardAnimsDisplay = cardEffectParams.cardManager.GetNumCardsInExhaustPile() + cardEffectParams.cardManager.GetNumCardsInEatenPile();
        // The animation slot count covers at least the picked cards, even when the exhaust and
        // eaten piles hold fewer.
        maxCardAnimsDisplay = Mathf.Max(numCardsToPick, maxCardAnimsDisplay);
        int cardsRestored = 0;
        // Walks down from the last picked index. That index is also passed to DrawSpecificCard as
        // the card's position in the draw animation.
        for (int i = numCardsToPick - 1; i >= 0; i--)
        {
            CardState cardState = cards[i];
            if (cardEffectParams.cardManager.RestoreExhaustedOrEatenCard(cardState))
            {
                cardsRestored++;
            }

            ApplyCardUpgrade(cardEffectState, cardState, cardEffectParams.cardManager, cardEffectParams.relicManager);

            if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.RandomToHand)
            {
                cardEffectParams.cardManager.DrawSpecificCard(cardState, 0, GetDrawSource(cardEffectState.GetTargetMode()), cardEffectParams.playedCard, i, numCardsToPick);
            }
            else if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.RandomToDeck)
            {
                // Only cards actually restored from the exhaust or eaten piles advance the
                // animation index. The first restored card gets index 0.
                cardEffectParams.cardManager.AnimateRestoreExhaustedCard(cardState, cardsRestored - 1, maxCardAnimsDisplay);
            }
        }

        yield break;
    }

    /// <summary>
    /// Works like HandleRandomCard, but each picked card also gets copies of every upgrade on the
    /// played card, and cards only go to the hand.
    /// </summary>
    private IEnumerator HandleRandomCardWithUpgrades(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CardState> cards = PickRandomCards(cardEffectParams.targetCards, cardEffectState.GetTargetCardType(), cardEffectParams.playedCard, cardEffectState.GetTargetCharacterSubtype());
        int numCardsToPick = Mathf.Min(cards.Count, cardEffectState.GetParamInt());

        for (int i = numCardsToPick - 1; i >= 0; i--)
        {
            CardState cardState = cards[i];
            cardEffectParams.cardManager.RestoreExhaustedOrEatenCard(cardState);

            ApplyCardUpgrade(cardEffectState, cardState, cardEffectParams.cardManager, cardEffectParams.relicManager);

            // Copied after the effect's own upgrade, and always into the target's temporary
            // modifiers.
            CopyCardUpgrades(cardEffectParams.playedCard, cardState, cardEffectParams.cardManager);

            if (cardEffectState.GetTargetCardSelectionMode() == CardEffectData.CardSelectionMode.RandomToHandWithUpgrades)
            {
                cardEffectParams.cardManager.DrawSpecificCard(cardState, 0, GetDrawSource(cardEffectState.GetTargetMode()), cardEffectParams.playedCard, i, numCardsToPick);
            }
        }

        yield break;
    }

    /// <summary>
    /// Spawns by running each chosen monster card's own effects in the selected room, in shuffled
    /// order. The cards are not restored from their pile or upgraded here.
    /// </summary>
    private IEnumerator HandleRandomToRoom(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CardState> cards = PickRandomCards(cardEffectParams.targetCards, CardType.Monster, cardEffectParams.playedCard, cardEffectState.GetTargetCharacterSubtype());
        int numMonstersToSpawn = Mathf.Min(cards.Count, cardEffectState.GetParamInt());
        for (int i = 0; i < numMonstersToSpawn; i++)
        {
            CardState monsterCard = cards[i];
            yield return cardEffectParams.combatManager.ApplyEffects(monsterCard.GetEffectStates(), cardEffectParams.selectedRoom, monsterCard, false);
        }
        yield break;
    }
        
    /// <summary>
    /// Spawns the shuffled monster cards one at a time until the room reaches monster capacity or
    /// runs out of empty spawn points. The room is re-read on every pass because each spawn changes
    /// its count.
    /// </summary>
    private IEnumerator HandleRandomToRoomUntilCapacityFull(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        CardManager cardManager = cardEffectParams.cardManager;
        List<CardState> cards = PickRandomCards(cardEffectParams.targetCards, CardType.Monster, cardEffectParams.playedCard, cardEffectState.GetTargetCharacterSubtype());

        foreach(CardState card in cards)
        {
            RoomState roomState = cardEffectParams.GetSelectedRoom();
            CapacityInfo capacityInfo = roomState.GetCapacityInfo(Team.Type.Monsters);
            // break if at or over capacity
            if (capacityInfo.count >= capacityInfo.max)
            {
                break; 
            }
            SpawnPoint spawnPoint = roomState.GetFirstEmptyMonsterPoint();
            // break if no remaining spawn point to place the monster
            if (spawnPoint == null)
            {
                break;
            }

			// Go through all the side effects
			cardManager.RestoreExhaustedOrEatenCard(card, false);
            ApplyCardUpgrade(cardEffectState, card, cardManager, cardEffectParams.relicManager);
            // Capacity is ignored only while this card's effects and relic hooks run, and it is
            // switched off again before the next card.
            cardEffectParams.monsterManager.SetOverrideIgnoreCapacity(true);
            // The spawn point is passed in so the monster lands exactly where the loop checked.
            // The card's character is read back from that point just below.
            yield return cardEffectParams.combatManager.ApplyEffects(card.GetEffectStates(), roomState.GetRoomIndex(), card, false, null, null, spawnPoint, true);
			
            CharacterState reformedMonster = spawnPoint.GetCharacterState();
            if (reformedMonster == null)
            {
                Debug.LogError($"Reforming monster from card {card} was somehow null. Skipping iteration.");
                continue;
            }

            // IMPORTANT: OnDiscard is not actually sent to the monster. Keep this as it is to mimic the NEW ApplyOnPlayedAbilities
            // call for monster (card) played modifications in CombatManager
            yield return cardEffectParams.relicManager.ApplyOnDiscardRelicEffects(new CardManager.DiscardCardParams()
            {
                discardCard = card,
                wasPlayed = true,
                characterSummoned = reformedMonster
            });
            cardEffectParams.monsterManager.SetOverrideIgnoreCapacity(false);

            // The card waits in the standby pile, and its release condition is tied to the monster
            // it just spawned.
            cardManager.MoveToStandByPile(card, false, false, new RemoveFromStandByCondition(() => { return cardManager.CheckMonsterRemoveFromStandByCondition(reformedMonster); }));
        }
    }

    /// <summary>
    /// Does nothing unless the effect carries upgrade data. A fresh upgrade state is built from
    /// that data, and every one of its filters must accept the card, otherwise it returns without
    /// changes. A passing card gets a temporary upgrade, an upgrade animation, new body text and a
    /// hand refresh.
    /// </summary>
    private void ApplyCardUpgrade(CardEffectState cardEffectState, CardState toCardState, CardManager cardManager, RelicManager relicManager)
    {
        if (cardEffectState.GetParamCardUpgradeData() != null)
        {
            CardUpgradeState cardUpgradeState = new CardUpgradeState();
            cardUpgradeState.Setup(cardEffectState.GetParamCardUpgradeData());
            CardAnimator.CardUpgradeAnimationInfo cardUpgradeAnimationInfo;

            foreach (CardUpgradeMaskData cardUpgradeMaskData in cardUpgradeState.GetFilters())
            {
                if (!cardUpgradeMaskData.FilterCard(toCardState, relicManager))
                {
                    return;
                }
            }

            cardUpgradeAnimationInfo = new CardAnimator.CardUpgradeAnimationInfo(toCardState, cardUpgradeState, 
                CardPile.None, CardPile.DeckPileTop, 1, 1);
            CardAnimator.DoAddRecentCardUpgrade.Dispatch(cardUpgradeAnimationInfo);
            toCardState.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState);
            toCardState.UpdateCardBodyText();
            cardManager?.RefreshCardInHand(toCardState, true);
        }
    }

    private void CopyCardUpgrades(CardState fromCardState, CardState toCardState, CardManager cardManager)
    {
        // Slot 0 holds the temporary modifiers and slot 1 the permanent ones. With a null source
        // both stay null, so nothing is copied.
        CardStateModifiers[] cardStateModifiersArray = new CardStateModifiers[2];
        if (fromCardState != null)
        {
            cardStateModifiersArray[0] = fromCardState.GetTemporaryCardStateModifiers();
            cardStateModifiersArray[1] = fromCardState.GetCardStateModifiers();
        }

        foreach (CardStateModifiers cardStateModifiers in cardStateModifiersArray)
        {
            if (cardStateModifiers != null)
            {
                foreach(CardUpgradeState cardUpgradeState in cardStateModifiers.GetCardUpgrades())
                {
                    if (toCardState != null)
                    {
                        // Each upgrade is set up as a new state from the source upgrade rather
                        // than shared. All copies land in the target's temporary modifiers.
                        CardUpgradeState newCardUpgradeState = new CardUpgradeState();
                        newCardUpgradeState.Setup(cardUpgradeState);
                        toCardState.GetTemporaryCardStateModifiers().AddUpgrade(newCardUpgradeState);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when the effect's upgrade data adds the "ephemeral" status.
    /// </summary>
    private bool HasBurnoutUpgrade(CardEffectState cardEffectState)
    {
        if (cardEffectState.GetParamCardUpgradeData() != null)
        {
            foreach (StatusEffectStackData statusEffectStackData in cardEffectState.GetParamCardUpgradeData().GetStatusEffectUpgrades())
            {
                if (statusEffectStackData.statusId == "ephemeral")
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a tooltip key only for effects with that upgrade. The two choose modes get their own
    /// key, and every other mode gets the general one. Without the upgrade it returns null.
    /// </summary>
    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        if (HasBurnoutUpgrade(cardEffectState))
        {
            switch (cardEffectState.GetTargetCardSelectionMode())
            {
                case CardEffectData.CardSelectionMode.ChooseToHand:
                case CardEffectData.CardSelectionMode.ChooseToDeck:
                    return "CardEffectRecursion_Raise_Choose";
            }
            return "CardEffectRecursion_Raise";
        }
        else
        {
            return null;
        }
    }

    private HandUI.DrawSource GetDrawSource(TargetMode targetMode)
    {
        switch (targetMode)
        {
            case TargetMode.Discard:
                return HandUI.DrawSource.Discard;
            case TargetMode.Exhaust:
                // Exhaust maps to the Consume draw source. Any mode not listed, including
                // DrawPile, animates as a draw from the deck.
                return HandUI.DrawSource.Consume;
            case TargetMode.Eaten:
                return HandUI.DrawSource.Eaten;
		    default:
                return HandUI.DrawSource.Deck;
        }
    }
}
