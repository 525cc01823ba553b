/*
 * Presents a set of cards, lets the player draft one and adds it to the run's deck. Setup must run
 * first: it stores the optional result callback, shows or hides the synthesis tooltip toggle,
 * picks at random which cards get a class enhancer, builds one face-down CardUI per card and
 * passes the active views to the base class through FinishSetup. The base class then drives focus,
 * picking and skipping through the overrides here. ApplyDraft and SkipDraft fire the stored
 * callback and clear it, and both send the offered cards to analytics. Manager references are
 * filled and cleared through the provider injection hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;

public sealed class CardDraftScreen : DraftScreenBase
{
    [SerializeField]
    private UnitSynthesisMapping unitSynthesisMapping;
    [SerializeField]
    private GameUISelectableButton synthesisTooltipsButton;
    /// <summary>
    /// True while synthesis previews are shown on the cards. ToggleSynthesisOverlay flips it, and
    /// ResetSynthesisOverlay clears it, including on every Setup.
    /// </summary>
    private bool showSynthesisOverlay;

    private CardStatistics cardStatistics;
    
    /// <summary>
    /// Receives the draft outcome: the drafted card's asset name from ApplyDraft, or a null name
    /// from SkipDraft. It is nulled after one call, so each Setup reports at most one outcome.
    /// </summary>
    private Action<GrantResult> cardChosenCallback;

    private MonsterManager monsterManager;
    private HeroManager heroManager;
    private RelicManager relicManager;

    /// <summary>
    /// The base maps its own dependencies first, then these four references are taken from the
    /// provider. ProviderRemoved undoes the same four in the same order.
    /// </summary>
    public override void NewProviderAvailable(IProvider provider)
    {
        base.NewProviderAvailable(provider);
        
        DepInjector.MapProvider(provider, ref monsterManager);
        DepInjector.MapProvider(provider, ref heroManager);
        DepInjector.MapProvider(provider, ref relicManager);
        DepInjector.MapProvider(provider, ref cardStatistics);        
    }

    public override void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);
        
        DepInjector.UnmapProvider(removeProvider, ref monsterManager);
        DepInjector.UnmapProvider(removeProvider, ref heroManager);
        DepInjector.UnmapProvider(removeProvider, ref relicManager);
        DepInjector.UnmapProvider(removeProvider, ref cardStatistics);
    }

    /// <summary>
    /// Call this before the screen is used. With an empty cards list no enhancer indices are chosen
    /// and FinishSetup gets an empty list. fromRewardNode only affects enhancement: on reward
    /// nodes, cards with CardTraitLevelMonsterState are never enhanced.
    /// </summary>
    public void Setup(List<CardData> cards, string title, bool fromRewardNode, Action<GrantResult> setCardChosenCallback = null)
    {
        Log.Verbose(LogGroups.Gameplay, "Running DraftScreenUI.Setup");
        
        this.cardChosenCallback = setCardChosenCallback;
        
        // Title
        var headerLabelTmp = headerLabel.OrNull<TMPro.TMP_Text>();
        if (headerLabelTmp != null)
        {
            headerLabelTmp.SetTextSafe(title);
        }

        // make sure layout group is turned on
        itemLayout.EnableLayoutGroup();
        
        // check whether any of the cards spawns a monster unit
        var hasMonsterUnits = false;
        // The bitwise OR accumulates the flag, so one spawner card is enough to set it.
        cards.ForEach(card =>
        {
            hasMonsterUnits |= card.IsSpawnerCard();
        });
        // The toggle is shown only when all three hold: the Hellforged DLC is on for this run, at
        // least one offered card spawns a monster unit, and the covenant count is above zero.
        synthesisTooltipsButton.gameObject.SetActive(saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged)
            && hasMonsterUnits
            && saveManager.GetCovenantCount() > 0);
        // Turns the overlay off and clears previews on the items currently in draftItems, so a new
        // draft starts without synthesis previews.
        ResetSynthesisOverlay();

        // Determine enhancer pool
        ClassData mainClassData = saveManager.GetMainClass();
        ClassData subclassData = saveManager.GetSubClass();
        // The main class pool is used when it exists, and the subclass pool only when the main
        // class has none. If both are null, no card is enhanced.
        EnhancerPool randomPool = mainClassData.GetRandomDraftEnhancerPool() != null ? mainClassData.GetRandomDraftEnhancerPool() : subclassData.GetRandomDraftEnhancerPool();

        // Hero Specialization:  Select cards from draft for which to apply active enhancers
        List<int> chosenIndices = null;
        if (randomPool != null)
        {
            if (cards.Count > 0)
            {
                // line '13' here makes it so that if you have more cards draft then you can get enhanced that you dont instantly delete your first draft because you only get one enhancer
                int numCardsToApplyEnhancerTo = Mathf.Min(saveManager.GetNumCardsToApplyRandomDraftEnhancerTo(), cards.Count);

                // Create a list of indices and randomize them
                chosenIndices = new List<int>(numCardsToApplyEnhancerTo);
                for (var i = 0; i < cards.Count; i++)
                {
                    chosenIndices.Add(i);
                }

                // Shuffling every index with the Rewards RNG and keeping the first N picks N
                // distinct cards. Example: with 4 cards and N = 2, [0,1,2,3] might shuffle to
                // [2,0,3,1], and RemoveRange(2, 2) leaves [2,0], so cards 2 and 0 are enhanced.
                // Mathf.Min keeps N within the card count, so RemoveRange stays in range.
                chosenIndices.Shuffle(RngId.Rewards);

                // Take N random element(s)
                chosenIndices.RemoveRange(numCardsToApplyEnhancerTo, cards.Count - numCardsToApplyEnhancerTo);
            }
        }
        
        // Build list of state params
        var paramsList = new List<CardUI.StateParams>();
        // Views are built in the same order as cards, so index i lines up with the chosen indices.
        for (var i = 0; i < cards.Count; i++)
        {
            var cardData = cards[i];

            // Track discovery
            saveManager.GetMetagameSave().MarkCardDiscovered(cardData);

            // Create card state
            var cardState = new CardState(cardData, relicManager, saveManager, true);
            // Relic modifiers and starting upgrades go on before the random enhancer, so the
            // enhancer is added on top of them.
            relicManager.ApplyCardStateModifiers(cardState);
            relicManager.ApplyStartingUpgradeToDraftCard(cardState);

            // If this card has the index, let's do some Cool Stuff
            if (randomPool != null && chosenIndices != null && chosenIndices.Contains(i))
            {
                // pick a random item from the pool and enhance this card with it
                if (!fromRewardNode || !cardState.HasTrait(typeof(CardTraitLevelMonsterState)))
                {
                    // Picks a random pool choice with the Rewards RNG and uses the card upgrade
                    // from its first effect, so each choice needs at least one effect. Because
                    // reward-node monster-level cards are skipped, fewer than N cards can end up
                    // enhanced.
                    var upgradeData = CoreUtil.RandomElement(randomPool.GetAllChoices(), RngId.Rewards).GetEffects()[0].GetParamCardUpgradeData();
                    var upgrade = new CardUpgradeState();
                    upgrade.Setup(upgradeData, false);
                    cardState.Upgrade(upgrade, saveManager);
                }
                
            }

            // Every card starts face down and gets the same shared manager references.
            paramsList.Add(new CardUI.StateParams()
                {
                    uiState = CardUI.CardUIState.FaceDown,
                    cardState = cardState,
                    cardStats = cardStatistics,
                    monsterManager = monsterManager,
                    heroManager = heroManager,
                    relicManager = relicManager,
                    saveManager = saveManager,
                    masteryType = saveManager.GetMastery(cardData),
                    displayCount = saveManager.GetNumCopiesOfAddedCards()
                }
            );
        }

        // Create views of the list
        var uiList =
            itemLayout.PopulateViewList<CardUI.StateParams, CardUI>(paramsList);

        // Kick off the base classes initialization with the items we created
        FinishSetup(uiList.Where(ui => ui.gameObject.activeSelf).ToList<IDraftableUI>());
    }

    public override ScreenName GetScreenName()
    {
        return ScreenName.Draft;
    }

    protected override bool CanRegister()
    {
        // We need some dependencies for the draft screen to finish loading
        return base.CanRegister() && assetLoadingManager != null;
    }

    /// <summary>
    /// Clears the highlight and runs the base handling. It then looks up the card data by the
    /// drafted state's ID and adds it to the deck with that state's modifiers, so enhancers and
    /// relic upgrades from Setup carry into the deck. Without a saveManager the deck, sound and
    /// analytics steps are skipped, but the callback still fires.
    /// </summary>
    protected override void ApplyDraft(IDraftableUI draftedItem)
    {
        // turn off UI selected highlights
        (draftedItem as CardUI).SetEdgeFxActive(CardUI.EdgeHighlight.Off);

        // Continue on.
        base.ApplyDraft(draftedItem);

        var state = (draftedItem as CardUI).GetCardState();

        if (saveManager != null)
        {
            // Find the matching card data
            var cardData = saveManager.GetAllGameData().FindCardData(state.GetCardDataID());

            // Add the card to current save state
            var modifiers = state.GetCardStateModifiers();
            saveManager.AddCardToDeck(cardData, modifiers);
            // Rare cards play their own pickup sound, and every other rarity shares one.
            soundManager.PlaySfx((cardData.GetRarity() == CollectableRarity.Rare) ? "Collect_CardRare" : "Collect_Card");

            Log.Verbose(LogGroups.Gameplay, "Drafted card " + state.GetAssetName());
            
            AnalyticsTrackCardPick(cardData);
        }

        if (cardChosenCallback != null)
        {
            // Clearing after the call means a repeated ApplyDraft or a later SkipDraft sends
            // nothing more until Setup sets a new callback.
            cardChosenCallback(new GrantResult(state.GetAssetName(), "CardDraft"));
            cardChosenCallback = null;
        }
    }

    /// <summary>
    /// Gold for skipping a card draft comes from the balance data's cardDraft entry.
    /// </summary>
    protected override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
    {
        return data.cardDraft;
    }
    
    protected override void SkipDraft()
    {
        base.SkipDraft();

        // A null name reports that no card was taken, and analytics records the pick as None.
        cardChosenCallback?.Invoke(new GrantResult(null, "CardDraft"));
        cardChosenCallback = null;
        
        AnalyticsTrackCardPick(null);
    }

    /// <summary>
    /// Spawns a card-type floating reward from the drafted view's root object and passes callback
    /// through to it. The select VFX is parented under the floating reward manager's transform.
    /// </summary>
    protected override void CreateFloatingReward(IDraftableUI draftedItem, Action callback)
    {
        floatingRewardManager.CreateFloatingRewardFromObject(new FloatingRewardUI.Data
                                                    {
                                                        type = RewardType.Card
                                                    },
                                                    draftedItem.rootTransform.gameObject, callback, true);
        SpawnSelectVFX(draftedItem.rootTransform, floatingRewardManager.transform);
    }

    protected override void UpdateFocusedItem(IDraftableUI item)
    {
        base.UpdateFocusedItem(item);
        // Only CardUI items are focused in the layout group and highlighted.
        if (item is CardUI itemCasted)
        {
            FocusCardInLayoutGroup(itemCasted, itemLayout);
            // turn off edge highlight via highlight holds only when selected
            // no need to double up
            if (InputManager.Inst.currentInputModeUsesNavigation)
            {
                itemCasted.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
            }
        }
    }

    protected override void ResetFocusedItem()
    {
        // Clears focus and edge highlight on the previously focused card before the base handling
        // runs.
        if(previouslyFocusedItem is CardUI previousCasted)
        {
            previousCasted.ResetFocus();
            previousCasted.SetEdgeFxActive(CardUI.EdgeHighlight.Off);
        }
        base.ResetFocusedItem();
    }
    
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The toggle input is consumed only while the synthesis button is visible. Otherwise it
        // falls through to the base handling.
        if (synthesisTooltipsButton.gameObject.activeSelf && triggeredMappingID == InputManager.Controls.ToggleSynthesisTooltips)
        {
            ToggleSynthesisOverlay();
            return true;
        }

        return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    private void ResetSynthesisOverlay()
    {
        showSynthesisOverlay = false;
        draftItems.ForEach(item =>
        {
            var card = item as CardUI;
            card.ResetSyntheisPreview();
        });
    }

    private void ToggleSynthesisOverlay()
    {
        showSynthesisOverlay = !showSynthesisOverlay;
        if (!showSynthesisOverlay)
        {
            ResetSynthesisOverlay();
        }
        else
        {
            // Every card gets either upgrade data or null. Non-spawner cards, and spawner cards
            // that already carry a unit synthesis upgrade, get null.
            foreach (var item in draftItems)
            {
                var card = item as CardUI;
                var cardState = card.GetCardState();
                CardUpgradeData upgradeData = null;
                // no preview for deadly synthesis cards
                if(cardState.IsSpawnerCard())
                {
                    var canPreviewSynthesis = true;
                    foreach (var upgrade in cardState.GetCardStateModifiers().GetCardUpgrades())
                    {
                        if (upgrade.IsUnitSynthesisUpgrade())
                        {
                            canPreviewSynthesis = false;
                            break;
                        }
                    }

                    if (canPreviewSynthesis)
                    {
                        var unitData = cardState.GetSpawnCharacterData();
                        // The preview upgrade is looked up in the serialized mapping by the
                        // spawned unit's character data.
                        upgradeData = unitSynthesisMapping.GetUpgradeData(unitData);
                    }
                }

                card.SetSynthesisPreview(upgradeData);
            }
        }
    }

    /// <summary>
    /// Builds the save's common analytics properties and records the chosen card's asset key, or
    /// None. It then adds Card1, Card2 and so on, one per offered item, holding each card state's
    /// asset name, or Unknown when an item isn't a CardUI or has no name. Example: three offered
    /// cards give keys Card1 to Card3. The chosen card is recorded by asset key, but the offered
    /// cards by asset name.
    /// </summary>
    private void AnalyticsTrackCardPick(CardData cardChosen)
    {
        string cardName = cardChosen != null ? cardChosen.GetAssetKey() : "None";
        
        if (saveManager == null)
        {
            Log.Warning(LogGroups.Analytics, "AnalyticsTrackCardPick: cardChosen [" + cardName + "] not tracked because saveManager is null");
            return;
        }
        
        var props = saveManager.CreateCommonAnalyticsProps();
        props["CardChosen"] = new AnalyticsValueString(cardName);
        
        for (int i = 0; i < draftItems.Count; i++)
        {
            props.Add($"Card{i + 1}", new AnalyticsValueString((draftItems[i] as CardUI)?.GetCardState().GetAssetName() ?? "Unknown"));
        }
            
        Analytics.Track("CardPick", props);
    }
}
