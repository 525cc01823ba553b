/*
 * Builds the detail panel of a run summary from one saved run's aggregate data. Setup stores the
 * managers and fills the header, outcome, score rows, blessing and mutator collections, run type
 * and challenge buttons, then builds the card list and battle history. Cards are grouped into
 * counted rows by a custom sort and match rule, and their art loads asynchronously; until the load
 * callback sets cardArtLoaded, hovering shows no card preview. ApplyScreenInput then drives hover
 * previews and relic highlighting from the fields Setup filled, so Setup must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class RunSummaryDetailsUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text screenTitleLabel;

    [SerializeField]
    private TMP_Text timeLabel;

    [Space, SerializeField]
    private ClassIconUI mainClanUI;

    [SerializeField]
    private ClassIconUI subClanUI;

    [SerializeField]
    private ChallengeCovenantUI covenantUI;

    [SerializeField]
    private RelicCollectionUI blessingCollection;

    [SerializeField]
    private LayoutGroup cardsLayout;

    [SerializeField]
    private CardSummaryPreview cardPreview;

    [Space, SerializeField]
    private TMP_Text outcomeLabel;

    [SerializeField]
    private TMP_Text outcomeHeaderLabel;

    [SerializeField]
    private TMP_Text runTimeLabel;

    [SerializeField]
    private TMP_Text scoreLabel;

    [Space, SerializeField]
    private LayoutGroup battleHistoryLayout;

    [SerializeField]
    private CurrencyScoreRow goldScoreRow;

    [SerializeField]
    private CurrencyScoreRow pactCrystalsScoreRow;

    [Space, SerializeField]
    private TMP_Text runTypeLabel;

    [SerializeField]
    private TMP_Text sharecodeLabel;

    [SerializeField]
    private GameObject sharecodeIcon;

    [SerializeField]
    private GameObject sharecodeRoot;

    [SerializeField]
    private RelicCollectionUI mutatorCollection;

    [SerializeField]
    private GameObject viewChallengeButton;

    [SerializeField]
    private GameObject generateChallengeButton;

    [SerializeField]
    private GameObject smallGenerateChallengeButton;

    [Space, SerializeField, LocalizedTextKey(false)]
    private string titleFormatKey;

    [SerializeField, LocalizedTextKey(false)]
    private string victoryKey;

    [SerializeField, LocalizedTextKey(false)]
    private string lossKey;

    [SerializeField, LocalizedTextKey(false)]
    private string sharecodeKey;

    [SerializeField, LocalizedTextKey(false)]
    private string dailyChallengeKey;

    [SerializeField, LocalizedTextKey(false)]
    private string battleModeKey;

    [SerializeField, LocalizedTextKey(false)]
    private string customRunKey;

    [SerializeField, LocalizedTextKey(false)]
    private string singleplayerKey;

    [SerializeField, LocalizedTextKey(false)]
    private string spChallengeKey;

    [SerializeField, LocalizedTextKey(false)]
    private string rankFormatKey;

    [SerializeField, LocalizedTextKey(false)]
    private string outcomeHeaderKey;

    [SerializeField, LocalizedTextKey(false)]
    private string outcomeHeaderBattleModeKey;

    /// <summary>
    /// Card summary rows from the last AddCards call; the first one is the fallback default
    /// selection.
    /// </summary>
    private List<CardSummaryItem> cardUIs = new List<CardSummaryItem>();

    private RunAggregateData currentRunData;

    private AllGameData allGameData;

    private SaveManager saveManager;

    private StatusEffectManager statusEffectManager;

    private AssetLoadingManager assetLoadingManager;

    /// <summary>
    /// False from the start of AddCards until the art load callback has refetched every card's
    /// assets; it gates the hover preview.
    /// </summary>
    private bool cardArtLoaded;

    /// <summary>
    /// The relic icon currently shown as selected, or null; HighlightRelic keeps at most one
    /// selected at a time.
    /// </summary>
    private RelicIconUI highlightedRelicUI;

    /// <summary>
    /// Prefers the blessing collection's default selectable and falls back to the first card row's
    /// selectable, which may be null when there are no card rows.
    /// </summary>
    public IGameUIComponent GetDefaultGameUISelectable()
    {
        IGameUIComponent defaultSelectBlessing = blessingCollection.GetDefaultGameUISelectable();
        if (defaultSelectBlessing == null)
        {
            return cardUIs.GetValueOrDefault(0)?.SelectableUI;
        }
        return defaultSelectBlessing;
    }

    /// <summary>
    /// Each call stores the managers that the hover handlers use later and rebuilds cards and
    /// battles from the given data.
    /// </summary>
    public void Setup(RunAggregateData data, RunSummaryScreen.RunSummaryLeaderboardData runSummaryLeaderboardData, AllGameData allGameData, StatusEffectManager statusEffectManager, AssetLoadingManager assetLoadingManager, SaveManager setSaveManager)
    {
        currentRunData = data;
        this.allGameData = allGameData;
        saveManager = setSaveManager;
        this.statusEffectManager = statusEffectManager;
        this.assetLoadingManager = assetLoadingManager;

        string playerName = data.GetAnalyticsPlayerFriendlyName();
        // The platform's display name replaces the stored analytics name only when the platform
        // has authority over display names and the run belongs to the local player.
        if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.DisplayNameAuthority) && data.GetAnalyticsPlayerId() == AppManager.PlatformServices.GetPlayerUniquePlatformID())
        {
            playerName = AppManager.PlatformServices.GetPlayerDisplayName();
        }

        screenTitleLabel.SetTextSafe(string.Format(titleFormatKey.Localize(), playerName));

        DateTime saveDate = LocalizationUtil.GetDateTimeFromCultureCalendar(data.GetSaveDate());
        // The save date goes through the culture calendar helper, is converted to local time and
        // is printed with the general "g" pattern of the current culture.
        timeLabel.SetTextSafe(saveDate.ToLocalTime().ToString("g", LocalizationUtil.CurrentCulture));

        mainClanUI.Set(allGameData.FindClassData(data.GetMainClassID()), data.GetStartingConditionsMainClassLevel(), allGameData.GetBalanceData());
        subClanUI.Set(allGameData.FindClassData(data.GetSubClassID()), data.GetStartingConditionsSubClassLevel(), allGameData.GetBalanceData());

        // A battle-mode run with a rank above zero shows its rank; a battle-mode run with rank 0
        // falls back to the victory or loss text like any other run.
        if(data.IsBattleMode() && data.GetBattleModeRank() > 0)
        {
            outcomeHeaderLabel.SetLocKey(outcomeHeaderBattleModeKey);
            outcomeLabel.SetTextSafe(LocalizationUtil.LocalizeWithNumber(rankFormatKey, data.GetBattleModeRank()));
        }
        else
        {
            outcomeHeaderLabel.SetLocKey(outcomeHeaderKey);
            outcomeLabel.SetTextSafe((data.GetVictory() ? victoryKey : lossKey).Localize());
        }

        scoreLabel.SetTextSafe(LocalizationUtil.FormatNumber(data.GetScore()));
        runTimeLabel.SetTextSafe(LocalizationUtil.FormatTimeSpan(data.GetRunTime(), true));

        int numBattlesWon = data.GetNumBattlesWon();

        // The number of battles won is passed as the distance, so both score rows use the same
        // count.
        goldScoreRow.Set(data.GetFinalGold(), numBattlesWon);

        // The crystal row is shown only for Hellforged runs above ascension level 0; otherwise it
        // is hidden and left unfilled.
        bool useCrystalScore = data.GetStartingConditions().IsHellforgedRun && data.GetStartingConditions().AscensionLevel > 0;
        pactCrystalsScoreRow.gameObject.SetActive(useCrystalScore);
        if (useCrystalScore)
        {
            pactCrystalsScoreRow.Set(data.GetCrystals(), numBattlesWon);
        }

        IEnumerable<string> blessingIds = currentRunData.GetBlessings().Select(b => b.GetRelicDataID());
        SetupRelicCollection(blessingCollection, blessingIds, allGameData.FindCollectableRelicData);

        SpChallengeData spChallenge = allGameData.FindSpChallengeData(data.GetSpChallengeId());

        covenantUI.SetLevel(data.GetAscensionLevel(), data.GetStartingConditions().EnabledDlcs);

        // Share and Matchmaker runs count as daily challenges here, not only Daily runs.
        bool isDailyChallenge = data.GetRunTypeEnum() == RunType.Daily || data.GetRunTypeEnum() == RunType.Share || data.GetRunTypeEnum() == RunType.Matchmaker;
        bool hasMutators = !data.GetMutatorIDs().IsNullOrEmpty();

        // The large generate button appears only when the run has no challenge of any kind: not
        // Daily, Share or Matchmaker, no mutators and no sp challenge. The small one appears for
        // mutator runs outside that daily group.
        bool showChallengeButtons = isDailyChallenge || hasMutators || spChallenge != null;
        mutatorCollection.gameObject.SetActive(hasMutators);
        viewChallengeButton.SetActive(isDailyChallenge);
        generateChallengeButton.SetActive(!showChallengeButtons);
        smallGenerateChallengeButton.SetActive(hasMutators && !isDailyChallenge);

        // The sharecode area starts hidden and is shown again only by the Class branch with an sp
        // challenge or by the final else branch.
        sharecodeRoot.SetActive(false);

        if (hasMutators)
        {
            SetupRelicCollection(mutatorCollection, currentRunData.GetMutatorIDs(), allGameData.FindMutatorData);
        }

        if (data.GetRunTypeEnum() == RunType.Custom)
        {
            runTypeLabel.SetTextSafe(customRunKey.Localize());
        }
        else if (data.GetRunTypeEnum() == RunType.Class)
        {
            runTypeLabel.SetTextSafe((spChallenge == null ? singleplayerKey : spChallengeKey).Localize());
            if (spChallenge != null)
            {
                sharecodeRoot.SetActive(true);
                sharecodeIcon.SetActive(false);
                sharecodeLabel.SetTextSafe(spChallenge.GetName());
            }
        }
        else if (data.GetRunTypeEnum() == RunType.Daily)
        {
            runTypeLabel.SetTextSafe(dailyChallengeKey.Localize());
        }
        else if (data.GetRunTypeEnum() == RunType.Matchmaker)
        {
            runTypeLabel.SetTextSafe(battleModeKey.Localize());
            // Matchmaker runs are in the daily group, so the view button was turned on above; this
            // turns it back off, leaving it visible only for Daily and Share runs.
            viewChallengeButton.SetActive(false);
        }
        else
        {
            // This branch covers every other run type, Share included. The code shown prefers the
            // leaderboard challenge id and falls back to the run's share code when the leaderboard
            // data or its id is null.
            runTypeLabel.SetTextSafe((data.IsBattleMode() ? battleModeKey : sharecodeKey).Localize());

            string newChallengeCode = runSummaryLeaderboardData?.challengeId ?? data.GetShareCode();
            sharecodeRoot.SetActive(true);
            sharecodeIcon.SetActive(true);
            sharecodeLabel.SetTextSafe(newChallengeCode);
        }

        // The collections are rebuilt first; HighlightRelic(null) then clears any selection kept
        // from a previous call, and the card preview is hidden for the same reason.
        AddCards();
        AddBattles();
        HighlightRelic(null);
        cardPreview.Hide();
    }

    /// <summary>
    /// Handles only pointer enter and exit, and always returns false whatever the control.
    /// </summary>
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.PointerEnter:
                {
                    // The preview opens only once cardArtLoaded is set, so hovering during the art
                    // load shows nothing.
                    CardSummaryItem cardUI = triggeredUI?.component.GetComponent<CardSummaryItem>();
                    if (cardUI != null && cardArtLoaded)
                    {
                        cardPreview.Show(cardUI, saveManager);
                    }

                    RelicIconUI relicUI = triggeredUI?.GetUISubComponent<RelicIconUI>();
                    if (relicUI != null)
                    {
                        HighlightRelic(relicUI);
                    }

                    break;
                }
            case InputManager.Controls.PointerExit:
                {
                    // Exit hides the preview and clears the highlight whichever card or relic was
                    // shown.
                    CardSummaryItem cardUI = triggeredUI?.component.GetComponent<CardSummaryItem>();
                    if (cardUI != null)
                    {
                        cardPreview.Hide();
                    }

                    RelicIconUI relicUI = triggeredUI?.GetUISubComponent<RelicIconUI>();
                    if (relicUI != null)
                    {
                        HighlightRelic(null);
                    }

                    break;
                }
        }

        return false;
    }

    /// <summary>
    /// Deselects the previous relic before selecting the new one; passing null only clears the
    /// selection.
    /// </summary>
    private void HighlightRelic(RelicIconUI relic)
    {
        highlightedRelicUI?.SetSelected(false);
        relic?.SetSelected(true);
        highlightedRelicUI = relic;
    }

    /// <summary>
    /// Ids the lookup cannot resolve are skipped, so three ids with one unknown give a collection
    /// of two relics. The status effect manager is set after the relics.
    /// </summary>
    private void SetupRelicCollection(RelicCollectionUI collection, IEnumerable<string> ids, Func<string, RelicData> dataGetter)
    {
        List<RelicState> relics = new List<RelicState>();
        foreach (string id in ids)
        {
            RelicData data = dataGetter(id);
            if (data != null)
            {
                relics.Add(new RelicState(data));
            }
        }
        collection.Set(relics);
        collection.SetStatusEffectManager(statusEffectManager);
    }

    /// <summary>
    /// Loads the merged cards first and registers each with the save manager. It then loads the
    /// deck cards, marks those that need an uninstalled DLC as locked, builds the counted rows and
    /// starts the art load.
    /// </summary>
    private void AddCards()
    {
        List<CardState> cardStates = currentRunData.GetCards();
        List<CardState> mergedCardStates = currentRunData.GetMergedCards();
        List<CardState> lockedCardStates = new List<CardState>();
        HashSet<CardData> cardDataList = new HashSet<CardData>();
        // this should technically go off at the end of this method after clearing cards, by the time we get
        // any data though we've already kicked off the placeholder/default fetch logic and need this to be false
        // so that they don't get updated in the order they came in and not the order they should be in (base deck first, merged after)
        cardArtLoaded = false;
        if (mergedCardStates != null)
        {
            foreach (CardState mergedCardState in mergedCardStates)
            {
                string cardDataId = mergedCardState.GetCardDataID();
                CardData cardData = allGameData.FindCardData(cardDataId);
                // A merged card that fails to load is logged and not registered.
                if (mergedCardState.LoadFromFile(allGameData, saveManager))
                {
                    mergedCardState.Setup(cardData);
                    saveManager.AddMergedCardState(mergedCardState);
                }
                else
                {
                    Log.Warning(LogGroups.Save, $"Failed to load merged card from backend data with data ID {cardDataId}.");
                }
            }
        }

        if (cardStates != null)
        {
            foreach (CardState cardState in cardStates)
            {
                string cardDataId = cardState.GetCardDataID();
                CardData cardData = allGameData.FindCardData(cardDataId);
                // A deck card that fails to load is logged, but it stays in cardStates and is
                // still grouped into the rows below.
                if (cardState.LoadFromFile(allGameData, saveManager))
                {
                    RelicManager relicManager = null;
                    cardState.Setup(cardData, relicManager, saveManager);
                    // cardDataList is a HashSet, so card data shared by several copies is
                    // requested from the asset loader once.
                    cardDataList.Add(cardData);
                    if (!saveManager.IsDlcInstalled(cardData.GetRequiredDLC()))
                    {
                        lockedCardStates.Add(cardState);
                    }
                }
                else
                {
                    Log.Warning(LogGroups.Save, $"Failed to load card from backend data with data ID {cardDataId}.");
                }
            }

            // GetUniqueCardStates sorts cardStates in place, so the art callback later walks the
            // same sorted list. The locked flag is checked against each group's first card, which
            // is the dictionary key.
            List<CardSummaryItem.Data> cardSummaryData =
                GetUniqueCardStates(cardStates)
                .Select(kvp => new CardSummaryItem.Data() { cardState = kvp.Key, count = kvp.Value, locked = lockedCardStates.Contains(kvp.Key) })
                .ToList();

            cardUIs = GameObjectUtil.PopulateViewList<CardSummaryItem.Data, CardSummaryItem>(cardsLayout, cardSummaryData);
            // The callback refetches assets for every card state, not only the keys shown, and
            // only then enables hover previews.
            assetLoadingManager.LoadCardsForRunSummary(cardDataList, () =>
            {
                // it's safe to change these properties since WaitWhile/couroutine isn't blocking, and the card
                // data objects are cloned at creation so that they're unique instances.
                cardStates.ForEach(cs =>
                {
                    cs.RefetchAssets(allGameData.FindCardData(cs.GetCardDataID()));
                });
                cardArtLoaded = true;
            });
        }
    }

    /// <summary>
    /// Records are sorted by battleIndex before the version adjustment; a null list is passed on
    /// unchanged.
    /// </summary>
    private void AddBattles()
    {
        List<CompletedBattleRecord> battleRecords = currentRunData.GetBattleRecords();
        if (battleRecords != null)
        {
            battleRecords = battleRecords.OrderBy(b => b.battleIndex).ToList();
            AdjustScenarioIndexForGameVersion(battleRecords);
        }
        RunData runData = allGameData.GetBalanceData().GetRunData(currentRunData.GetStartingConditions().IsFtueRun);

        List<BattleHistoryItem> battleUIs = GameObjectUtil.PopulateViewList<CompletedBattleRecord, BattleHistoryItem, RunData>(battleHistoryLayout, battleRecords, runData);

        bool lastLineActioned = false;
        // Walks backward so the first active row met is the last visible battle, and only that row
        // gets the Last line style. Inactive rows are skipped and do not receive the status effect
        // manager.
        for (int i = battleUIs.Count - 1; i >= 0; i--)
        {
            if (battleUIs[i].gameObject.activeSelf)
            { // only want to set the last line of battles that the user saw
                if (!lastLineActioned)
                {
                    battleUIs[i].SetLine(BattleHistoryItem.Order.Last);
                    lastLineActioned = true;
                }
                Array.ForEach(battleUIs[i].GetComponentsInChildren<RelicTooltipProvider>(), r => r.SetStatusEffectManager(statusEffectManager));
            }
        }
    }

    /// <summary>
    /// Groups cards into a count per distinct card using CardsMatch, keeping the first card of each
    /// group as the key. For example, three plain copies of a card and one upgraded copy give two
    /// entries with counts 3 and 1. CardType.Invalid means no type filter. Each card is checked
    /// against every key so far, so the work grows with cards times groups.
    /// </summary>
    private Dictionary<CardState, int> GetUniqueCardStates(List<CardState> cards, CardType cardType = CardType.Invalid)
    {
        Dictionary<CardState, int> cardStates = new Dictionary<CardState, int>();
        if (!cards.IsNullOrEmpty())
        {
            // This sorts the caller's list in place.
            cards.Sort(new CardStateSummaryComparer());
            foreach (CardState card in cards)
            {
                if (cardType == CardType.Invalid || card.GetCardType() == cardType)
                {
                    bool match = true;
                    foreach (CardState addedCardState in cardStates.Keys)
                    {
                        if (CardsMatch(addedCardState, card))
                        {
                            match = false;
                            cardStates[addedCardState]++;
                            break;
                        }
                    }
                    if (match)
                    {
                        cardStates.Add(card, 1);
                    }
                }
            }
        }
        return cardStates;
    }

    /// <summary>
    /// This is <see langword="true"/> if the card data IDs, card upgrades and upgraded damage of <paramref name="card1"/> and <paramref name="card2"/> are the same.
    /// </summary>
    private bool CardsMatch(CardState card1, CardState card2)
    {
        if (card1.GetCardDataID() != card2.GetCardDataID())
        {
            return false;
        }

        List<string> upgrades1 = new List<string>();
        List<string> upgrades2 = new List<string>();
        CardStateModifiers card1Modifiers = card1.GetCardStateModifiers();
        CardStateModifiers card2Modifiers = card2.GetCardStateModifiers();
        foreach (CardUpgradeState cardUpgrade in card1Modifiers.GetCardUpgrades())
        {
            upgrades1.Add(cardUpgrade.GetCardUpgradeDataId());
        }
        foreach (CardUpgradeState cardUpgrade2 in card2Modifiers.GetCardUpgrades())
        {
            upgrades2.Add(cardUpgrade2.GetCardUpgradeDataId());
        }
        // The count check and both Except results compare upgrades as sets of ids: [A, A, B] and
        // [A, B, B] have equal counts and empty differences, so they match.
        if (upgrades1.Count != upgrades2.Count)
        {
            return false;
        }

        int missing = upgrades1.Except(upgrades2).Count();
        int added = upgrades2.Except(upgrades1).Count();
        if (missing + added > 0)
        {
            return false;
        }

        // Applying the upgrades to a base of 0 compares only the damage the upgrades add.
        int card1Stat = CardStateModifiers.GetUpgradedStatValue(0, CardStateModifiers.StatType.Damage, card1Modifiers);
        int card2Stat = CardStateModifiers.GetUpgradedStatValue(0, CardStateModifiers.StatType.Damage, card2Modifiers);
        if (card1Stat != card2Stat)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Really should not have this hack in here but this should mean old replays parse correctly.
    /// </summary>
    private void AdjustScenarioIndexForGameVersion(List<CompletedBattleRecord> battles)
    {
        // A missing or non-numeric build version skips the adjustment. Otherwise versions from 0
        // to 9791 inclusive raise the scenario index of battles at index 2 and 5 by 3, changing
        // the records in place.
        if (int.TryParse(currentRunData.GetBuildVersion()?.number ?? string.Empty, out int version))
        {
            if (version <= 9791 && version >= 0)
            {
                foreach (CompletedBattleRecord battle in battles)
                {
                    if (battle.battleIndex == 2 || battle.battleIndex == 5)
                    {
                        battle.scenarioIndex += 3;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Orders cards for the summary: null-title cards first, then champion cards, then Monster,
    /// Spell and Blight, then by unmodified cost ascending, then by title. For equal titles, the
    /// card with more upgrades comes first.
    /// </summary>
    private class CardStateSummaryComparer : IComparer<CardState>
    {
        public int Compare(CardState x, CardState y)
        {
            if (x?.GetTitle() == null)
            {
                return y?.GetTitle() != null ? -1 : 0;
            }
            if (y?.GetTitle() == null)
            {
                return 1;
            }

            if (x.IsChampionCard())
            {
                return y.IsChampionCard() == false ? -1 : 0;
            }
            if (y.IsChampionCard())
            {
                return 1;
            }

            List<CardType> cardTypeOrder = new List<CardType>()
            {
                CardType.Monster,
                CardType.Spell,
                CardType.Blight
            };
            // A type missing from the list gets index -1 and so sorts before Monster.
            int typeOrderIndexX = cardTypeOrder.IndexOf(x.GetCardType());
            int typeOrderIndexY = cardTypeOrder.IndexOf(y.GetCardType());
            if (typeOrderIndexX != typeOrderIndexY)
            {
                return typeOrderIndexX.CompareTo(typeOrderIndexY);
            }

            if (x.GetCostWithoutAnyModifications() != y.GetCostWithoutAnyModifications())
            {
                return x.GetCostWithoutAnyModifications().CompareTo(y.GetCostWithoutAnyModifications());
            }

            if (x.GetTitle() != y.GetTitle())
            {
                // string.CompareTo is culture-sensitive, so title order follows the current
                // culture.
                return x.GetTitle().CompareTo(y.GetTitle());
            }

            int xUpgrades = x.GetCardStateModifiers()?.GetCardUpgrades().Count ?? 0;
            int yUpgrades = y.GetCardStateModifiers()?.GetCardUpgrades().Count ?? 0;
            // Negating the comparison puts more upgrades first: 2 upgrades against 0 returns -1.
            // Null modifiers count as 0 upgrades.
            return -xUpgrades.CompareTo(yUpgrades);
        }
    }
}
