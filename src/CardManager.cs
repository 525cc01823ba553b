/*
 * Keeps the player's card piles for a battle: draw pile, hand, discard, a played-card buffer,
 * stand-by, exhausted, eaten and purged. It moves cards between these piles as cards are drawn,
 * played, discarded, added and restored. Draws take cards from the end of the draw-pile list, and
 * the discard pile is shuffled back in when the draw pile runs out. A played card leaves the hand
 * into the discard buffer, resolves through callbacks handed to the combat layer, and then moves
 * to discard or stand-by. Stand-by cards return to a pile once their condition reports one. After
 * most pile changes it dispatches a pile-count signal, and it also fires trait, relic and
 * character triggers at each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using LansaLix.Audio;
using DG.Tweening;


/// <summary>
/// Registers itself with the dependency injector, which hands it its other managers once they are
/// available. It also listens for character and room-selection events.
/// </summary>
public sealed class CardManager : MonoBehaviour, ICharacterNotifications, IRoomSelectionNotifications, IProvider, IClient
{
    [SerializeField] AllGameData allGameData;

    [SerializeField] HandUI handUI;
    [SerializeField] MonsterManager monsterManager;
    [SerializeField] HeroManager heroManager;
    [SerializeField] RoomManager roomManager;
    [SerializeField] CombatManager combatManager;

    SaveManager saveManager;
    SoundManager soundManager;
    RelicManager relicManager;
    GameVFXManager vfxManager;
    GameScreen gameScreen;
    CardStatistics cardStatistics;
    PlayerManager playerManager;
    AssetLoadingManager assetLoadingManager;
    CheatScreen cheatScreen;

    /// <summary>
    /// Dispatched once a played card has fully resolved, after its discard step.
    /// </summary>
    public Signal<CardState> cardPlayedSignal = new Signal<CardState>();
    /// <summary>
    /// Carries the pile counts from DispatchCardPilesChangedSignal, which leave out cards that are
    /// still animating into the deck or discard.
    /// </summary>
    public Signal<CardManager.CardPileInformation> cardPilesChangedSignal = new Signal<CardManager.CardPileInformation>();
    public Signal DrawCountModifierChangedSignal { get; } = new Signal();
    /// <summary>
    /// The flag is true only for the shuffle done by SetupCards, not for reshuffles of the discard
    /// pile during a draw.
    /// </summary>
    public Signal<bool> deckShuffledSignal = new Signal<bool>();
    public Signal<bool> handSelectionUIActive = new Signal<bool>();

    /// <summary>
    /// Maps each card added straight into the hand to the card UI that stays hidden until its add
    /// animation finishes. The animation callback in AddCard removes the entry, so
    /// isAddingCardsToHand stays true until then.
    /// </summary>
    Dictionary<CardState, CardUI> pendingAddedHandCards = new Dictionary<CardState, CardUI>();

    /// <summary>
    /// The end of this list is the top of the deck: GetNextCardFromDeckToDraw scans from the last
    /// index down, and DeckPileTop adds and restores append there.
    /// </summary>
    List<CardState> pileDeck = new List<CardState>();
    List<CardState> pileHand = new List<CardState>();
    List<CardState> pileDiscard = new List<CardState>();
    /// <summary>
    /// Holds played cards between leaving the hand (RemoveCardFromHandUI) and being moved into
    /// pileDiscard by DiscardCard.
    /// </summary>
    List<CardState> pileDiscardBuffer = new List<CardState>();
    /// <summary>
    /// Tracks card states created by AddCard without going through the save manager. These exist
    /// only for the current battle.
    /// </summary>
    List<CardState> nonPermanentPile = new List<CardState>();
    /// <summary>
    /// Maps each stand-by card to the condition that decides where it returns. Entries whose
    /// condition is null are never picked by CheckStandByConditions.
    /// </summary>
    Dictionary<CardState, RemoveFromStandByCondition> pileStandBy = new Dictionary<CardState, RemoveFromStandByCondition>();
    /// <summary>
    /// Guards CheckStandByConditions against handling the same card twice when the triggers it
    /// yields on start another stand-by check.
    /// </summary>
    List<CardState> standbyCardsBeingProcessed = new List<CardState>();
    /// <summary>
    /// Cards listed here are skipped when a draw picks from the deck. They stay in pileDeck.
    /// </summary>
    List<CardState> nonDrawableCards = new List<CardState>();
    /// <summary>
    /// Cards added to the deck whose move animation has not yet finished. They are subtracted from
    /// the reported deck count until the animation callback removes them.
    /// </summary>
    List<CardState> cardsBeingAdded = new List<CardState>();

    List<CardState> exhaustedCards = new List<CardState>();

    List<CardState> eatenCards = new List<CardState>();
    List<CardState> purgedCards = new List<CardState>();

    private CardState lastDrawnCard = null;

    /// <summary>
    /// Extra cards (or, if negative, fewer cards) for the next DrawHand. DrawHand resets it to zero
    /// after drawing.
    /// </summary>
    int drawCountModifier = 0;
    /// <summary>
    /// Temporary upgrades applied to every card drawn through DrawSpecificCard until OnCardPlayed
    /// clears the list after its discard step.
    /// </summary>
    List<CardUpgradeState> nextDrawnTempCardUpgrades = new List<CardUpgradeState>();

    public bool isAddingCardsToHand
    {
        get { return pendingAddedHandCards.Count > 0; }
    }

    /// <summary>
    /// Scratch list shared by DrawChampions and DrawOpeningHand. Each clears it before and after
    /// use.
    /// </summary>
    List<CardState> toProcessCards = new List<CardState>();

    public event OnCardEffectResolvingEvent OnCardEffectResolving;
    public delegate void OnCardEffectResolvingEvent(bool isResolving);

    public delegate void OnCardPlayedEvent(CardState cardState, int roomIndex, SpawnPoint dropLocation, bool fromPlayedCard, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx, CombatManager.ApplyEffectsAction onEffectsFired);
    public event OnCardPlayedEvent OnCardPlayedCallback;

    /// <summary>
    /// Registers as a provider, then subscribes so the pile counts are re-sent when a hand discard
    /// animation finishes or a card movement animation starts.
    /// </summary>
    private void Start()
    {
        DepInjector.AddProvider(this);

        handUI.discardAnimationSignal.AddListener(DispatchCardPilesChangedSignal);
        CardAnimator.CardMovementAnimationStarted.AddListener(OnCardAddedAnimationFinished);
    }

    /// <summary>
    /// Uses null-conditional calls because the injected managers may never have been mapped before
    /// destruction.
    /// </summary>
    void OnDestroy()
    {
        DepInjector.Remove(this);

        playerManager?.energyChangedSignal.RemoveListener(HandleEnergyChanged);
        handUI?.discardAnimationSignal.RemoveListener(DispatchCardPilesChangedSignal);
        CardAnimator.CardMovementAnimationStarted.RemoveListener(OnCardAddedAnimationFinished);

        cheatScreen?.RemoveCheats("CardManager");
    }

    /// <summary>
    /// Called for each provider that becomes available. Every MapProvider call tries to fill its
    /// field from that provider. The energy listener and the draw cheat are attached only when the
    /// mapping succeeds, so each is added when its manager arrives.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        DepInjector.MapProvider(provider, ref saveManager);
        DepInjector.MapProvider(provider, ref soundManager);
        DepInjector.MapProvider(provider, ref relicManager);
        DepInjector.MapProvider(provider, ref vfxManager);
        DepInjector.MapProvider(provider, ref gameScreen);
        DepInjector.MapProvider(provider, ref cardStatistics);
        DepInjector.MapProvider(provider, ref assetLoadingManager);

        if(DepInjector.MapProvider(provider, ref playerManager))
        {
            playerManager.energyChangedSignal.AddListener(HandleEnergyChanged);
        }

        if (DepInjector.MapProvider(provider, ref cheatScreen))
        {
            cheatScreen.AddCheat("Draw Card", "CardManager", () =>
            {
                DrawCards(1);
            });
        }
    }

    public void NewProviderFullyInstalled(IProvider provider) { }

    public void ProviderRemoved(IProvider removeProvider) { }

    /// <summary>
    /// Fills the draw pile from the saved deck state, shuffles it, and on an unseen first-time
    /// scenario forces the scenario's listed cards to the top. Relic card modifiers are applied
    /// last, to the saved deck list itself.
    /// </summary>
    public void SetupCards()
    {
		cardsBeingAdded.Clear();

        saveManager.DeterminismLogSetupCards();

        List<CardState> deckState = saveManager.GetDeckState();
        Log.Assert(deckState != null, LogGroups.Gameplay, "Failure to setup cards.");

        // add the deck data
        for (int i = 0; i < deckState.Count; i++)
        {
            pileDeck.Add(deckState[i]);
            DispatchCardPilesChangedSignal();
        }

        // The forced ordering runs after the shuffle so the shuffle cannot undo it.
        ShuffleDeck(true);

        if (!saveManager.GetHasSeenFtueScenario())
        {
            if (saveManager.HasCurrentScenario())
            {
                List<CardData> ftueCards = saveManager.GetCurrentScenarioData().GetFtueCardDrawData();
                if (ftueCards != null && ftueCards.Count > 0)
                {
                    FtueSortDeck(ftueCards);
                }
            }
        }

        relicManager.ApplyCardStateModifiers(deckState);
    }

    /// <summary>
    /// Scans the deck from index 0 and draws the first card whose spawn character carries the
    /// chosen subtype key. It then lowers the draw modifier by one so the hand size stays the same.
    /// Example: hand size 5 with modifier 0 draws the chosen card, modifier becomes -1, and
    /// DrawCards then draws 4 more.
    /// </summary>
    void DrawChosenUnitCardInHand()
    {
        for (int i = 0; i < pileDeck.Count; i++)
        {
            CardState nxtCard = pileDeck[i];
            CharacterData charData = nxtCard.GetSpawnCharacterData();
            if (charData != null)
            {
                foreach (SubtypeData curSubtype in charData.GetSubtypes())
                {
                    if (curSubtype.Key == "SubtypesData_Chosen")
                    {
                        DrawSpecificCard(nxtCard, 0.0f, HandUI.DrawSource.Deck);
                        AdjustDrawCountModifier(-1);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Card-based checks always test against the monster team, so the all-subtypes relic applies to
    /// them.
    /// </summary>
    public static bool DoesCardStatePassSubtypeCheck(CardState cardState, SubtypeData subtype, RelicManager relicManager)
    {
        return DoesCharacterPassSubtypeCheck(cardState.GetSpawnCharacterData(), subtype, Team.Type.Monsters, relicManager);
    }

    public static bool DoesCardEffectPassSubtypeCheck(CardEffectState cardEffectState, SubtypeData subtype, RelicManager relicManager)
    {
        return DoesCharacterPassSubtypeCheck(cardEffectState.GetParamCharacterData(), subtype, Team.Type.Monsters, relicManager);
    }

    /// <summary>
    /// A null or "none" subtype always passes. Otherwise a null character fails, a monster-team
    /// check passes outright while the all-subtypes relic effect is present, and anything else
    /// passes only if the character's subtype list contains the subtype.
    /// </summary>
    public static bool DoesCharacterPassSubtypeCheck(CharacterData characterData, SubtypeData subtype, Team.Type team, RelicManager relicManager)
    {
        if (subtype == null || subtype.IsNone)
        {
            return true;
        }
        if (characterData == null)
        {
            return false;
        }

        if (team == Team.Type.Monsters && relicManager.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null)
        {
            return true;
        }

        return characterData.GetSubtypes().Contains(subtype);
    }

    /// <summary>
    /// Walks the pile from the end so a trait that removes the current card from this list does not
    /// cause the next card to be skipped.
    /// </summary>
    private void ApplyOnPreDrawTraits(List<CardState> cardPile)
    {
        for (int i = cardPile.Count - 1; i >= 0; i--)
        {
            CardState curState = cardPile[i];
            foreach (CardTraitState trait in curState.GetTraitStates())
            {
                trait.OnPreDrawingHand(curState, this, playerManager, monsterManager);
            }
        }
    }

    /// <summary>
    /// For the hand pile, the amount each trait returns is added to the loop index, so a trait that
    /// changes the hand can make the backward walk revisit or skip positions. For other piles the
    /// return value is ignored.
    /// </summary>
    private void ApplyOnDrawTraits(List<CardState> cardPile, bool isHandPile)
    {
        for (int i = cardPile.Count - 1; i >= 0; i--)
        {
            CardState curState = cardPile[i];
            foreach (CardTraitState trait in curState.GetTraitStates())
            {
                int traitAmount = trait.OnDrawingHand(curState, this, playerManager, monsterManager);
                if (isHandPile)
                {
                    i += traitAmount;
                }
            }
        }
    }

    /// <summary>
    /// Picks, but does not remove, the next card to draw. An empty deck first swaps in the discard
    /// pile and shuffles it. Magnetic cards win first, then the topmost card of the requested type,
    /// or, with no type, the topmost drawable card other than ignoreCard. Returns null only when
    /// nothing qualifies.
    /// </summary>
    private CardState GetNextCardFromDeckToDraw(CardType cardType = CardType.Invalid, CardState ignoreCard = null)
    {
        if (pileDeck.Count <= 0)
        {
            // Swapping the list references moves every discarded card into the deck and leaves the
            // old, empty deck list as the new discard pile.
            List<CardState> temp = pileDeck;
            pileDeck = pileDiscard;
            pileDiscard = temp;
            ShuffleDeck();
            soundManager.PlaySfx("UI_PlayCardShuffle");
        }

        if (pileDeck.Count > 0)
        {
            // Prioritize checking that a magnetic card is in the deck.
            for (int i = pileDeck.Count - 1; i >= 0; i--)
            {
                CardState curState = pileDeck[i];
                if (nonDrawableCards.Contains(curState))
                {
                    continue;
                }

                if (curState == ignoreCard)
                {
                    continue;
                }

                foreach (CardTraitState trait in curState.GetTraitStates())
                {
                    if (trait is CardTraitMagneticState)
                    {
                        if (cardType == CardType.Invalid)
                        {
                            return curState;
                        }
                        else if (curState.GetCardType() == cardType)
                        {
                            return curState;
                        }
                        // A magnetic card of the wrong type ends the check for this card only, and
                        // the scan moves on to the next card down.
                        break;
                    }
                }
            }

            // Next determine if there are any cards below the targeted one.
            if (cardType != CardType.Invalid)
            {
                for (int i = pileDeck.Count - 1; i >= 0; i--)
                {
                    if (pileDeck[i].GetCardType() == cardType && !nonDrawableCards.Contains(pileDeck[i]))
                    {
                        return pileDeck[i];     
                    }
                }
            }
            else
            {
                // If we aren't targeting a cardtype, try to return any card in the deck.
                for (int i = pileDeck.Count - 1; i >= 0; i--)
                {
                    CardState curState = pileDeck[i];
                    if (nonDrawableCards.Contains(curState))
                    {
                        continue;
                    }

                    if (curState == ignoreCard)
                    {
                        continue;
                    }

                    return curState;
                }
            }
        }

        Log.Debug(LogGroups.Gameplay, "Tried to draw a card from the deck pile but the deck pile had 0 cards!");
        return null;
    }

    public void ShuffleDeck(bool initialShuffle = false)
    {
        deckShuffledSignal.Dispatch(initialShuffle);
        pileDeck.Shuffle(RngId.CardDraw);
    }

    /// <summary>
    /// Moves each listed card so the first list entry ends up on top. Example with ftue [A, B] and
    /// 5 cards: A is removed and reinserted at index 4, the end. The B search then stops before the
    /// last slot, and B is inserted at index 3, just under A. A is drawn first, then B.
    /// </summary>
    public void FtueSortDeck(List<CardData> ftueCards)
    {
        for (int i = 0; i < ftueCards.Count; i++)
        {
            string ftueCardID = ftueCards[i].GetID();
            for (int j = 0; j < pileDeck.Count - i; j++)
            {
                CardState nxtState = pileDeck[j];
                if (nxtState.GetCardDataID() == ftueCardID)
                {
                    pileDeck.RemoveAt(j);
                    pileDeck.Insert(pileDeck.Count - i, nxtState);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Collects the champion cards into a separate list before drawing them, because drawing
    /// removes them from pileDeck during the loop. Returns whether any were found.
    /// </summary>
    public bool DrawChampions()
    {
        toProcessCards.Clear();

        foreach (CardState state in pileDeck)
        {
            if (state.IsChampionCard())
            {
                toProcessCards.Add(state);
            }
        }

        foreach (CardState state in toProcessCards)
        {
            DrawSpecificCard(state, 0.0f, HandUI.DrawSource.Deck);
        }

        int foundCount = toProcessCards.Count;
        toProcessCards.Clear();

        return foundCount > 0;
    }

    /// <summary>
    /// Listeners of DrawCountModifierChangedSignal are told on every change, including changes made
    /// by DrawChosenUnitCardInHand.
    /// </summary>
    public void AdjustDrawCountModifier(int amount)
    {
        this.drawCountModifier += amount;
        DrawCountModifierChangedSignal.Dispatch();
    }

    public int GetDrawCountModifier()
    {
        return this.drawCountModifier;
    }

    /// <summary>
    /// Adding is guarded so a card is listed at most once. Removal of an unlisted card does
    /// nothing.
    /// </summary>
    public void SetCardIsDrawable(CardState cardState, bool drawable)
    {
        if (drawable)
        {
            nonDrawableCards.Remove(cardState);
        }
        else
        {
            if (!nonDrawableCards.Contains(cardState))
            {
                nonDrawableCards.Add(cardState);
            }
        }
    }

    public void ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError selectionError)
    {
        handUI.ShowCardsDrawnErrorMessage(selectionError);
    }

    /// <summary>
    /// Returns stand-by cards to their piles first, then reports errors. It stops with nothing
    /// drawn when no cards are left anywhere or the hand is exactly full, and only warns when fewer
    /// cards remain than are wanted. Pre-draw traits run on hand, deck and discard before drawing.
    /// On-draw traits run on the same piles afterward.
    /// </summary>
    public IEnumerator DrawHand(int handSize)
    {
        yield return CheckStandByConditions();
        int deckCount = pileDeck.Count;
        int discardCount = pileDiscard.Count;
        int totalCards = deckCount + discardCount;

        int numCardsToDraw = handSize + this.drawCountModifier;
        if (totalCards == 0 && pileHand.Count == 0)
        {
            ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.NoCardsDrawn);
            yield break;
        }
        else if (pileHand.Count == GetMaxHandSize())
        {
            ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.HandFull);
            yield break;
        }
        else if (totalCards < Mathf.Min(this.GetMaxHandSize() - pileHand.Count, numCardsToDraw))
        {
            ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.LowCardsDrawn);
        }

        DrawChosenUnitCardInHand();

        ApplyOnPreDrawTraits(pileHand);
        ApplyOnPreDrawTraits(pileDeck);
        ApplyOnPreDrawTraits(pileDiscard);


        // This re-reads drawCountModifier after DrawChosenUnitCardInHand may have lowered it. The
        // count is clamped at zero for negative modifiers.
        DrawCards(Mathf.Max(0, handSize + this.drawCountModifier));
        drawCountModifier = 0;

        soundManager.PlaySfx("UI_PlayCardDeal");

        ApplyOnDrawTraits(pileHand, true);
        ApplyOnDrawTraits(pileDeck, false);
        ApplyOnDrawTraits(pileDiscard, false);
    }

    /// <summary>
    /// Draws up to cardCount cards, limited by the free hand slots. The played card still in hand
    /// counts as a free slot, because it is about to leave. Example: max 10, hand 10 including the
    /// played card gives 1 slot. Asking for 3 shows the full-hand error and then draws 1.
    /// </summary>
    public void DrawCards(int cardCount, CardState playedCard = null, CardType cardType = CardType.Invalid)
    {
        // Figure out how many cards the player can draw.
        var updatedDeckCount = pileDeck.Count + pileDiscard.Count;
        int cardsAvailable = allGameData.GetBalanceData().GetMaxHandSize() - GetNumCardsInHand();
        if (playedCard != null && pileHand.Contains(playedCard))
        {
            cardsAvailable++;
        }
        if (Mathf.Min(cardCount, updatedDeckCount) > cardsAvailable)
        {
            ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.HandFull);
        }

        cardCount = Mathf.Min(cardCount, cardsAvailable);

        float delay = allGameData.GetBalanceData().GetAnimationTimingData().cardDrawAnimationDelay;
        int drawnCount = 0;
        for (int i = 0; i < cardCount; i++)
        {
            if (drawnCount > cardCount) { return; }

            // The played card is passed as the card to skip, so a draw effect cannot draw the card
            // that caused it.
            CardState nextCard = GetNextCardFromDeckToDraw(cardType, playedCard);
            if (nextCard != null)
            {
                bool wasDrawn = DrawSpecificCard(nextCard, i * delay, HandUI.DrawSource.Deck, playedCard, i, cardCount);
                // A card flagged to ignore the draw count does not use up a draw. The loop index
                // is stepped back so another card is drawn in its place.
                if (wasDrawn && nextCard.IgnoreDrawCount())
                {
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Snapshots the deck before drawing champions so the champions drawn here still get their
    /// OnPreOpeningHand trait calls. The remaining hand size is then drawn through DrawHand.
    /// Example: opening size 5 with 1 champion drawn calls DrawHand(4).
    /// </summary>
    public IEnumerator DrawOpeningHand(int openingHandSize)
    {
        toProcessCards.Clear();
        toProcessCards.AddRange(pileDeck);

        // Handle the modifier to draw champions opening hand.
        if (allGameData.GetBalanceData().GetDrawChampionsInOpeningHand())
        {
            DrawOpeningHandChampions(openingHandSize);
        }

        // Trigger any OnPreOpeningHand effects of cards in the deck/hand.
        for (int i = 0; i < toProcessCards.Count; i++)
        {
            CardState cardState = toProcessCards[i];
            foreach (CardTraitState trait in cardState.GetTraitStates())
            {
                trait.OnPreOpeningHand(cardState, this, playerManager);
            }
        }

        int handSize = openingHandSize - pileHand.Count;

        yield return DrawHand(handSize);
        toProcessCards.Clear();
    }

    /// <summary>
    /// Collects champions in deck order, stopping once the opening hand size is reached, then draws
    /// them with no animation delay.
    /// </summary>
    private void DrawOpeningHandChampions(int openingHandSize)
    {
        List<CardState> champions = new List<CardState>();
        foreach (CardState state in pileDeck)
        {
            if (state.IsChampionCard())
            {
                champions.Add(state);

                if (champions.Count >= openingHandSize)
                {
                    break;
                }
            }
        }

        champions.ForEach(cardState => DrawSpecificCard(cardState, 0.0f, HandUI.DrawSource.Deck));
    }

    public int GetNumCardsInDeck()
    {
        return pileDeck.Count;
    }

    /// <summary>
    /// Moves one card into the hand, returning false only when the hand is full. It runs draw relic
    /// effects, stats, queued temporary upgrades, hand UI, OnCardDrawn traits and room modifiers in
    /// that order. When upgrades applied, the card UI is drawn hidden with no delay and is shown
    /// again only in the upgrade animation callback.
    /// </summary>
    public bool DrawSpecificCard(CardState drawCard, float effectDelay = 0.0f, HandUI.DrawSource drawSource = HandUI.DrawSource.Deck, CardState playedSourceCard = null, int cardDrawIndex = 1, int totalCardsDrawn = 1)
    {
        if (!GetBelowHandSize())
        {
            ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.HandFull);
            return false;
        }

        // This should run before a card is moved between piles.
        relicManager.ApplyCardDrawnRelicEffects(drawCard);

        // A card not in the deck is assumed to be in the discard pile. Removing a card that is in
        // neither pile does nothing.
        List<CardState> pileToDrawFrom = this.pileDeck.Contains(drawCard) ? this.pileDeck : this.pileDiscard;
        pileToDrawFrom.Remove(drawCard);

        // The newest card goes to index 0 of the hand, matching the order of the hand UI list that
        // GetCardInHand indexes into.
        pileHand.Insert(0, drawCard);

        cardStatistics.IncrementStat(drawCard, CardStatistics.TrackedValueType.TimesDrawn, 1);
        saveManager.IncrementRunStat(RunStat.StatType.CardsDrawn, 1);

        CardAnimator.DoClearRecentCardUpgrades.Dispatch();

        //temporary card upgrades and mods
        bool upgradeSuccess = true;
        // upgradeSuccess is never reset inside this loop, so once one upgrade is rejected by a
        // source trait or filter, every later queued upgrade is skipped too.
        foreach (CardUpgradeState tempUpgrade in nextDrawnTempCardUpgrades)
        {
            if (playedSourceCard != null)
            {
                foreach (CardTraitState trait in playedSourceCard.GetTraitStates())
                {
                    upgradeSuccess = upgradeSuccess && trait.OnCardBeingUpgraded(drawCard, playedSourceCard, this, tempUpgrade);
                }
            }

            List<CardUpgradeMaskData> filters = tempUpgrade.GetFilters();
            if (upgradeSuccess && filters != null)
            {
                foreach (CardUpgradeMaskData filter in filters)
                {
                    if (filter.FilterCard(drawCard, relicManager) == false)
                    {
                        upgradeSuccess = false;
                        break;
                    }
                }
            }

            if (upgradeSuccess)
            {
                drawCard.GetTemporaryCardStateModifiers().AddUpgrade(tempUpgrade);
            }
        }

        CardUI drawnCardUI = null;
        if (upgradeSuccess && nextDrawnTempCardUpgrades.Count > 0)
        {
            drawCard.UpdateCardBodyText();
            drawnCardUI = handUI.DrawCard(drawCard, 0.0f, true, true, drawSource, playedSourceCard, 1, 1);
            drawnCardUI.SetCardVisibleAndInteractable(false);

            handUI.RepositionCards(-1, true);
        }
        else
        {
            drawnCardUI = handUI.DrawCard(drawCard, effectDelay, false, false, drawSource, playedSourceCard, cardDrawIndex, totalCardsDrawn);
        }

        foreach (CardTraitState trait in drawCard.GetTraitStates())
        {
            trait.OnCardDrawn(drawCard, this, playerManager, monsterManager);
        }

        //Logic and visuals for the card upgrades
        if (upgradeSuccess)
        {
            // Each raw queued upgrade is swapped for a copy whose attack damage and extra heal are
            // multiplied by the card's magic power multiplier from traits. Example: damage 3 with
            // multiplier 2 leaves a +6 upgrade on the card.
            foreach (CardUpgradeState tempUpgrade in nextDrawnTempCardUpgrades)
            {
                drawCard.GetTemporaryCardStateModifiers().RemoveUpgrade(tempUpgrade);

                var cardUpgradedAnimationInfo = new CardAnimator.CardUpgradeAnimationInfo(drawCard, tempUpgrade, CardPile.DeckPile, CardPile.HandPile, 1, 1)
                {
                    cardUpgradedIndex = cardDrawIndex,
                    totalCardsUpgraded = totalCardsDrawn,
                    transformRetrieval = () => 
                    {
                        return new CardAnimator.CardTransformData()
                        {
                            position = handUI.GetTransformedCardPosition(drawnCardUI),
                            rotation = drawnCardUI.transform.localEulerAngles,
                            scale = handUI.CardUIScale
                        };
                    },
                };

                CardAnimator.DoAddRecentCardUpgrade.Dispatch(cardUpgradedAnimationInfo);

                CardUpgradeState upgradeNewState = new CardUpgradeState();
                upgradeNewState.Setup(tempUpgrade);
                upgradeNewState.SetAttackDamage(upgradeNewState.GetAttackDamage() * drawCard.GetMagicPowerMultiplierFromTraits());
                upgradeNewState.SetAdditionalHeal(upgradeNewState.GetAdditionalHeal() * drawCard.GetMagicPowerMultiplierFromTraits());
                drawCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeNewState);
            }
        }

        lastDrawnCard = drawCard;
        RoomState roomState = roomManager.GetRoom(roomManager.GetSelectedRoom());
        roomState.UpdateCardManagerRoomStateModifiers(drawCard, true);

        // Captured before the lambda so that the reveal in the callback uses the outcome of this
        // draw.
        bool doCallback = upgradeSuccess && nextDrawnTempCardUpgrades.Count > 0;
        CardAnimator.DoRecentCardUpgradeAnimations.Dispatch(()=>
        {
            if (doCallback)
            {
                drawnCardUI.SetCardVisibleAndInteractable(true, handUI);
            }
        }, handUI);

        DispatchCardPilesChangedSignal();
        return true;
    }

    public int GetNumCardsInHand()
    {
        return pileHand.Count;
    }

    public int GetNumCardsInExhaustPile()
    {
        return exhaustedCards.Count;
    }

    public int GetNumCardsInEatenPile()
    {
        return eatenCards.Count;
    }

    /// <summary>
    /// Gathers every pile, including stand-by and the discard buffer. Distinct removes cards listed
    /// in more than one pile, such as a card that is both exhausted and on stand-by.
    /// </summary>
    public List<CardState> GetAllCards()
    {
        List<CardState> allCards = new List<CardState>();
        allCards.AddRange(GetHand(false));
        allCards.AddRange(GetDiscardPile(false));
        allCards.AddRange(GetDrawPile(false));
        allCards.AddRange(GetExhaustedPile(false));
        allCards.AddRange(GetEatenPile(false));
        allCards.AddRange(GetPurgedPile(false));
        allCards.AddRange(GetStandbyPile());
        allCards.AddRange(GetDiscardBufferPile(false));
        return allCards.Distinct().ToList();
    }

    /// <summary>
    /// With shouldCopy false, these getters return the live pile, so callers that add or remove
    /// change this manager's state directly.
    /// </summary>
    public List<CardState> GetHand(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(pileHand); }
        return pileHand;
    }

    public List<CardState> GetDrawPile(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(pileDeck); }
        return pileDeck;
    }

    public List<CardState> GetDiscardPile(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(pileDiscard); }
        return pileDiscard;
    }

    public List<CardState> GetDiscardBufferPile(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(pileDiscardBuffer); }
        return pileDiscardBuffer;
    }

    public List<CardState> GetExhaustedPile(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(exhaustedCards); }
        return exhaustedCards;
    }

    public List<CardState> GetEatenPile(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(eatenCards); }
        return eatenCards;
    }

    public List<CardState> GetPurgedPile(bool shouldCopy = false)
    {
        if (shouldCopy) { return new List<CardState>(purgedCards); }
        return purgedCards;
    }

    /// <summary>
    /// Always builds a new list of the stand-by keys, so callers cannot change stand-by membership
    /// through it.
    /// </summary>
    public List<CardState> GetStandbyPile()
    {
        var toReturn = new List<CardState>();
        foreach(var kvp in pileStandBy)
        {
            toReturn.Add(kvp.Key);
        }
        return toReturn;
    }

    public CardState GetLastDrawnCard()
    {
        return lastDrawnCard;
    }

    public CardState GetHandCard(int index)
    {
        return pileHand[index];
    }

    public int GetCardIndexInHand(CardState cardState)
    {
        if (cardState != null)
        {
            for (int i = 0; i < pileHand.Count; ++i)
            {
                if (cardState == pileHand[i])
                {
                    return i;
                }
            }
        }

        return -1;
    }

    public int GetChampionIndexInHand()
    {
        for (int i = 0; i < pileHand.Count; ++i)
        {
            if (pileHand[i].IsChampionCard())
            {
                return i;
            }
        }

        return -1;
    }

    public bool HasChampionInHand()
    {
        return (GetChampionIndexInHand() > -1);
    }

    /// <summary>
    /// Relies on the hand UI list having the same order as pileHand. Returns null when the card is
    /// not in the hand.
    /// </summary>
    public CardUI GetCardInHand(CardState cardState)
    {
        int infoIndex = GetCardIndexInHand(cardState);
        if (infoIndex < 0 || infoIndex >= GetNumCardsInHand())
        {
            return null;
        }

        return handUI.GetCardUIList()[infoIndex];
    }

    /// <summary>
    /// Takes the mastery from the save manager when one is present, and otherwise uses None.
    /// </summary>
    public void RefreshCardInHand(CardState cardState, bool cleanupTweens = true)
    {
        CardUI cardUI = GetCardInHand(cardState);

        if (cardUI != null)
        {
            CardUI.MasteryType masteryType = saveManager?.GetMastery(cardState) ?? CardUI.MasteryType.None;
            cardUI.ApplyStateToUI(cardState, cardStatistics, monsterManager, heroManager, relicManager, saveManager, masteryType, cleanupTweens);
            handUI.UpdateCardUI(cardUI, cardState, true, true);
        }
    }

    public void RefreshHandCards()
    {
        GetHand().ForEach(card => RefreshCardInHand(card, true));
    }

    public bool CanSelectCard(int index)
    {
        return index >= 0 && index < pileHand.Count;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure sets the error: valid index, energy, then
    /// spawner rules (not in the pyre room, room not full), then effects that cannot be played in
    /// the pyre room, and finally each trait's own playability check.
    /// </summary>
    public bool CanPlayHandCard(int cardIndex, int roomIndex, out CardSelectionBehaviour.SelectionError selectionError)
    {
        if (!CanSelectCard(cardIndex))
        {
            selectionError = CardSelectionBehaviour.SelectionError.Invalid;
            return false;
        }

        RoomState room = roomManager.GetRoom(roomIndex);
        CardState cardState = GetHandCard(cardIndex);

        if (!cardState.IsAffordable(playerManager.GetEnergy(), cardStatistics, monsterManager, heroManager, room))
        {
            selectionError = CardSelectionBehaviour.SelectionError.InsufficientEnergy;
            return false;
        }

        if (cardState.IsSpawnerCard())
        {
            if (room.GetIsPyreRoom())
            {
                selectionError = CardSelectionBehaviour.SelectionError.RoomFurnace;
                return false;
            }
            else if (room.WillBeAtCapacity(Team.Type.Monsters, cardState.GetSize()))
            {
                selectionError = CardSelectionBehaviour.SelectionError.RoomFull;
                return false;
            }
        }

        foreach (CardEffectState evalEffect in cardState.GetEffectStates())
        {
            if (!evalEffect.GetCardEffect().CanPlayInEngineRoom)
            {
                if (room.GetIsPyreRoom())
                {
                    selectionError = CardSelectionBehaviour.SelectionError.Unplayable;
                    return false;
                }
            }
        }

        foreach (CardTraitState trait in cardState.GetTraitStates())
        {
            if (!trait.GetIsPlayableFromHand(this, roomManager, out selectionError))
            {
                return false;
            }
        }

        selectionError = CardSelectionBehaviour.SelectionError.None;
        return true;
    }

    /// <summary>
    /// With exactly one card in hand, the card is chosen automatically after the configured delay
    /// and no selection UI is shown. Otherwise the hand selection UI takes over and calls the
    /// callback itself.
    /// </summary>
    public IEnumerator SelectCardFromHand(HandSelectionUI.Params parameters)
    {
        if (pileHand.Count == 1)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(parameters.instantApplyDelay);
            yield return parameters.cardChosenCallback(pileHand[0], this);
            handUI.RepositionCards();
        }
        else
        {
            handUI.ShowHandSelection(parameters);
        }
    }

    public CardStatistics GetCardStatistics()
    {
        return cardStatistics;
    }

    public PlayerManager GetPlayerManager()
    {
        return playerManager;
    }

    public MonsterManager GetMonsterManager()
    {
        return monsterManager;
    }

    public HeroManager GetHeroManager()
    {
        return heroManager;
    }

    public bool GetBelowHandSize()
    {
        return GetNumCardsInHand() < allGameData.GetBalanceData().GetMaxHandSize();
    }

    public int GetMaxHandSize()
    {
        int setMaxHandSize = allGameData.GetBalanceData().GetMaxHandSize();
        return setMaxHandSize;
    }

    public int GetStartingHandSize()
    {
        int setStartingHandSize = saveManager.GetStartOfTurnCards();
        return setStartingHandSize;
    }

    /// <summary>
    /// When the card can be played, it leaves the hand into the discard buffer right away. Its
    /// later discard step runs as a natural play. A play that cannot go through reports
    /// InvalidTarget.
    /// </summary>
    public bool PlayCard(int cardIndex, SpawnPoint dropLocation, ref CardSelectionBehaviour.SelectionError lastSelectionError)
    {
        CardState playCard = pileHand[cardIndex];

        bool didPlayerCast = PlayAnyCard(playCard, dropLocation);
        if (didPlayerCast)
        {
            var discardCardParams = new DiscardCardParams()
            {
                discardCard = playCard,
                wasPlayed = true
            };

            relicManager.InstantApplyOnDiscardRandomRelicEffects(discardCardParams);
            RemoveCardFromHandUI(discardCardParams);
            return didPlayerCast;
        }

        lastSelectionError = CardSelectionBehaviour.SelectionError.InvalidTarget;

        return didPlayerCast;
    }

    /// <summary>
    /// Only targetless or room-targeting cards resolve the selected room; other cards use room -1
    /// and a null room state. Energy is spent before the played callback is invoked. Returns true
    /// once the callbacks are handed over; the effects themselves resolve later through those
    /// callbacks.
    /// </summary>
    public bool PlayAnyCard(CardState cardState, SpawnPoint dropLocation = null, bool ignoreCost = false, bool discardCard = true)
    {
        int selectedRoom = -1;
        RoomState roomState = null;
        if (cardState.GetTargetless() || cardState.GetTargetsRoom())
        {
            selectedRoom = roomManager.GetSelectedRoom();
            roomState = roomManager.GetRoom(selectedRoom);
        }

        bool passesCost = cardState.IsAffordable(playerManager.GetEnergy(), cardStatistics, monsterManager, heroManager, roomState);
        bool passesTestParams = combatManager.TestEffects(cardState.GetEffectStates(), selectedRoom, cardState, null, dropLocation);

        //play effect
        if ((passesCost || ignoreCost) && passesTestParams)
        {
            //spend energy
            if (!ignoreCost)
            {
                // X-cost cards spend all current energy. Example: with 4 energy, 4 is removed and
                // saved as the ember spent on an X card.
                int energy = cardState.IsConsumeRemainingEnergyCostType() ? playerManager.GetEnergy() : cardState.GetCost(cardStatistics, monsterManager, heroManager, roomState);
                playerManager.RemoveEnergy(energy);

                cardStatistics.UpdateCardPlayedCost(cardState: cardState, cost: energy);

                if (cardState.IsConsumeRemainingEnergyCostType())
                {
                    saveManager.SetRunStat(RunStat.StatType.EmberSpentOnXCard, energy);
                }

                Log.Verbose(LogGroups.Gameplay, $"Played card {cardState.GetAssetName()} in room {selectedRoom} at a cost of {energy}");
            }
            else
            {
                Log.Verbose(LogGroups.Gameplay, $"Played card {cardState.GetAssetName()} in room {selectedRoom} at no cost");
            }

            OnCardEffectResolving?.Invoke(true);

            // trigger the card played then discard
            OnCardPlayedCallback?.Invoke(cardState, selectedRoom, dropLocation, true,
                (CardEffectState effectState, CardEffectParams cardEffectParams) =>
                {
                    OnCardPlayedVfx(cardState, roomState, effectState, cardEffectParams);
                },
                (CharacterState characterSummoned, List<CharacterState> targets) =>
                {
                    return OnCardPlayed(cardState, selectedRoom, roomState, dropLocation, characterSummoned, targets, discardCard);
                });
            return true;
        }

        return false;
    }

    /// <summary>
    /// When the effect plays its own VFX, the default damage VFX is turned off for it. A card's own
    /// "Cast" sound cue is used in place of the generic play sound.
    /// </summary>
    private void OnCardPlayedVfx(CardState playCard, RoomState roomState, CardEffectState effectState, CardEffectParams cardEffectParams)
    {
        if (effectState.PlayEffectVfx(cardEffectParams, roomState, vfxManager, saveManager.PreviewMode))
        {
            cardEffectParams.allowPlayingDamageVfx = false;
        }

        CoreSoundEffectData castSoundData = playCard.GetCoreSoundEffectData();
        if (castSoundData && castSoundData.HasCue("Cast"))
        {
            soundManager.PlaySfx("Cast", castSoundData);
        }
        else
        {
            soundManager.PlaySfx("UI_PlayCard");
        }
    }

    /// <summary>
    /// Runs every non-CorruptRestricted trait's pre-play step first and CorruptRestricted traits
    /// last. Each trait is awaited in turn.
    /// </summary>
    public IEnumerator OnPreviewPreCardPlayed(CardState playCard, int selectedRoom, RoomState roomState, SpawnPoint dropLocation, bool discardCard)
    {
        foreach (CardTraitState trait in playCard.GetTraitStates())
        {
            if (!(trait is CardTraitCorruptRestricted))
            {
                yield return trait.OnPreCardPlayed(playCard, this, roomManager, combatManager, relicManager);
            }
        }

        foreach (CardTraitState trait in playCard.GetTraitStates())
        {
            if (trait is CardTraitCorruptRestricted)
            {
                yield return trait.OnPreCardPlayed(playCard, this, roomManager, combatManager, relicManager);
            }
        }
    }

    /// <summary>
    /// Resolves a played card after its effects fire: sound and stats, OnCast card triggers,
    /// monster then hero unit triggers, trait and relic reactions, removal of marked status
    /// effects, then the discard step. It dispatches cardPlayedSignal and ends the effect-resolving
    /// state.
    /// </summary>
    private IEnumerator OnCardPlayed(CardState playCard, int selectedRoom, RoomState roomState, SpawnPoint dropLocation, CharacterState characterSummoned, List<CharacterState> targets, bool discardCard)
    {
        CoreSoundEffectData castSoundData = playCard.GetCoreSoundEffectData();
        if (castSoundData && castSoundData.HasCue("Play"))
        {
            soundManager.PlaySfx("Play", castSoundData);
        }

        cardStatistics.IncrementStat(playCard, CardStatistics.TrackedValueType.TimesPlayed, 1);

        //first store the card upgrades, and then clear the cache so this upgrade is only effective on a played card
        List<CardUpgradeState> nextDrawnTempCardUpgradesCopy = null;
        // Queued temporary upgrades are held back while triggers run, so cards drawn by those
        // triggers do not receive them. They are put back for the discard step. Because the
        // restore replaces the list, upgrades queued during the triggers are dropped whenever a
        // stash was made.
        if (nextDrawnTempCardUpgrades.Count > 0)
        {
            nextDrawnTempCardUpgradesCopy = new List<CardUpgradeState>(nextDrawnTempCardUpgrades);
            nextDrawnTempCardUpgrades.Clear();
        }

        yield return combatManager.ApplyCardTriggers(CardTriggerType.OnCast, playCard, false, -1, ignoreDeadInTargeting: true);
        //need to apply this to both the monster manager and the hero manager.
        yield return FireUnitTriggersForCardPlayed(monsterManager, playCard, selectedRoom);
        yield return FireUnitTriggersForCardPlayed(heroManager, playCard, selectedRoom);

        // First instant response based in traits/relics.
        var discardCardParams = new DiscardCardParams()
        {
            discardCard = playCard,
            wasPlayed = true,
            characterSummoned = characterSummoned
        };

        foreach (CardTraitState trait in discardCardParams.discardCard.GetTraitStates())
        {
            yield return trait.OnCardPlayed(discardCardParams.discardCard, this, roomManager);
        }

        yield return relicManager.ApplyCardPlayedRelicEffects(playCard, selectedRoom, targets);

        // Remove based on ON CAST / STATIC STRIKE conditional.
        ProcessStatusEffectRemovalsAfterCardPlayed(monsterManager);
        ProcessStatusEffectRemovalsAfterCardPlayed(heroManager);

        if (nextDrawnTempCardUpgradesCopy != null)
        {
            nextDrawnTempCardUpgrades = nextDrawnTempCardUpgradesCopy;
        }

        if (discardCard)
        {
            yield return DiscardCard(discardCardParams, true);
        }

        nextDrawnTempCardUpgrades.Clear();
        cardPlayedSignal.Dispatch(playCard);
        OnCardEffectResolving?.Invoke(false);

        cardStatistics.ClearCardPlayedCost(playCard);

        if (!combatManager.GetIsRunningCombat())
        {
            yield return new WaitWhile(() => { return true; });
        }
    }

    /// <summary>
    /// Removes every status stack marked for removal after a card play, on characters that are not
    /// destroyed, and clears the mark. The loop goes over a separately filled list, so removing
    /// does not change the collection being looped over.
    /// </summary>
    private void ProcessStatusEffectRemovalsAfterCardPlayed(ICharacterManager charManager)
    {
        for (int i = 0; i < charManager.GetNumCharacters(); ++i)
        {
            CharacterState charState = charManager.GetCharacter(i);
            if (!charState.IsDestroyed)
            {
                List<CharacterState.StatusEffectStack> currentStatusEffects = new List<CharacterState.StatusEffectStack>();
                charState.GetStatusEffects(out currentStatusEffects);
                foreach (CharacterState.StatusEffectStack statusStack in currentStatusEffects)
                {
                    if (statusStack.State.GetMarkForRemovalAfterCardPlayed())
                    {
                        charState.RemoveStatusEffect(statusStack.State.GetStatusId(), false);
                        statusStack.State.SetMarkForRemovalAfterCardPlayed(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This need to happen seperately from regular Queue Triggers since monsters can 
    /// cast cards in response to a card being played.
    /// </summary>
    public IEnumerator FireUnitTriggersForCardPlayed(ICharacterManager characterManager, CardState playedCard, int playedRoom, List<CharacterState> overrideCharacterList = null)
    {
        for (int i = 0; i < characterManager.GetNumCharacters(); i++)
        {
            CharacterState character = characterManager.GetCharacter(i);

            switch (playedCard.GetCardType())
            {
                case CardType.Spell:
                    if (overrideCharacterList != null)
                    {
                        if (character != null && !character.IsDestroyed && character.IsAlive && overrideCharacterList.Contains(character))
                        {
                            combatManager.QueueTrigger(character, CharacterTriggerData.Trigger.CardSpellPlayed, true);
                        }
                    }
                    else if (playedCard.CharacterInRoomAtTimeOfCardPlay(character))
                    {
                        combatManager.QueueTrigger(character, CharacterTriggerData.Trigger.CardSpellPlayed, true);
                    }
                    break;
                case CardType.Monster:
                    if (CanCardCharacterTriggerRally(playedCard))
                    {
                        if (overrideCharacterList != null)

                        {
                            if (character != null && !character.IsDestroyed && character.IsAlive && overrideCharacterList.Contains(character))
                            {
                                combatManager.QueueTrigger(character, CharacterTriggerData.Trigger.CardMonsterPlayed, true);
                            }
                        }
                        else if (playedCard.CharacterInRoomAtTimeOfCardPlay(character))
                        {
                            combatManager.QueueTrigger(character, CharacterTriggerData.Trigger.CardMonsterPlayed, true);
                        }

                    }
                    break;
                    // No default case as we don't want to do anything so we straight continue in the for loop.
            }

            if (playedCard.HasTrait(typeof(CardTraitCorruptState)) && playedCard.CharacterInRoomAtTimeOfCardPlay(character))
            {
                combatManager.QueueTrigger(character, CharacterTriggerData.Trigger.CardCorruptPlayed, true);
            }
        }
        yield return combatManager.RunTriggerQueue();
    }

    /// <summary>
    /// Returns true when the all-subtypes relic effect is present or the character is a champion.
    /// Otherwise it is false only when the spawned character has an OnEaten trigger.
    /// </summary>
    private bool CanCardCharacterTriggerRally(CardState cardState)
    {
        CharacterData playCardCharacterData = cardState.GetSpawnCharacterData();
        //If the play rally all monsters relic is playing, allow all monster cards to trigger a rally
        if (relicManager.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null)
        {
            return true;
        }

        //If the monster is a champion monster, we still always want to apply the rally.
        if (playCardCharacterData.IsChampion())
        {
            return true;
        }

        foreach (CharacterTriggerData trigger in playCardCharacterData.GetTriggers())
        {
            if (trigger.GetTrigger() == CharacterTriggerData.Trigger.OnEaten)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Snapshots stand-by cards whose condition names a return pile, then moves each to that pile,
    /// runs its return callback, drops it from stand-by and applies post-discard relics. The
    /// condition is evaluated again when the card is processed. The character is passed only when a
    /// monster left play.
    /// </summary>
    private IEnumerator CheckStandByConditions(CharacterState character = null)
    {
        var toProcessCardsStandByConditions = new List<CardState>();

        foreach (var kvp in pileStandBy)
        {
            if (kvp.Value != null && kvp.Value.GetReturnLocation() != CardPile.KeepInStandBy)
            {
                toProcessCardsStandByConditions.Add(kvp.Key);
            }
        }

        foreach (CardState card in toProcessCardsStandByConditions)
        {
            if (pileStandBy.ContainsKey(card))
            {
                if (!standbyCardsBeingProcessed.Contains(card))
                {
                    standbyCardsBeingProcessed.Add(card);
                    CardPile returnLocation = pileStandBy[card].GetReturnLocation();
                    card.ClearRemoveFromStandByPileOverride();
                    // Removed first because MoveToStandByPile can already have listed the card as
                    // exhausted. This keeps the card from appearing twice when it goes back there.
                    exhaustedCards.Remove(card);
                    if (returnLocation == CardPile.DeckPile)
                    {
                        pileDeck.Add(card);
                    }
                    else if (returnLocation == CardPile.DiscardPile)
                    {
                        pileDiscard.Add(card);
                    }
                    else if (returnLocation == CardPile.ExhaustedPile)
                    {
                        exhaustedCards.Add(card);
                        cardStatistics.IncrementStat(card, CardStatistics.TrackedValueType.TimesExhausted, 1);

                        // Monster cards returned because a monster was removed skip the exhaust
                        // triggers. Other returns run the card's OnExhausted triggers and then the
                        // CardExhausted trigger for every character in the selected room.
                        if (card.GetCardType() != CardType.Monster || character == null)
                        {
                            yield return combatManager.ApplyCardTriggers(CardTriggerType.OnExhausted, card, true, roomManager.GetSelectedRoom(), true);

                            // Run OnExhausted triggers for characters in the current room
                            List<CharacterState> affectedCharacters = new List<CharacterState>();
                            heroManager.AddCharactersInRoomToList(affectedCharacters, roomManager.GetSelectedRoom());
                            monsterManager.AddCharactersInRoomToList(affectedCharacters, roomManager.GetSelectedRoom());
                            foreach (CharacterState affectedCharacter in affectedCharacters)
                            {
                                yield return combatManager.QueueAndRunTrigger(affectedCharacter, CharacterTriggerData.Trigger.CardExhausted);
                            }

                            // If the StandBy condition is met, it should keep priority.
                            if (!pileStandBy.ContainsKey(card))
                            {
                                standbyCardsBeingProcessed.Remove(card);
                                continue;
                            }
                        }
                    }
                    else if (returnLocation == CardPile.EatenPile)
                    {
                        eatenCards.Add(card);
                    }
                    else if (returnLocation == CardPile.HandPile)
                    {
                        pileHand.Insert(0, card);
                        handUI.DrawCard(card, 0f, false);
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, string.Format(
                                "Trying to return {0} to pile {1}, which is invalid. Card will be lost.",
                                card, returnLocation));
                    }

                    yield return pileStandBy[card].OnReturned(card, returnLocation, character);

                    pileStandBy.Remove(card);

                    relicManager.ApplyOnPostDiscardRelicEffects(card);
                    standbyCardsBeingProcessed.Remove(card);
                }
            }
        }
        if (toProcessCardsStandByConditions.Count > 0)
        {
            DispatchCardPilesChangedSignal();
        }

        toProcessCardsStandByConditions.Clear();
    }

    /// <summary>
    /// Walks the live hand from the end because each discard removes the card from pileHand. Each
    /// card's animation delay grows by the configured step. The room selected at the start is
    /// selected again at the end.
    /// </summary>
    public IEnumerator DiscardHand()
    {
        List<CardState> cardsInHand = GetHand();

        var discardCardParams = new DiscardCardParams()
        {
            handDiscarded = true
        };

        int selectedRoom = roomManager.GetSelectedRoom();
        for (int i = cardsInHand.Count - 1; i >= 0; i--)
        {
            discardCardParams.discardCard = cardsInHand[i];
            yield return DiscardCard(discardCardParams, false);
            discardCardParams.effectDelay += allGameData.GetBalanceData().GetAnimationTimingData().handDiscardAnimationDelay;
        }

        yield return roomManager.GetRoomUI().SetSelectedRoom(selectedRoom);
    }

    /// <summary>
    /// A hand discard sends the card straight to the discard pile with post-discard relics. Any
    /// other removal parks the card in the discard buffer, at most once. The hand index is read
    /// before any list changes so the UI removes the matching card.
    /// </summary>
    private void RemoveCardFromHandUI(DiscardCardParams discardCardParams)
    {
        int cardIndex = pileHand.IndexOf(discardCardParams.discardCard);

        if (discardCardParams.handDiscarded)
        {
            pileDiscard.Add(discardCardParams.discardCard);
            relicManager.ApplyOnPostDiscardRelicEffects(discardCardParams.discardCard);
        }
        else if (!pileDiscardBuffer.Contains(discardCardParams.discardCard))
        {
            pileDiscardBuffer.Add(discardCardParams.discardCard);
        }

        if (pileHand.Contains(discardCardParams.discardCard))
        {
            pileHand.RemoveAt(cardIndex);
            HandUI.DiscardEffect discardEffect = discardCardParams.wasPlayed ? discardCardParams.discardCard.GetDiscardEffectWhenPlayed(relicManager, discardCardParams.outSuppressTraitOnDiscard) : HandUI.DiscardEffect.Default;
            handUI.RemoveCard(cardIndex, discardCardParams.wasPlayed, discardCardParams.handDiscarded, discardEffect, discardCardParams.effectDelay, cardDiscarded: discardCardParams.discardCard, triggeredByCard: discardCardParams.triggeredByCard);
        }
    }

    /// <summary>
    /// Pays card trait validations and puts into discard if successful.
    /// </summary>
    public IEnumerator DiscardCard(DiscardCardParams discardCardParams, bool fromNaturalPlay = false)
    {
        //discard possible traits given combat context here.
        if (!discardCardParams.handDiscarded)
        {
            pileDiscardBuffer.Remove(discardCardParams.discardCard);
            pileDiscard.Add(discardCardParams.discardCard);
        }
        else
        {
            // If a trait keeps the card from being discarded, stop here.
            foreach (CardTraitState trait in discardCardParams.discardCard.GetTraitStates())
            {
                if (!trait.GetIsDiscardable())
                {
                    yield break;
                }
            }
        }

        cardStatistics.IncrementStat(discardCardParams.discardCard, CardStatistics.TrackedValueType.TimesDiscarded, 1);

        yield return combatManager.ApplyCardTriggers(CardTriggerType.OnDiscard, discardCardParams.discardCard, false, roomManager.GetSelectedRoom(), true);

        // Treasure triggers fire only for cards that were neither played nor discarded with the
        // hand.
        if (!discardCardParams.wasPlayed && !discardCardParams.handDiscarded)
        {
            yield return combatManager.ApplyCardTriggers(CardTriggerType.OnTreasure, discardCardParams.discardCard, false, roomManager.GetSelectedRoom(), true);
        }

        //handle random on discard effect
        yield return relicManager.ApplyOnDiscardRelicEffects(discardCardParams);
        relicManager.HandleDiscardModifierRelicEffects(discardCardParams.discardCard, discardCardParams);

        if (discardCardParams.discardCard.IsMonsterCard() && discardCardParams.wasPlayed)
        {
            RemoveFromStandByCondition condition = new RemoveFromStandByCondition(() => { return CheckMonsterRemoveFromStandByCondition(discardCardParams.characterSummoned); }, OnMonsterCardReturned);
            MoveToStandByPile(discardCardParams.discardCard, discardCardParams.wasPlayed, false, condition, discardCardParams);
        }
        else
        {
            if (!pileStandBy.ContainsKey(discardCardParams.discardCard) && !fromNaturalPlay) //we don't want to discard if the card is still on standby
            {
                // A treasure card discarded because of another card is treated as played for its
                // removal effect, and it waits on the treasure delay instead of the trigger delay.
                bool isTreasureCard = discardCardParams.triggeredByCard && discardCardParams.discardCard.HasTrait(typeof(CardTraitTreasure));
                if (isTreasureCard)
                {
                    // Treasure belongs better in play pile.
                    discardCardParams.wasPlayed = true;
                }

                RemoveCardFromHandUI(discardCardParams);

                // If the card is being removed along with another card, often times via a trait, 
                // adjust the visual delay to be the card trigger discard delay duration.
                if (discardCardParams.triggeredByCard)
                {
                    if (isTreasureCard)
                    {
                        yield return new WaitForSeconds(allGameData.GetBalanceData().GetAnimationTimingData().cardTreasureDiscardDelayDuration);
                    }
                    else
                    {
                        yield return new WaitForSeconds(allGameData.GetBalanceData().GetAnimationTimingData().cardTriggerDiscardDelayDuration);
                    }
                }
            }

        }

        //card effects
        if (discardCardParams.wasPlayed)
        {
            discardCardParams.discardCard.IncrementPlayCount();
        }

        IEnumerable<CardTraitState> traitStates = discardCardParams.discardCard.GetTraitStates();
        foreach (CardTraitState trait in traitStates)
        {
            // Skips only traits of the suppressed type. When no type is given, every trait runs.
            if (discardCardParams.outSuppressTraitOnDiscard == null || discardCardParams.outSuppressTraitOnDiscard != trait.GetType())
            {
                yield return trait.OnCardDiscarded(discardCardParams, this, relicManager, combatManager, roomManager, saveManager);
            }
        }

        RoomState roomState = roomManager.GetRoom(roomManager.GetSelectedRoom());
        roomState.UpdateCardManagerRoomStateModifiers(discardCardParams.discardCard, false);
        discardCardParams.discardCard.OnCardDiscarded();

        //check the various stand by piles
        yield return CheckStandByConditions(null);

        // after animations
        DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// Each card in hand with an OnUnplayed trigger gets, in turn, a pause, its triggers, a
    /// play-style animation and sound, then another pause before the hand is repositioned. Cards
    /// without the trigger are skipped with no delay.
    /// </summary>
    public IEnumerator TriggerOnUnplayedCardsInHand()
    {
        List<CardState> cardsInHand = GetHand();
        foreach (CardState cardInHand in cardsInHand)
        {
            if (cardInHand.HasTriggerType(CardTriggerType.OnUnplayed))
            {
                yield return new WaitForSeconds(allGameData.GetBalanceData().GetAnimationTimingData().preDiscardReservePause);
                yield return combatManager.ApplyCardTriggers(CardTriggerType.OnUnplayed, cardInHand, false, roomManager.GetSelectedRoom(), true);
                Tween absorbReservedCardVfx = GetCardInHand(cardInHand).AnimatePlay(false, 0f);
                CoreSoundEffectData reserveSoundData = cardInHand.GetCoreSoundEffectData();
                if (reserveSoundData && reserveSoundData.HasCue("Reserve"))
                {
                    soundManager.PlaySfx("Reserve", reserveSoundData);
                }
                yield return absorbReservedCardVfx.WaitForCompletion();
                yield return new WaitForSeconds(allGameData.GetBalanceData().GetAnimationTimingData().postDiscardReservePause);
                handUI.RepositionCards();
            }
        }
    }

    public IEnumerator OnMonsterCardReturned(CardState cardState, CardPile cardPile, CharacterState characterState)
    {
        yield return relicManager.ApplyOnMonsterCardReturnedRelicEffects(cardState, cardPile, characterState);
    }

    /// <summary>
    /// A living character keeps its card on stand-by. Once dead or at 0 HP, the spawner card's
    /// override pile wins when it has one. Otherwise the card goes to the eaten pile if the
    /// character was eaten, or to the exhausted pile if not.
    /// </summary>
    public CardPile CheckMonsterRemoveFromStandByCondition(CharacterState character)
    {
        if (character.IsDead || character.GetHP() <= 0)
        {
            CardState card = character.GetSpawnerCard();
            CardPile cardPile;
            if (card != null && card.GetRemoveFromStandByPileOverride(out cardPile))
            {
                if (cardPile == CardPile.None)
                {
                    Log.Error(LogGroups.Gameplay, $"Card for {character} is trying to be returned to the {CardPile.None} pile! Coroutine stack:\n[{CoroutineController.CurrentExecuting?.PrintStack("|")}]");
                }
                return cardPile;
            }
            return character.GetWasKilledFromEaten() ? CardPile.EatenPile : CardPile.ExhaustedPile;
        }

        return CardPile.KeepInStandBy;
    }

    /// <summary>
    /// Takes the card out of deck, hand and discard, warning if it was in none of them. The first
    /// stand-by condition given for a card is kept; later calls do not replace it. When
    /// wasExhausted is true, the card is also listed as exhausted while on stand-by.
    /// </summary>
    public void MoveToStandByPile(CardState cardState, bool wasPlayed, bool wasExhausted, RemoveFromStandByCondition condition = null, DiscardCardParams discardParams = null, HandUI.DiscardEffect overrideDiscardEffect = HandUI.DiscardEffect.None)
    {
        bool wasInDeck = pileDeck.Remove(cardState);
        // The index is read before the removal so the hand UI removes the same slot.
        int cardIndex = pileHand.IndexOf(cardState);
        bool wasInHand = pileHand.Remove(cardState);
        bool wasInDiscard = pileDiscard.Remove(cardState);

        if (!wasInDeck && !wasInHand && !wasInDiscard)
        {
            Log.Warning(LogGroups.Gameplay, "Attempted to move card [{0}] to StandBy pile when the card does not exist in the player's deck!", cardState.GetCardDataID());
        }
        if (!pileStandBy.ContainsKey(cardState))
        {
            pileStandBy.Add(cardState, condition);
        }

        if (wasInHand)
        {
            HandUI.DiscardEffect discardEffect = cardState.GetDiscardEffectWhenPlayed(relicManager, null);
            if (overrideDiscardEffect != HandUI.DiscardEffect.None)
            {
                discardEffect = overrideDiscardEffect;
            }
            bool drawnFromHand = discardParams?.handDiscarded ?? false;
            bool triggeredByCard = discardParams?.triggeredByCard ?? false;
            handUI.RemoveCard(cardIndex, wasPlayed, drawnFromHand, discardEffect, 0.0f, cardDiscarded: cardState, triggeredByCard);
        }
        if (wasExhausted)
        {
            exhaustedCards.Add(cardState);
            cardStatistics.IncrementStat(cardState, CardStatistics.TrackedValueType.TimesExhausted, 1);
        }

        DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// Returns false unless the card is exhausted or eaten. Otherwise it resets exhaust trait state
    /// and clears the card from the exhausted, eaten and stand-by lists. With addToDeck, the card
    /// is appended to the end of the deck, which is the first place a draw looks.
    /// </summary>
    public bool RestoreExhaustedOrEatenCard(CardState card, bool addToDeck = true)
    {
        if (!exhaustedCards.Contains(card) && !eatenCards.Contains(card))
        {
            return false;
        }

        foreach (CardTraitState trait in card.GetTraitStates())
        {
            if (trait is CardTraitExhaustState)
            {
                trait.OnTraitStateReset();
            }
        }

        exhaustedCards.Remove(card);
        eatenCards.Remove(card);
        pileStandBy.Remove(card);

        if (addToDeck)
        {
            pileDeck.Add(card);
        }

        DispatchCardPilesChangedSignal();
        return true;
    }

    /// <summary>
    /// The card must be in the hand: IndexOf returns -1 otherwise, and RemoveAt(-1) throws.
    /// Appending puts the card on top of the deck for the next draw.
    /// </summary>
    public bool MoveCardFromHandToTopOfDeck(CardState card)
    {
        int cardIndex = pileHand.IndexOf(card);
        pileHand.RemoveAt(cardIndex);
        handUI.MoveCardFromHandToDeck(cardIndex, true, 0.0f);
        pileDeck.Add(card);

        DispatchCardPilesChangedSignal();
        return true;
    }

    public bool IsCardInExhaustPile(CardState card)
    {
        return exhaustedCards.Contains(card);
    }

    public bool IsCardInEatenPile(CardState card)
    {
        return eatenCards.Contains(card);
    }

    /// <summary>
    /// Restores the card at index 0, which is the one that has been in the exhausted list longest,
    /// since new exhausted cards are appended.
    /// </summary>
    public bool RestoreNextExhaustedCard()
    {
        if (exhaustedCards.Count <= 0)
        {
            return false;
        }

        CardState card = exhaustedCards[0];
        return RestoreExhaustedOrEatenCard(card);
    }

    /// <summary>
    /// Removes the card from the saved deck and from the discard buffer, discard and exhausted
    /// piles. It then records it as purged before purge relic effects run.
    /// </summary>
    public IEnumerator PurgeCard(CardState cardState)
    {
        Log.Verbose(LogGroups.Gameplay, $"Purging card {cardState.GetAssetName()}");
        saveManager.RemoveCardFromDeck(cardState);

        pileDiscardBuffer.Remove(cardState);
        pileDiscard.Remove(cardState);
        exhaustedCards.Remove(cardState);
        purgedCards.Add(cardState);

        yield return relicManager.ApplyOnPurgeRelicEffects(cardState);
        DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// Describes one discard for DiscardCard and RemoveCardFromHandUI. wasPlayed and handDiscarded
    /// choose the pile path and triggers. effectDelay staggers the animation.
    /// outSuppressTraitOnDiscard names a trait type whose discard step is skipped.
    /// characterSummoned feeds the monster stand-by condition.
    /// </summary>
    public class DiscardCardParams
    {
        public CardState discardCard;
        public bool wasPlayed;
        public bool handDiscarded;
        public float effectDelay;
        public CharacterState characterSummoned;
        public Type outSuppressTraitOnDiscard;
        public bool triggeredByCard;
        public CardState triggeredCard;
    }

    public class AddCardUpgradingInfo
    {
        /// <summary>
        /// When true, upgrades are added to the card's temporary modifiers; otherwise they are
        /// applied as permanent upgrades.
        /// </summary>
        public bool tempCardUpgrade;

        public List<CardUpgradeData> upgradeDatas = new List<CardUpgradeData>();

        //the source card reference in which this upgradeless card is trying to copy upgrade from
        public CardState upgradingCardSource;

        //used for duplicating cards -- when we use a card effect that has special handling for card upgrades and card mods.
        public CardState copyModifiersFromCard;

        //ignore the temp upgrades even when copyModifiersFromCard set
        public bool ignoreTempUpgrades;
    }

    /// <summary>
    /// Creates a card and places it in the target pile with a move animation. Non-permanent cards
    /// are refused when the hand is full. A permanent card meant for a full hand is put on stand-by
    /// as exhausted instead. Cards added to the hand stay hidden until the animation callback
    /// reveals them.
    /// </summary>
    public CardState AddCard(CardData cardData, CardPile targetPile, int currentCardIndex = 1, int maxCardsToShowcase = 1,
        bool fromRelic = false, bool permanent = false, AddCardUpgradingInfo addCardUpgradingInfo = null)
    {
        if (cardData != null)
        {
            if (targetPile == CardPile.HandPile && !GetBelowHandSize() && !permanent)
            {
                ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError.HandFull);
                return null;
            }

            CardState card = null;
            // Permanent cards are created through the save manager so they stay in the run deck.
            // Temporary ones get relic modifiers here because they never pass through SetupCards.
            if (permanent)
            {
                // This will add the card to the deck's card state.
                // The saveManager owns the card state until the run is complete or otherwise whiped.
                card = saveManager.AddCardToDeck(cardData);
            }
            else
            {
                // This creates a card state only the card manager will own.
                card = new CardState(cardData, relicManager, saveManager, cardStatistics != null);
                nonPermanentPile.Add(card);
                relicManager.ApplyCardStateModifiers(card);
            }

            ProcessAddCardUpgrades(addCardUpgradingInfo, card);

            // These checks only log; the card is still added.
            if (pileDeck.Contains(card))
            {
                Log.Error(LogGroups.Gameplay, "CardState already exists in deck!");
            }
            if (pileHand.Contains(card))
            {
                Log.Error(LogGroups.Gameplay, "CardState already exists in hand!");
            }
            if (pileDiscard.Contains(card))
            {
                Log.Error(LogGroups.Gameplay, "CardState already exists in discard!");
            }

            saveManager.GetMetagameSave().MarkCardDiscovered(cardData);

            List<CardState> updatedPile = null;
            Vector3 cardTargetPosition = new Vector3();
            Vector3 cardTargetRotation = Vector3.zero;
            HandUI.DiscardEffect discardEffect = HandUI.DiscardEffect.Default;
            switch (targetPile)
            {
                case CardPile.DeckPile:
                // DeckPile inserts at index 0, the bottom of the deck. DeckPileTop appends to the
                // end, so the card is drawn next. DeckPileRandom inserts at a position drawn from
                // the battle random stream.
                case CardPile.DeckPileTop:
                case CardPile.DeckPileRandom:
                    updatedPile = pileDeck;
                    cardTargetPosition = gameScreen.GetDrawPileLocation(true);
                    break;
                case CardPile.DiscardPile:
                    updatedPile = pileDiscard;
                    cardTargetPosition = gameScreen.GetDiscardPileLocation(true);
                    break;
                case CardPile.HandPile:
                    // If the hand is at capacity put it on stand-by.
                    if (GetBelowHandSize())
                    {
                        updatedPile = pileHand;
                        cardTargetPosition = handUI.GetIntendedNewCardPosition();
                        discardEffect = HandUI.DiscardEffect.None;
                    }
                    else if (permanent)
                    {
                        this.MoveToStandByPile(card, false, true);
                        cardTargetPosition = gameScreen.GetDiscardPileLocation(true);
                        discardEffect = HandUI.DiscardEffect.Exhausted;
                    }
                    break;
                default:
                    Log.Error(LogGroups.Gameplay, string.Format("Cannot get pile information for {0}.", targetPile));
                    return null;
            }

            CardAnimator.GetAssociatedCardTransform transformRetrieval = null;
            //handle the card rendering and keep the card in the pending added hand cards if it's in the hand pile
            if (updatedPile == pileHand)
            {
                updatedPile?.Insert(0, card);
                CardUI newCardUI = handUI.DrawCard(card, 0.0f, true);
                relicManager.ApplyCardAddedToHandRelicEffects(card);

                pendingAddedHandCards.Add(card, newCardUI);
                // We do not want it to display in the hand yet as is not "Drawn" it is added in. Let the animation handle that.
                pendingAddedHandCards[card]?.SetCardVisibleAndInteractable(false);

                RoomState roomState = roomManager.GetRoom(roomManager.GetSelectedRoom());
                roomState.UpdateCardManagerRoomStateModifiers(card, true);
                cardTargetPosition = handUI.GetTransformedCardPosition(newCardUI);
                cardTargetRotation = newCardUI.transform.localEulerAngles;
                transformRetrieval = () => new CardAnimator.CardTransformData()
                {
                    position = handUI.GetTransformedCardPosition(newCardUI),
                    rotation = newCardUI.transform.localEulerAngles,
                    scale = handUI.CardUIScale
                };

                // Added hand cards run OnCardDrawn traits just like drawn cards, but they skip the
                // draw stats, draw relics and queued temporary upgrades that DrawSpecificCard
                // applies.
                foreach (CardTraitState trait in card.GetTraitStates())
                {
                    trait.OnCardDrawn(card, this, playerManager, monsterManager);
                }
            }
            else
            {
                if (targetPile == CardPile.DeckPileTop)
                {
                    updatedPile?.Add(card);
                }
                else if (targetPile == CardPile.DeckPileRandom)
                {
                    int randomIndex = RandomManager.Range(0, updatedPile.Count, RngId.Battle);
                    updatedPile?.Insert(randomIndex, card);
                }
                else
                {
                    updatedPile?.Insert(0, card);
                }

                // Counted as being added so the deck count shown leaves the card out until its
                // animation completes.
                if (updatedPile == pileDeck)
                {
                    cardsBeingAdded.Add(card);
                }
            }

            CardAnimator.CardAnimationParameters addCardMovementAnimationInformation = CardAnimator.CardAnimationParameters.FromCardState(card, handUI, cardTargetPosition, cardTargetRotation, discardEffect);
            addCardMovementAnimationInformation.currentCardIndex = currentCardIndex;
            addCardMovementAnimationInformation.maxCardsToShowcase = maxCardsToShowcase;
            addCardMovementAnimationInformation.transformRetrieval = transformRetrieval;
            addCardMovementAnimationInformation.startSide = fromRelic ? CardAnimator.Side.Left : CardAnimator.Side.Right;
            // On completion, a hand card is made visible; it can be interacted with unless the
            // hand is hidden. The default card is focused when the combat manager is waiting for
            // input. In all cases the card leaves cardsBeingAdded and the counts are re-sent.
            addCardMovementAnimationInformation.animCompleteCallback = () =>
            {
                if (updatedPile == pileHand)
                {
                    if (pendingAddedHandCards.TryGetValue(card, out CardUI cachedCardUI))
                    {
                        pendingAddedHandCards.Remove(card);

                        bool isInteractable = true;
                        if (handUI != null)
                        {
                            isInteractable = handUI.CurrentState != HandUI.HandState.Hidden;
                        }
                        cachedCardUI?.SetCardVisibleAndInteractable(isInteractable, handUI);

                        // Highlight the first card if we are waiting for input.
                        if (combatManager.AllowExternalInput)
                        {
                            handUI?.GetSelectionBehaviour().FocusDefaultCard(true);
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, "Card not found in in pending added cards.");
                    }
                }

                cardsBeingAdded.Remove(card);
                DispatchCardPilesChangedSignal();
            };

            CardAnimator.DoCardMovementAnimation.Dispatch(addCardMovementAnimationInformation);

            return card;
        }
        else
        {
            Log.Error(LogGroups.Gameplay, "CardManager tried to add a NULL single battle card!");
        }

        return null;
    }

    public bool IsCardInHand(CardState cardState)
    {
        return pileHand.Contains(cardState);
    }

    public void AnimateRestoreExhaustedCard(CardState card, int currentCardIndex, int maxCards)
    {
        CardAnimator.CardAnimationParameters addCardMovementInformation = CardAnimator.CardAnimationParameters.FromCardState(card, handUI, gameScreen.GetDrawPileLocation(true), Vector3.zero, HandUI.DiscardEffect.Default);
        addCardMovementInformation.currentCardIndex = currentCardIndex;
        addCardMovementInformation.maxCardsToShowcase = maxCards;
        CardAnimator.DoCardMovementAnimation.Dispatch(addCardMovementInformation);
    }

    /// <summary>
    /// Applies each non-null upgrade data unless a trait on the source card vetoes it. Surviving
    /// upgrades become temporary or permanent depending on tempCardUpgrade. When
    /// copyModifiersFromCard is set, its permanent upgrades are then copied, and its temporary ones
    /// too unless ignoreTempUpgrades is set.
    /// </summary>
    private void ProcessAddCardUpgrades(AddCardUpgradingInfo addCardUpgradingInfo, CardState addToCardState)
    {
        if (addCardUpgradingInfo == null)
        {
            return;
        }

        if (addCardUpgradingInfo.upgradeDatas != null && addCardUpgradingInfo.upgradeDatas.Count > 0)
        {
            //apply temp upgrades to card if necessary
            foreach (CardUpgradeData upgradeData in addCardUpgradingInfo.upgradeDatas)
            {
                if (upgradeData == null)
                {
                    continue;
                }

                CardUpgradeState newUpgrade = new CardUpgradeState();
                newUpgrade.Setup(upgradeData, false);

                //check to see if we can allow this upgrade first
                bool upgradeSuccess = true;
                if (addCardUpgradingInfo.upgradingCardSource != null)
                {
                    foreach (CardTraitState trait in addCardUpgradingInfo.upgradingCardSource.GetTraitStates())
                    {
                        upgradeSuccess = upgradeSuccess && trait.OnCardBeingUpgraded(addToCardState, addCardUpgradingInfo.upgradingCardSource, this, newUpgrade);
                    }
                }

                if (upgradeSuccess)
                {
                    if (addCardUpgradingInfo.tempCardUpgrade)
                    {
                        addToCardState.GetTemporaryCardStateModifiers().AddUpgrade(newUpgrade);
                        addToCardState.UpdateCardBodyText();
                    }
                    else
                    {
                        addToCardState.Upgrade(newUpgrade, saveManager, false);
                    }
                }
            }
        }

        if (addCardUpgradingInfo.copyModifiersFromCard != null)
        {
            List<string> previouslyAppliedUpgradeIds = new List<string>();
            // When both cards share card data, the data's own upgrade IDs are collected and passed
            // to both copy calls as already applied.
            if (addToCardState.GetCardDataID() == addCardUpgradingInfo.copyModifiersFromCard.GetCardDataID())
            {
                List<CardUpgradeData> addCardData = this.allGameData.FindCardData(addToCardState.GetCardDataID()).GetUpgradeData();
                foreach (CardUpgradeData datum in addCardData)
                {
                    previouslyAppliedUpgradeIds.Add(datum.GetID());
                }
            }

            addToCardState.CopyPermanentUpgrades(addCardUpgradingInfo.copyModifiersFromCard.GetCardStateModifiers(), this.allGameData, this.saveManager, previouslyAppliedUpgradeIds);
            if (!addCardUpgradingInfo.ignoreTempUpgrades)
            {
                addToCardState.CopyTemporaryUpgrades(addCardUpgradingInfo.copyModifiersFromCard.GetTemporaryCardStateModifiers(), this.allGameData, this.saveManager, previouslyAppliedUpgradeIds);
            }
        }
    }

    public void ShowHandCardVFX(CardState cardState, HandUI.HandVFX vfxType)
    {
        CardUI cardUIInHand = GetCardInHand(cardState);
        if (cardUIInHand != null)
        {
            CardAnimator.DoHandCardVFX.Dispatch(cardUIInHand, vfxType);
        }
    }

    /// <summary>
    /// Only the freeze effect has a configured duration; every other effect type returns zero.
    /// </summary>
    public float GetHandCardVfxDuration(HandUI.HandVFX vfxType)
    {
        if (vfxType == HandUI.HandVFX.Freeze)
        {
            return allGameData.GetBalanceData().GetAnimationTimingData().cardFrozenAnimationDuration;
        }
        return 0.0f;
    }

    /// <summary>
    /// Updates the body text before refreshing the hand card so the UI shows the new trait. The
    /// refresh can be skipped when callers batch several changes.
    /// </summary>
    public void AddTemporaryTraitToCard(CardState cardState, CardTraitData cardTraitData, bool refreshCard = true, bool ignoreUpgrades = false)
    {
        cardState.AddTemporaryTrait(cardTraitData, this, ignoreUpgrades);
        cardState.UpdateCardBodyText();

        if (refreshCard)
        {
            RefreshCardInHand(cardState, true);
        }
        relicManager.ApplyOnCardTraitAddedRelicEffects(cardState, cardTraitData);
    }

    public void RemoveTemporaryTraitFromCard(CardState cardState, CardTraitData cardTraitData)
    {
        cardState.RemoveTemporaryTrait(cardTraitData);
        cardState.UpdateCardBodyText();

        RefreshCardInHand(cardState, true);
    }

    /// <summary>
    /// The queued upgrade applies to every card drawn until the current card play's discard step
    /// finishes, not just to one card. Example: one queued upgrade and a draw of 2 upgrades both
    /// cards.
    /// </summary>
    public void AddTempCardUpgradeToNextDrawnCard(CardUpgradeState upgradeState)
    {
        nextDrawnTempCardUpgrades.Add(upgradeState);
    }

    /// <summary>
    /// Empties the hand UI and every pile list, including stand-by and purged.
    /// </summary>
    public void ClearCards()
    {
        handUI.ClearCards();
        pileDeck.Clear();
        pileHand.Clear();
        pileDiscardBuffer.Clear();
        pileDiscard.Clear();
        nonPermanentPile.Clear();
        exhaustedCards.Clear();
        purgedCards.Clear();
        pileStandBy.Clear();
        eatenCards.Clear();
    }

    public void UpdatePersistentEffects()
    {
        List<CardState> cards = saveManager.GetDeckState();
        foreach (CardState cardState in cards)
        {
            cardState.ResetEffects();
        }
    }

    /// <summary>
    /// Clears battle state, then resets play counts, traits and temporary modifiers on the saved
    /// deck. Relic card modifiers are applied last, so they land on the freshly reset cards.
    /// </summary>
    public void OnScenarioCompleteReset()
    {
        this.drawCountModifier = 0;
        ClearCards();
        this.ResetScenarioPlayCount();
        this.ResetCardTraitStates();


        List<CardState> appliedCardOrderedDeck = saveManager.GetDeckState();
        foreach (CardState card in appliedCardOrderedDeck)
        {
            card.ResetTemporaryCardModifiers(this.saveManager);
        }
        relicManager.ApplyCardStateModifiers(appliedCardOrderedDeck);
    }

    private void ResetScenarioPlayCount()
    {
        List<CardState> deckOfCards = saveManager.GetDeckState();
        foreach (CardState card in deckOfCards)
        {
            card.ResetPlayCount();
        }
    }

    private void ResetCardTraitStates()
    {
        List<CardState> deckOfCards = saveManager.GetDeckState();
        foreach (CardState card in deckOfCards)
        {
            card.ResetTraits();
        }
    }

    /// <summary>
    /// Energy changes affect whether cards can be afforded, so every hand card UI is refreshed.
    /// </summary>
    public void HandleEnergyChanged(int newEnergy)
    {
        handUI.UpdateAllCardUIs();
    }

    public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
    {
        if (character.GetTeamType() == Team.Type.Monsters)
        {
            handUI.UpdateAllCardUIs();
        }
        yield break;
    }

    /// <summary>
    /// Only monster removals check stand-by. The removed character is passed through so its card's
    /// condition can see the death, and so exhaust triggers are skipped for monster cards.
    /// </summary>
    public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
    {
        if (character.GetTeamType() == Team.Type.Monsters)
        {
            yield return CheckStandByConditions(character);
        }
    }

    public IEnumerator NoMoreHeroes()
    {
        yield break;
    }

    public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect) { }

    public void RoomSelectionChanged(int prevSelection, int newSelection, RoomState.SelectionMode mode)
    {
        UpdateRoomSelectionRoomModifierEffects(prevSelection, newSelection);
        handUI.UpdateAllCardUIs();
    }

    /// <summary>
    /// Turns off modifiers from the previously selected room before turning on the new room's.
    /// Rooms that the room manager returns as null are skipped.
    /// </summary>
    private void UpdateRoomSelectionRoomModifierEffects(int prevSelection, int newSelection)
    {
        if (roomManager == null)
        {
            return;
        }

        RoomState prevRoom = roomManager.GetRoom(prevSelection);
        if (prevRoom != null)
        {
            prevRoom.UpdateRoomSelectedRoomStateModifiers(false, this);
        }

        RoomState newRoom = roomManager.GetRoom(newSelection);
        if(newRoom != null)
        {
            newRoom.UpdateRoomSelectedRoomStateModifiers(true, this);
        }
    }

    private void OnCardAddedAnimationFinished(CardUI cardUI, HandUI.DiscardEffect discardEffect)
    {
        DispatchCardPilesChangedSignal();
    }

    public struct CardPileInformation
    {
        public int deckCount;
        public int handCount;
        public int discardCount;
        public int exhaustedCount;
        public int eatenCount;

        public void Extract(out int deck, out int hand, out int discard, out int exhausted, out int eaten)
        {
            deck = deckCount;
            hand = handCount;
            discard = discardCount;
            exhausted = exhaustedCount;
            eaten = eatenCount;
        }
    }

    /// <summary>
    /// Discarded cards whose discard animation is still playing, and deck cards still animating in,
    /// are left out of the counts. Example: deck list 20 with 2 being added reports 18.
    /// </summary>
    private void DispatchCardPilesChangedSignal()
    {
        //Filtering any cards that are still playing a discard animation into the discard count.
        int actualDiscardCount = pileDiscard.Count(c => !handUI.IsDiscardAnimationPlayingForCardState(c));
        var cardPileInformation = new CardPileInformation()
        {
            deckCount = pileDeck.Count - cardsBeingAdded.Count,
            handCount = pileHand.Count,
            discardCount = actualDiscardCount,
            exhaustedCount = exhaustedCards.Count,
            eatenCount = eatenCards.Count,
        };
        cardPilesChangedSignal.Dispatch(cardPileInformation);
    }

    /// <summary>
    /// Builds a fresh card state from the data for display, so the UI does not touch any pile card.
    /// </summary>
    public CardUI.StateParams GetCardUIStateParams(CardData cardData, CardUI.CardUIState uiState)
    {
        return new CardUI.StateParams()
        {
            uiState = uiState,
            cardState = new CardState(cardData, relicManager, saveManager, cardStatistics != null),
            cardStats = cardStatistics,
            monsterManager = monsterManager,
            heroManager = heroManager,
            relicManager = relicManager
        };
    }

    public static CardState GetLeveledUpCardState(CardData sourceCardData, CardState sourceCardState, CardUI.StateParams cardUIParams, RelicManager relicManager, SaveManager saveManager, AllGameData allGameData)
    {
        return GetUpgradedCardState(sourceCardData.GetLeveledUpCard(), sourceCardState, (CardUpgradeState)null, cardUIParams, relicManager, saveManager, allGameData);
    }

    /// <summary>
    /// Passes no upgrade, so the result is a new card state with the source's permanent and
    /// temporary upgrades copied. The cast picks the CardUpgradeState overload.
    /// </summary>
    public static CardState CopyCardState(CardState sourceCardState, RelicManager relicManager, SaveManager saveManager, AllGameData allGameData, CardStatistics cardStatistics)
    {
        CardUI.StateParams cardUIParams = new CardUI.StateParams()
        {
            cardStats = cardStatistics,
        };

        return GetUpgradedCardState(allGameData.FindCardData(sourceCardState.GetCardDataID()), sourceCardState, (CardUpgradeState)null, cardUIParams, relicManager, saveManager, allGameData);
    }

    /// <summary>
    /// Wraps upgrade data in a new upgrade state, then defers to the state-based overload. Null
    /// data means no upgrade is added.
    /// </summary>
    public static CardState GetUpgradedCardState(CardData cardData, CardState sourceCardState, CardUpgradeData upgradeData, CardUI.StateParams cardUIParams, RelicManager relicManager, SaveManager saveManager, AllGameData allGameData)
    {
        CardUpgradeState upgradeState = null;
        if (upgradeData != null)
        {
            upgradeState = new CardUpgradeState();
            upgradeState.Setup(upgradeData, false);
        }
        return GetUpgradedCardState(cardData, sourceCardState, upgradeState, cardUIParams, relicManager, saveManager, allGameData);
    }

    /// <summary>
    /// Builds a fresh card state, replaces its upgrades with copies of the source's permanent and
    /// temporary ones, and adds the given upgrade as a temporary one after removing overlapping
    /// upgrades. The added upgrade's damage and heal are scaled by the card's magic power
    /// multiplier. Example: +5 damage with multiplier 2 adds +10.
    /// </summary>
    public static CardState GetUpgradedCardState(CardData cardData, CardState sourceCardState, CardUpgradeState upgradeState, CardUI.StateParams cardUIParams, RelicManager relicManager, SaveManager saveManager, AllGameData allGameData)
    {
        CardState upgradedCardState = new CardState();
        upgradedCardState.Setup(cardData, relicManager, saveManager, true);

        if (sourceCardState != null && allGameData != null)
        {
            upgradedCardState.GetCardStateModifiers().ClearAllUpgrades();
            upgradedCardState.CopyPermanentUpgrades(sourceCardState.GetCardStateModifiers(), allGameData, saveManager);

            upgradedCardState.GetTemporaryCardStateModifiers().ClearAllUpgrades();
            upgradedCardState.CopyTemporaryUpgrades(sourceCardState.GetTemporaryCardStateModifiers(), allGameData, saveManager);
        }

        if (upgradeState != null)
        {
            CardUpgradeState upgradeUpdated = new CardUpgradeState();
            upgradeUpdated.Setup(upgradeState);
            upgradeUpdated.SetAttackDamage(upgradeUpdated.GetAttackDamage() * upgradedCardState.GetMagicPowerMultiplierFromTraits());
            upgradeUpdated.SetAdditionalHeal(upgradeUpdated.GetAdditionalHeal() * upgradedCardState.GetMagicPowerMultiplierFromTraits());
            upgradedCardState.RemoveRelevantUpgrades(upgradeUpdated, upgradedCardState.GetCardStateModifiers());
            upgradedCardState.GetTemporaryCardStateModifiers().AddUpgrade(upgradeUpdated, upgradedCardState.GetCardStateModifiers());
        }

        upgradedCardState.UpdateDamageText();
        upgradedCardState.UpdateCardBodyText();
        return upgradedCardState;
    }
}
