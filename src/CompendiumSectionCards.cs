/*
 * Shows the compendium's card pages. It builds a sorted list of every accessible card whose DLC is
 * installed, narrows it with the filter toolbar, and fills each page from pooled card views, using
 * locked placeholders for cards not yet discovered. Opening or filtering calls RefreshPage, which
 * starts a coroutine that waits for asset loading to finish, loads art for the page's discovered
 * cards and then spawns the views. Focus and directional input are tracked by position in
 * cardSelectableUIs, laid out as rowCount rows of columnCount cards. Moving a focused card past
 * the left or right edge of a row can turn the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public class CompendiumSectionCards : PaginatedCompendiumSection
{
    [SerializeField, Space]
    protected FilterToolbar filterToolbar;

    [SerializeField]
    protected TMPro.TMP_Text countLabel;

    [SerializeField]
    private int cardsPerPage;

    [SerializeField]
    private CardUI cardPrefab;

    [SerializeField]
    private RectTransform cardRoot;

    [SerializeField]
    private LayoutGroupReplacementElement cardLayoutGroup;

    [SerializeField]
    private LockedCardUI lockedCardUI;

    [SerializeField]
    private Spinner loadingSpinner;

    private static string COUNT_FORMAT = "Compendium_CountFormat";

    private CardPoolUtility cardUIPool = new CardPoolUtility();

    /// <summary>
    /// Selectable components for the current page, in page order; a component's position here is
    /// what the row and column arithmetic works on.
    /// </summary>
    private List<IGameUIComponent> cardSelectableUIs = new List<IGameUIComponent>();

    private List<CardUI> cardUIs = new List<CardUI>();

    private const int rowCount = 2;

    private List<CardState> allCards;

    private List<CardState> filteredCards;

    private List<CardState> cachedFilteredCards;

    private bool needToRefreshPage;

    private bool isLoadingAssets;

    private AllGameData allGameData;

    private ObjectPoolPrefabs<LockedCardUI> lockedCardUIPool;

    private CardUI focusedCardUI;

    /// <summary>
    /// Position of the focused card in cardSelectableUIs, or -1 when no card on this page is
    /// focused.
    /// </summary>
    private int focusedCardUIIndex = -1;

    /// <summary>
    /// Position to select once the next page load finishes; -1 means the load selects nothing.
    /// </summary>
    private int cardToSelectAfterTurningPage = -1;

    /// <summary>
    /// Champion ranks first, then Rare and Uncommon; Common and Starter share the last rank.
    /// </summary>
    private readonly Dictionary<CollectableRarity, int> RARITY_ORDER = new Dictionary<CollectableRarity, int>
    {
        {
            CollectableRarity.Champion,
            0
        },
        {
            CollectableRarity.Rare,
            1
        },
        {
            CollectableRarity.Uncommon,
            2
        },
        {
            CollectableRarity.Common,
            3
        },
        {
            CollectableRarity.Starter,
            3
        }
    };

    /// <summary>
    /// With cardsPerPage 10 and two rows this is 5; an odd cardsPerPage loses the remainder in the
    /// integer division.
    /// </summary>
    private int columnCount => cardsPerPage / rowCount;

    protected override int pageCount
    {
        get
        {
            // Rounds up so a partial last page counts: 23 cards at 10 per page give 3 pages. An
            // empty filter result gives 0 pages, and before Initialize it is 1.
            if (filteredCards != null)
            {
                return Mathf.CeilToInt((float)filteredCards.Count / (float)cardsPerPage);
            }
            return 1;
        }
    }

    public override void Open(bool openedFromGameplay)
    {
        // Set before base.Open, which refreshes the page, so the first card is selected when that
        // load completes.
        cardToSelectAfterTurningPage = 0;
        isLoadingAssets = false;
        base.Open(openedFromGameplay);
        // Filter changes are listened for only while the section is open; Close removes the
        // listener again.
        filterToolbar?.filterChangedSignal.AddListener(HandleFilterChanged);
    }

    public override void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
    {
        base.Initialize(compendiumScreen, saveManager, assetLoadingManager, statusEffectManager, soundManager);
        allGameData = saveManager.GetAllGameData();
        filterToolbar.InitializeForCards(allGameData, saveManager);
        // Class IDs in balance order with null appended, so cards with no linked class sort after
        // all class cards; an ID missing from the list gives -1 from IndexOf and sorts first.
        List<string> classIDOrder = (from cd in allGameData.GetBalanceData().GetClassDatas()
                                     select cd.GetID()).ToList();
        classIDOrder.Add(null);
        // Rebuilt only on the first Initialize or after RefreshLockedCards clears it, so the sort
        // and the count stay fixed otherwise.
        if (allCards == null)
        {
            List<CardData> allCardData = allGameData.CollectAllAccessibleCardDatas(assetLoadingManager, saveManager);
            // Logging is silenced only while ToList runs the deferred query, which is when the
            // per-card getters are called.
            AssetLoadingManager.SuppressLogs = true;
            // Order is discovered cards first, then class order, cards that spawn a champion, cost
            // ascending, consume-remaining-energy costs first within a cost, and English name as
            // the last tie-break.
            allCards = (from c in allCardData
                        orderby IsCardUnlockedAndDiscovered(c) descending, classIDOrder.IndexOf(c.GetLinkedClassID()), GameObjectUtil.OrNull(c.GetSpawnCharacterData())?.IsChampion() ?? false descending, c.GetCost(), c.GetCostType() == CardData.CostType.ConsumeRemainingEnergy descending, c.GetNameEnglish()
                        where saveManager.IsDlcInstalled(c.GetRequiredDLC())
                        select new CardState(c)).ToList();
            AssetLoadingManager.SuppressLogs = false;
            if ((bool)countLabel)
            {
                // Both counts come from allCardData, before the DLC filter applied to allCards.
                int totalCount = allCardData.Count;
                int unlockedCount = allCardData.Count((CardData c) => IsCardUnlockedAndDiscovered(c));
                TextMeshProHelper.SetTextSafe(countLabel, string.Format(COUNT_FORMAT.Localize(), unlockedCount, totalCount));
            }
        }
        // Kept across later Initialize calls, so a filter result survives reopening until
        // HandleFilterChanged rebuilds it.
        filteredCards = filteredCards ?? new List<CardState>(allCards);
        cachedFilteredCards = cachedFilteredCards ?? new List<CardState>(allCards);
        cardUIPool.InitCardPool(cardPrefab, delegate (CardUI cardUI)
        {
            ToggleObjectOnSelect toggleOnSelect = cardUI.GetComponentInChildren<ToggleObjectOnSelect>(includeInactive: true);
            if ((bool)toggleOnSelect)
            {
                toggleOnSelect.enabled = true;
            }
        }, cardLayoutGroup.transform, (uint)cardsPerPage);
        // The scene's lockedCardUI serves as the pool template and is then hidden, so only pooled
        // copies show.
        if (lockedCardUIPool == null)
        {
            lockedCardUIPool = new ObjectPoolPrefabs<LockedCardUI>(lockedCardUI, cardLayoutGroup.transform, (uint)cardsPerPage);
        }
        lockedCardUI.gameObject.SetActive(false);
        // A newly discovered card clears allCards so the next Initialize resorts and recounts.
        metagameSave.cardDiscoveredSignal.AddListener(RefreshLockedCards);
    }

    public override void RemoveListeners()
    {
        base.RemoveListeners();
        metagameSave?.cardDiscoveredSignal.RemoveListener(RefreshLockedCards);
        filterToolbar.filterChangedSignal.RemoveListener(HandleFilterChanged);
    }

    public void RefreshLockedCards()
    {
        allCards = null;
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The toolbar gets the first claim on every input.
        if (filterToolbar.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }
        switch (triggeredMappingID)
        {
            case InputManager.Controls.PointerEnter:
                {
                    // IndexOf gives -1 for a component not on this page, which turns off the row
                    // and column moves.
                    focusedCardUIIndex = cardSelectableUIs.IndexOf(triggeredUI);
                    CardUI cardUI = triggeredUI?.GetUISubComponent<CardUI>();
                    if ((bool)cardUI)
                    {
                        UpdateFocusedCard(cardUI);
                        return true;
                    }
                    break;
                }
            case InputManager.Controls.PointerExit:
                {
                    focusedCardUIIndex = -1;
                    CardUI cardUI2 = triggeredUI?.GetUISubComponent<CardUI>();
                    if ((bool)cardUI2)
                    {
                        ResetFocusedCard();
                        return true;
                    }
                    break;
                }
            // Directional inputs return the move's result directly; false means no card was
            // selected and the input is left unhandled.
            case InputManager.Controls.Up:
                return AdjustFocusedRow(-1);
            case InputManager.Controls.Down:
                return AdjustFocusedRow(1);
            case InputManager.Controls.Left:
                return AdjustFocusedColumn(-1);
            case InputManager.Controls.Right:
                return AdjustFocusedColumn(1);
        }
        return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    private bool AdjustFocusedRow(int rowAdjustment)
    {
        if (focusedCardUIIndex > -1)
        {
            // Moves by a whole row and clamps to the page, then acts only if the row really
            // changed. With 5 columns and 7 cards, index 2 moving down clamps 7 to 6, which is row
            // 1, so it selects 6. Index 2 moving up clamps -3 to 0, still row 0, so it returns
            // false.
            int currentRow = focusedCardUIIndex / columnCount;
            int offset = rowAdjustment * columnCount;
            int targetIndex = Mathf.Clamp(focusedCardUIIndex + offset, 0, cardSelectableUIs.Count - 1);
            if (targetIndex / columnCount != currentRow)
            {
                SelectCardUIAtIndex(targetIndex);
                return true;
            }
        }
        return false;
    }

    private bool AdjustFocusedColumn(int columnAdjustment)
    {
        if (focusedCardUIIndex > -1)
        {
            int currentRow = focusedCardUIIndex / columnCount;
            // Stays inside the current row, so a row edge returns false. With 5 columns, index 4
            // moving right gives 5, which is row 1, and is refused. Index 0 moving left gives -1,
            // whose integer division is also row 0, so only the index check stops it.
            int targetIndex = focusedCardUIIndex + columnAdjustment;
            int targetRow = targetIndex / columnCount;
            if (cardSelectableUIs.HasIndex(targetIndex) && targetRow == currentRow)
            {
                SelectCardUIAtIndex(targetIndex);
                return true;
            }
        }
        return false;
    }

    public override void Close()
    {
        base.Close();
        filterToolbar.Reset();
        filterToolbar.filterChangedSignal.RemoveListener(HandleFilterChanged);
        ResetFocusedCard();
    }

    private void UpdateFocusedCard(CardUI cardUI)
    {
        // Focusing the card that is already focused does nothing, so repeated pointer enters do
        // not restart the focus effect.
        if (!(cardUI == focusedCardUI))
        {
            ResetFocusedCard();
            if (cardUI != null)
            {
                CardTooltipContainer.LoreTooltipSetting loreTooltip = CardTooltipContainer.LoreTooltipSetting.Always;
                UIScreen.FocusCardInLayoutGroup(cardUI, cardLayoutGroup, loreTooltip);

                InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Examine);

                focusedCardUI = cardUI;
                // Divides by the root's scale so the focused size relative to the unscaled layout
                // stays 1.2; with a root scale of 0.8 the card's own scale becomes 1.5.
                cardUI.SetFocusedScale(1.2f / cardRoot.localScale.x);
            }
        }
    }

    private void ResetFocusedCard()
    {
        if (focusedCardUI != null)
        {
            focusedCardUI.ResetFocus();
            focusedCardUI.ResetFocusedScale();
            focusedCardUI = null;
            // The cursor is reset only when a card had been focused.
            InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Default);
        }
    }

    protected void HandleFilterChanged()
    {
        // Before the first Initialize, or after RefreshLockedCards, there is no card list to
        // filter.
        if (allCards == null || filterToolbar == null)
        {
            return;
        }
        // The previous result is kept for comparison, so reapplying a filter that yields the same
        // cards leaves the page where it is; any change returns to page 0.
        cachedFilteredCards.Clear();
        cachedFilteredCards.AddRange(filteredCards);
        filteredCards.Clear();
        foreach (CardState allCard in allCards)
        {
            if (filterToolbar.FilterCard(allCard, saveManager))
            {
                filteredCards.Add(allCard);
            }
        }
        if (!filteredCards.SequenceEqual(cachedFilteredCards))
        {
            currentPageIndex = 0;
        }
        RefreshPage();
        // Dispatched after the refresh so listeners read the new pageCount.
        pageCountChangedSignal.Dispatch();
    }

    protected override void RefreshPage()
    {
        base.RefreshPage();
        // Recorded on every call; if assets are loading now, the load that finishes next reruns
        // RefreshPage once.
        needToRefreshPage = assetLoadingManager.IsLoading();
        // Only one load coroutine runs at a time, and a call made meanwhile relies on
        // needToRefreshPage. StartCoroutine cannot run on an inactive object, hence the check.
        if (!isLoadingAssets && !GameObjectUtil.IsDestroyedOrInactive(this))
        {
            isLoadingAssets = true;
            StartCoroutine(LoadFilteredAssets());
        }
    }

    private IEnumerator LoadFilteredAssets()
    {
        loadingSpinner.Toggle(true);
        // Old views are cleared and returned to their pools before the wait, so the spinner shows
        // over an empty page.
        cardUIPool.DespawnAllCardUIs(hideAllCards: true);
        lockedCardUIPool.toList.ForEach(delegate (LockedCardUI ui)
        {
            ui.Clear();
        });
        lockedCardUIPool.ReleaseAll();
        cardLayoutGroup.EnableLayoutGroup();
        yield return new WaitUntil(() => !assetLoadingManager.IsLoading() && !LansaLix.Loading.LoadingScreen.IsWorking());
        // The page index and the filtered list are read after the wait, so the latest values are
        // used. With 23 cards, 10 per page and page index 2, start is 20 and range is 3.
        int startIndex = currentPageIndex * cardsPerPage;
        int range = Mathf.Min(cardsPerPage, filteredCards.Count - startIndex);
        Log.Verbose(LogGroups.Compendium, $"Showing cards {startIndex}-{startIndex + range - 1} with filters: {filterToolbar.GetFilterString()}");
        List<CardState> cardStates = filteredCards.GetRange(startIndex, range);
        List<CardData> cardDatas = new List<CardData>();
        List<CardData> cardDatasToLoad = new List<CardData>();
        foreach (CardState cardState in cardStates)
        {
            // Views are built from the CardData found by ID; a missing entry stays null, and
            // SpawnCard skips it.
            CardData cardData = allGameData.FindCardData(cardState?.GetCardDataID());
            cardDatas.Add(cardData);
            // Only discovered cards need assets loaded; the others show as locked placeholders.
            if (IsCardUnlockedAndDiscovered(cardData))
            {
                cardDatasToLoad.Add(cardData);
            }
        }
        assetLoadingManager.LoadCardsForCompendium(cardDatasToLoad, (IAddressableAssetOwner owner) => AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, saveManager), delegate
        {
            // The section may have closed while loading; then nothing is spawned and
            // isLoadingAssets stays set until Open clears it.
            if (!GameObjectUtil.IsDestroyedOrInactive(this))
            {
                loadingSpinner.Toggle(false);
                cardSelectableUIs.Clear();
                // Views are spawned in page order, so i is both the sibling index and the position
                // the row and column arithmetic uses.
                for (int i = 0; i < range; i++)
                {
                    CardUI cardUI;
                    IGameUIComponent gameUIComponent = SpawnCard(cardStates[i], cardDatas[i], i, out cardUI);
                    cardSelectableUIs.AddIfNotNull(gameUIComponent);
                    cardUIs.AddIfNotNull(cardUI);
                    if (gameUIComponent is IGameUISelectableCommon selectableCommon)
                    {
                        selectableCommon.ClearCachedNavigation();
                        // Explicit navigation with no targets set stops Unity's automatic
                        // neighbour search, so moves between cards go through AdjustFocusedRow and
                        // AdjustFocusedColumn.
                        selectableCommon.GetSelectable().navigation = new Navigation
                        {
                            mode = Navigation.Mode.Explicit
                        };
                        if (!compendiumScreen.IsLayerNavigatable(base.mainNavLayer))
                        {
                            selectableCommon.ToggleNavigation(navigatable: false);
                        }
                    }
                }
                cardUIs.ForEach(delegate (CardUI cardUI)
                {
                    cardUI.ResetSyntheisPreview();
                });
                if (filterToolbar.IsSynthesisEnabled())
                {
                    DeckScreen.ShowcaseSynthesisOverlay(cardUIs, saveManager.GetBalanceData().SynthesisMapping);
                }
                IGameUIComponent defaultSelectable = cardSelectableUIs.GetValueInRange(cardToSelectAfterTurningPage);
                mainNavLayer.SetDefaultGameSelectable(defaultSelectable);
                if (cardToSelectAfterTurningPage != -1 && defaultSelectable != null && defaultSelectable.CanBeSelected())
                {
                    // Forces the layout first so the selected card's position is current when it
                    // is selected.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(cardRoot);
                    InputManager.Inst.SelectGameUIComponent(defaultSelectable, allowClearingSelection: true, reselect: true);
                }
                // Kept while another refresh is pending so the rerun can still select that card.
                if (!needToRefreshPage)
                {
                    cardToSelectAfterTurningPage = -1;
                }
                // Cleared before the rerun, otherwise RefreshPage would skip starting the
                // coroutine.
                isLoadingAssets = false;
                if (needToRefreshPage)
                {
                    needToRefreshPage = false;
                    RefreshPage();
                }
            }
        });
    }

    private bool IsCardUnlockedAndDiscovered(CardData card)
    {
        return metagameSave.HasDiscoveredCard(card);
    }

    private IGameUIComponent SpawnCard(CardState cardState, CardData cardData, int index, out CardUI cardUI)
    {
        cardUI = null;
        if (cardState == null || cardData == null)
        {
            return null;
        }
        if (IsCardUnlockedAndDiscovered(cardData))
        {
            cardState.RefetchAssets(cardData);
            cardState.RefreshCardBodyTextLocalization();
            cardUI = cardUIPool.SpawnCardUI();
            cardUI.SetCardVisibleAndInteractable(isEnabled: true);
            cardUI.SetUIState(CardUI.CardUIState.Screen);
            cardUI.ApplyStateToUI(cardState, null, null, null, null, saveManager, saveManager.GetMastery(cardState), cleanupTweens: true);
            cardUI.transform.SetSiblingIndex(index);
            // Cards in the last column put their tooltip on the left; with 5 columns those are
            // indexes 4 and 9.
            cardUI.SetTooltipSide(((index + 1) % columnCount != 0) ? TooltipSide.Right : TooltipSide.Left);
            return cardUI.SelectableUI;
        }
        // Undiscovered cards get a pooled placeholder, which is told whether the card is unlocked.
        LockedCardUI lockedCardUI = lockedCardUIPool.Retrieve();
        lockedCardUI.Set(cardData, saveManager.IsUnlocked(cardData));
        lockedCardUI.transform.SetSiblingIndex(index);
        return lockedCardUI.SelectableUI;
    }

    public override bool CanNavigationTurnPage(PageTurnZone.TurnDir dir)
    {
        // Needs both a valid target page and a focused card at the row edge moving outward.
        return CanTurnPage(dir) && ShouldNavigationTurnPage((int)dir);
    }

    private bool ShouldNavigationTurnPage(int dir)
    {
        if (focusedCardUIIndex > -1)
        {
            // With 5 columns, index 5 is column 0, so dir -1 gives -1 and the page turns; with no
            // focused card this returns false.
            int column = focusedCardUIIndex % columnCount;
            if (column + dir < 0 || column + dir >= columnCount)
            {
                return true;
            }
        }
        return false;
    }

    public override void TurnPage(int dir)
    {
        ResetFocusedCard();
        CoreSignals.HideAllTooltips.Dispatch();
        // Read before base.TurnPage, which refreshes and despawns the page.
        int previousFocusedIndex = focusedCardUIIndex;
        base.TurnPage(dir);
        if (previousFocusedIndex > -1)
        {
            int row = previousFocusedIndex / columnCount;
            // Keeps the row and enters from the side the player moved toward. With 5 columns,
            // focused index 8 (row 1) gives 5 when moving forward and 9 when moving back.
            int column = ((dir > 0) ? 0 : (columnCount - 1));
            cardToSelectAfterTurningPage = row * columnCount + column;
            // This selects within the list still held while the new page loads; the load callback
            // applies the stored index again once the new cards exist.
            SelectCardUIAtIndex(Mathf.Clamp(cardToSelectAfterTurningPage, 0, cardSelectableUIs.Count));
        }
    }

    private void SelectCardUIAtIndex(int index)
    {
        // Only input modes that use navigation get a selection here; pointer input keeps its own
        // focus handling.
        if (InputManager.Inst.currentInputModeUsesNavigation && cardSelectableUIs.HasIndex(index) && cardSelectableUIs[index].CanBeSelected())
        {
            InputManager.Inst.SelectGameUIComponent(cardSelectableUIs[index], allowClearingSelection: true, reselect: false);
        }
    }

    public override void SetLayerNavigatable(bool navigatable)
    {
        base.SetLayerNavigatable(navigatable);
        // Giving the card grid navigation takes it away from the toolbar.
        if (navigatable)
        {
            filterToolbar.SetLayerNavigatable(navigatable: false);
        }
    }

    public override void DiscoverAllCheat(MetagameSaveData saveData)
    {
        // Marks every card in allCards, which leaves out cards whose DLC is not installed.
        foreach (var card in allCards)
        {
            saveData.MarkCardDiscovered(card.GetCardDataID());
        }
    }

    public void MasterAllCardsCheat(MetagameSaveData saveData)
    {
        // Records a win for every card in allCards, passing true for each.
        foreach (var card in allCards)
        {
            saveData.TrackCardWin(card, true, allGameData);
        }
    }
}
