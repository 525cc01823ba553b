/*
 * Runs the merchant screen. SetData instantiates the merchant's content prefab under contentRoot,
 * reusing it when it matches the same prefab, initializes the character, and stores the currency
 * and location. TryInitialize then runs Initialize once the save, status effect and player
 * managers have all arrived through NewProviderAvailable. Initialize loads the location's goods
 * and marks them seen, splits them into regular goods, which are sorted by cost into detail views,
 * and services, which fill fixed slots. It then refreshes affordability, purchasability and
 * claimed state. Purchases go through TryPurchase and GrantGood, which charge the save, grant the
 * reward and refresh the views, while gold and pyre HP signals refresh them in between.
 * RerollItems replaces only the regular goods and animates them in.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Loading;
using LansaLix.Logging;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public sealed class MerchantScreen : UIScreen
{
    /// <summary>
    /// Source of the balance data whose animation timing is handed to the character.
    /// </summary>
    [SerializeField]
    AllGameData allGameData;

    [SerializeField]
    Transform contentRoot;

    // Serialized for editor-time debugging
    [SerializeField]
    MerchantScreenContent content;

    [SerializeField]
    int maxGoods;

    SaveManager saveManager;
    PlayerManager playerManager;
    FloatingRewardManager floatingRewardManager;
    StatusEffectManager statusEffectManager;


    /// <summary>
    /// Every view currently shown: regular goods first, then filled service slots. Used for default
    /// selection, refreshes and purchases.
    /// </summary>
    List<MerchantGoodUIBase> goodUIs = new List<MerchantGoodUIBase>();
    RewardState.Location merchantLocation;
    MerchantData sourceMerchantData;
    MerchantData.Currency currency;

    /// <summary>
    /// Both properties resolve through content on every access and yield null when content is
    /// missing or destroyed.
    /// </summary>
    MerchantCharacterUI character => GameObjectUtil.OrNull(content)?.Character;
    CardTooltipHelper cardTooltipHelper => GameObjectUtil.OrNull(content)?.CardTooltipHelper;

    public override ScreenName GetScreenName()
    {
        return ScreenName.Merchant;
    }

    /// <summary>
    /// Walks goodUIs in order and returns the first unclaimed non-service good. If only services
    /// are unclaimed, it returns the first service. Otherwise it returns null. Example: [unclaimed
    /// service, claimed good, unclaimed good] selects the third.
    /// </summary>
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        MerchantGoodUIBase goodToSelect = null;
        foreach (MerchantGoodUIBase goodUI in goodUIs)
        {
            if (goodUI?.GoodState == null)
            {
                continue;
            }
            if (goodUI.GoodState.Claimed == false)
            {
                // Combat services are not desired initial items because they are
                // always affordable compared to other goods and its effect give players incentive to pick other goods first
                if (goodUI.GoodState.IsService)
                {
                    goodToSelect = goodToSelect ?? goodUI;
                }
                // Select the first non-service good found
                else
                {
                    return goodUI.SelectableUI;
                }
            }
        }
        return goodToSelect?.SelectableUI;
    }

    /// <summary>
    /// Removes the listeners added in NewProviderAvailable. The null checks skip this when no save
    /// manager was ever provided.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        saveManager?.goldChangedSignal.RemoveListener(HandleGoldChanged);
        saveManager?.pyreHPChangedSignal.RemoveListener(HandleTowerHPChanged);
    }

    /// <summary>
    /// Listeners are added only when MapProvider reports that this provider supplied the save
    /// manager.
    /// </summary>
    public override void NewProviderAvailable(IProvider provider)
    {
        base.NewProviderAvailable(provider);

        provider.MapProvider(ref floatingRewardManager);
        provider.MapProvider(ref statusEffectManager);
        provider.MapProvider(ref playerManager);

        if (provider.MapProvider(ref saveManager))
        {
            saveManager.goldChangedSignal.AddListener(HandleGoldChanged);
            saveManager.pyreHPChangedSignal.AddListener(HandleTowerHPChanged);
        }
    }

    /// <summary>
    /// Null data skips content and character setup, but still stores null and the location before
    /// initialization is attempted.
    /// </summary>
    public void SetData(MerchantData data, RewardState.Location location)
    {
        if (data != null)
        {
            if (data.GetContentPrefab() != null)
            {
                // Don't instantiate content if it's already there.
                if(content == null || !content.gameObject.NameMatchesPrefab(data.GetContentPrefab()))
                {
                    if (content)
                    {
                        // The old content is destroyed before the replacement is instantiated, so
                        // only one content object stays under contentRoot.
                        GameObject.Destroy(content.gameObject);
                    }

                    GameObject newContent = Object.Instantiate(data.GetContentPrefab(), contentRoot);
                    newContent.transform.SetLocalPosition(0f, 0f, float.NaN);

                    content = newContent.GetComponent<MerchantScreenContent>();
                }
            }

            // The character resolves from the content just created, so this must follow
            // instantiation. The character also receives saveManager, which may still be null if
            // providers have not arrived yet.
            character.Initialize(data.GetCharacter(), allGameData.GetBalanceData().GetAnimationTimingData(), saveManager);
            currency = data.GetCurrency();
        }

        sourceMerchantData = data;
        merchantLocation = location;

        TryInitialize(true);
    }

    void Update()
    {
        character?.UpdateSFXTimer();
    }

    /// <summary>
    /// Initialization waits for all three managers, so it runs on whichever comes last: SetData or
    /// provider delivery.
    /// </summary>
    protected override bool CanInitialize()
    {
        return base.CanInitialize() && saveManager != null && statusEffectManager != null && playerManager != null;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Merchant");

        base.Initialize();

        // Clears any stored selection so that a later layer change has nothing old to restore.
        PreviouslySelectedUI = null;

        soundManager.TransitionToSnapshot("Merchant");

        // Copies the goods so that the later sort and split work on this list rather than the one
        // returned.
        List<MerchantGoodState> rawGoods = new List<MerchantGoodState>();
        rawGoods.AddRange(saveManager.GetMerchantGoodsAtDistance(merchantLocation));

        // When initializing we load reward data, so probably can say reward is "seen"
        rawGoods.ForEach(g =>
        {
            g.LoadRewardData(saveManager);
            g.MarkAsSeen();
        });

        // Splits the goods by IsService. Each part keeps the save order until it is sorted.
        var regularGood = new List<MerchantGoodState>();
        var serviceGoods = new List<MerchantGoodState>();
        foreach (MerchantGoodState goodState in rawGoods)
        {
            if (goodState.IsService)
            {
                serviceGoods.Add(goodState);
            }
            else
            {
                regularGood.Add(goodState);
            }
        }

        GameObjectUtil.OrNull(cardTooltipHelper)?.EnableCardLayoutGroup();

        PopulateGoods(regularGood);
        PopulateServices(serviceGoods);

        // Must run after the views exist, because it searches the goods container's children.
        ProvideStatusEffectManager();

        // fromInitialization skips reselecting a button at this point.
        RefreshGoods(fromInitialization: true);
        character.ShowGreeting();
    }

    private void ProvideStatusEffectManager()
    {
        // Gives the status effect manager to every tooltip provider under the goods container. It
        // is rerun after a reroll, when new views may exist.
        RelicTooltipProvider[] providers = content.GoodsContainer.GetComponentsInChildren<RelicTooltipProvider>();
        foreach (RelicTooltipProvider provider in providers)
        {
            provider.SetStatusEffectManager(statusEffectManager);
        }
    }

    /// <summary>
    /// When tweenInPlace is false, goodUIs is rebuilt from scratch, so services must be added
    /// afterwards, as Initialize does. When it is true, service entries are kept, regular entries
    /// are dropped, and the new views are added and animated.
    /// </summary>
    void PopulateGoods(List<MerchantGoodState> goods, bool tweenInPlace = false)
    {
        MarkDiscoveredGoods(goods, saveManager);

        // Sort by ascending cost first
        goods.Sort((firstGood, secondGood) =>
        {
            if (firstGood == null || secondGood == null) return 0;
            return firstGood.Cost.CompareTo(secondGood.Cost);
        });

        DeterminismLogMerchantGoods(goods);
        if (!tweenInPlace)
        {
            goodUIs.Clear();
            AddGoodsToGoodUIs(goods);
        }
        else
        {
            ClearNonServiceGoods();
            AddGoodsToGoodUIs(goods);
            AnimateGoodUIs(goods);
        }
    }

    /// <summary>
    /// Goods whose content is unlocked are flagged to be discovered once visible. Locked goods stay
    /// in the list but are made non-interactable.
    /// </summary>
    public static void MarkDiscoveredGoods(List<MerchantGoodState> goods, SaveManager saveManager)
    {
        for (int i = goods.Count - 1; i >= 0; i--)
        {
            GrantableRewardData rewardData = goods[i].RewardData;
            if (rewardData.IsContentUnlocked(saveManager, skipClassUnlockedCheck: false))
            {
                rewardData.MarkDiscoveredWhenVisible(saveManager.GetMetagameSave());
            }
            else
            {
                goods[i].MarkNonInteractable();
            }
        }
    }
    /// <summary>
    /// Only entries in goodUIs are removed. No view object is destroyed here.
    /// </summary>
    private void ClearNonServiceGoods()
    {
        for (int i = goodUIs.Count - 1; i >= 0; i--)
        {
            MerchantGoodUIBase goodUI = goodUIs[i];
            if (goodUI.GoodState.IsService == false)
            {
                goodUIs.RemoveAt(i);
            }
        }
    }

    private void AddGoodsToGoodUIs(List<MerchantGoodState> goods)
    {
        // The returned detail views are appended after any service entries still in goodUIs.
        List<MerchantGoodDetailsUI> goodsUIs = GameObjectUtil.PopulateViewList<MerchantGoodState, MerchantGoodDetailsUI>(content.GoodsContainer, goods);
        goodUIs.AddRange(goodsUIs);
    }

    /// <summary>
    /// Pairs the k-th non-service view in goodUIs with the k-th new good. Each view is hidden at
    /// scale zero, then after 0.1 + 0.3k seconds it is bound, shown unclaimed, scaled up over 0.1s,
    /// and shaken 0.1s later. For example, the third good (k=2) appears at 0.7s.
    /// </summary>
    private void AnimateGoodUIs(List<MerchantGoodState> goods)
    {
        // Animate non-service good to the screen
        int goodIndex = 0;
        for (int i = 0; i < goodUIs.Count && goodIndex < goods.Count; i++)
        {
            MerchantGoodUIBase goodUI = goodUIs[i];
            MerchantGoodState goodState = goods[goodIndex];
            if (goodUI.GoodState.IsService == false)
            {
                goodUI.transform.DOScale(0, 0);
                int index = goodIndex;
                DOVirtual.DelayedCall(goodIndex * 0.3f + 0.1f, () =>
                {
                    // The index is copied before scheduling, so each delayed call uses its own
                    // value.
                    goodUI.Set(goodState, index);
                    goodUI.ShowAsClaimed(false, true);
                    goodUI.transform.DOScale(1, 0.1f);
                    DOVirtual.DelayedCall(0.1f, () =>
                    {
                        goodUI.transform.DOShakeScale(0.3f, 0.3f);
                    });
                });
                goodIndex++;
            }
        }
    }

    private void PopulateServices(List<MerchantGoodState> serviceGoods)
    {
        // Services fill fixed slots supplied by the content. Nothing happens when there are no
        // slots.
        List<MerchantServiceUI> serviceUIs = content?.ServiceUIs;
        if (!serviceUIs.IsNullOrEmpty())
        {
            // Combat services have similar cost, so its better to sort them for each update
            serviceGoods?.Sort((a, b) =>
            {
                int aIdx = a.RewardData?.MerchantServiceIndex ?? 0;
                return aIdx.CompareTo(b.RewardData?.MerchantServiceIndex);
            });
            int numServices = serviceGoods == null ? 0 : serviceGoods.Count;

            // Slot i shows service i, and unused slots are cleared. For example, two services in
            // three slots fill slots 0 and 1 and clear slot 2. Services beyond the slot count are
            // not shown; the warning below only logs this.
            for (int i = 0; i < serviceUIs.Count; i++)
            {
                if (numServices > i)
                {
                    serviceUIs[i].Set(serviceGoods[i]);
                    goodUIs.Add(serviceUIs[i]);
                }
                else
                {
                    serviceUIs[i].Clear();
                }
            }

            if (numServices > serviceUIs.Count)
            {
                Log.Warning(LogGroups.UI, string.Format("MerchantScreen can't display more than {0} services!", serviceUIs.Count));
            }

            // The first slot keeps its normal dimensions only when exactly one service exists. The
            // container resizer switches once the services fill or exceed all slots.
            TransformResizer resizer1st = serviceUIs[0].GetComponent<TransformResizer>();
            resizer1st?.ApplyAlternativeDimensions(isNormal: numServices == 1);

            GameObjectUtil.OrNull(content?.ServiceTransformResizer)?.ApplyAlternativeDimensions(numServices >= serviceUIs.Count);
        }
    }

    /// <summary>
    /// Affordability uses the current gold and purchasability uses the save state. Then each view
    /// updates its claimed look, animated when animateClaimed is set. Nothing runs without a save
    /// manager.
    /// </summary>
    public void RefreshGoods(bool animateClaimed = false, bool fromInitialization = false)
    {
        if (saveManager != null)
        {
            RefreshParameters parms = new RefreshParameters()
            {
                saveManager = this.saveManager,
                goodUIs = this.goodUIs,
                currency = this.currency,
                gold = saveManager.GetGold()
            };
            RefreshAffordability(parms);
            RefreshPurchasability(parms);

            foreach (MerchantGoodUIBase goodUI in goodUIs)
            {
                goodUI.RefreshClaimed(animateClaimed);
            }

            if (!fromInitialization)
            {
                RefreshSelectedButton();
            }
        }
    }

    /// <summary>
    /// Checks in order: shared commands, Submit on a good, the back button, the character, then the
    /// tooltip helper. Every path returns true, so input is always reported as handled.
    /// </summary>
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The good view that contains the triggered component, or null when there is none.
        var goodUI = triggeredUI?.component.GetComponentInParent<MerchantGoodUIBase>();
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
                screenManager.HandleCommonInputs(triggeredMappingID);
                return true;
            case InputManager.Controls.Submit:
                if (goodUI != null && (goodUI.GoodState != null))
                {
                    TryPurchase(goodUI);
                    return true;
                }
                break;
            case InputManager.Controls.PointerEnter:
                // Tooltips open on pointer enter only in input modes that use navigation.
                if (inputManager.currentInputModeUsesNavigation && goodUI != null)
                {
                    goodUI.ShowTooltips();
                }
                break;
        }

        if (content.BackButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            ReturnToMap();
            return true;
        }

        if (triggeredUI != null)
        {
            if (triggeredUI.GetUISubComponent<MerchantCharacterUI>() == character)
            {
                if (character.HandleInput(triggeredMappingID))
                {
                    // Characters like sisyphus will break the flow if we continue processing the input
                    return true;
                }
            }
        }

        GameObjectUtil.OrNull(cardTooltipHelper)?.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

        return true;
    }

    /// <summary>
    /// Switches the audio snapshot back and empties goodUIs, then closes through a loading task.
    /// </summary>
    private void ReturnToMap()
    {
        soundManager.TransitionToSnapshot("Map");
        goodUIs.Clear();
        LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, Close));
    }

    /// <summary>
    /// Crystal purchases skip the affordability check, while gold purchases need CanAfford(cost).
    /// Draft rewards are charged immediately and granted, prepaid, once the floating reward
    /// finishes. Other rewards are both granted and charged inside GrantGood.
    /// </summary>
    private void TryPurchase(MerchantGoodUIBase goodUI)
    {
        var goodState = goodUI?.GoodState;
        if (goodState == null || goodState.Claimed) return;

        int goldCost = goodState.Cost;
        int crystalCost = goodState.Crystals;
        // The amount charged follows the screen's currency. For example, a good with Cost 50 and
        // Crystals 3 charges 3 at a crystal merchant.
        int currencyCost = currency == MerchantData.Currency.Crystals ? crystalCost : goldCost;
        if (currency == MerchantData.Currency.Crystals ? true : saveManager.CanAfford(goldCost))
        {
            // Disable Vlad during purchase resolution
            if (character) character.enabled = false;

            if (goodState.RewardData.interactionType == GrantableRewardData.InteractionType.Draft)
            {
                saveManager.PurchaseReward(goodState.RewardData, currencyCost, currency);
                character?.HandleGoodPurchased();
                goodUI.CreateFloatingReward(floatingRewardManager, new FloatingRewardUI.Data { type = RewardType.Generic }, () =>
                {
                    GrantGood(goodUI, prepaid: true);
                });
            }
            else
            {
                GrantGood(goodUI, prepaid: false);
            }
        }
    }

    /// <summary>
    /// Targeted rewards play the pre-purchase sounds first. GrantReward's result callback refreshes
    /// the views, plays purchase sounds, and, unless prepaid, charges the save and shows the
    /// floating reward before the character reacts; it then records analytics. The interaction
    /// callback re-enables the character that TryPurchase disabled.
    /// </summary>
    private void GrantGood(MerchantGoodUIBase goodUI, bool prepaid)
    {
        var goodState = goodUI?.GoodState;

        int goldCost = goodState.Cost;
        int crystalCost = goodState.Crystals;
        int currencyCost = currency == MerchantData.Currency.Crystals ? crystalCost : goldCost;

        if (goodState.RewardData.interactionType == GrantableRewardData.InteractionType.Targeted)
        {
            SoundManager.PlaySfxSignal.Dispatch("UI_Prepurchase");
            character?.PlaySFX(MerchantCharacterData.MerchantChatterSFX.Merchant_Prepurchase);
        }

        goodState.GrantReward(
            saveManager,
            playerManager,
            screenManager,
            grantResult =>
            {
                RefreshGoods(animateClaimed: true);

                SoundManager.PlaySfxSignal.Dispatch("UI_Purchase");
                character?.PlaySFX(MerchantCharacterData.MerchantChatterSFX.Merchant_Purchase);

                if (!prepaid)
                {
                    saveManager.PurchaseReward(goodState.RewardData, currencyCost, currency);

                    FloatingRewardUI.Data floatingRewardData = goodState.RewardData.GetFloatingReward();
                    if (floatingRewardData != null && floatingRewardManager)
                    {
                        if (character != null)
                            goodUI.CreateFloatingReward(floatingRewardManager, floatingRewardData, callback: character.HandleGoodPurchased);
                        else
                            goodUI.CreateFloatingReward(floatingRewardManager, floatingRewardData, callback: null);
                    }
                    else
                    {
                        character?.HandleGoodPurchased();
                    }
                }

                // goldCost is passed for either currency. For crystal merchants the analytics
                // record the good's crystal count instead of this price.
                AnalyticsTrackBuy(goodState, grantResult, goldCost, currency, saveManager);
            },
            interactionCompleteCallback: () =>
            {
                character.enabled = true;
            },
            source: GrantableRewardData.Source.Merchant,
            cost: goodState.Cost,
            prepaid: prepaid);
    }

    /// <summary>
    /// Only affordability depends on gold, and it uses the new amount carried by the signal.
    /// </summary>
    public void HandleGoldChanged(SaveManager.GoldChangedSignalData data)
    {
        RefreshAffordability(new RefreshParameters()
        {
            saveManager = this.saveManager,
            goodUIs = this.goodUIs,
            currency = this.currency,
            gold = data.newGold
        });
    }

    /// <summary>
    /// A pyre HP change re-evaluates purchasability only, so currency and gold are left at their
    /// defaults because that refresh does not read them.
    /// </summary>
    private void HandleTowerHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        RefreshPurchasability(new RefreshParameters()
        {
            saveManager = this.saveManager,
            goodUIs = this.goodUIs
        });
    }

    /// <summary>
    /// Bundles the inputs so that the static refresh helpers do not need a screen instance.
    /// </summary>
    public struct RefreshParameters
    {
        public SaveManager saveManager;
        public List<MerchantGoodUIBase> goodUIs;
        public MerchantData.Currency currency;
        public int gold;
    }
    public static void RefreshAffordability(RefreshParameters data)
    {
        // A null goodUIs list does nothing.
        data.goodUIs?.ForEach(g => g.RefreshAffordable(data.gold, data.currency));
    }

    public static void RefreshPurchasability(RefreshParameters data)
    {
        if (data.saveManager != null)
        {
            data.goodUIs?.ForEach(g => g.RefreshPurchasable(data.saveManager));
        }
    }

    #region Analytics

    /// <summary>
    /// Adds the common props, then the price for gold or the crystal count for crystals, the
    /// purchase count, and the item name ("None" when empty). For card upgrades bought through
    /// relic rewards, the item name moves to CardUpgraded and ItemBought becomes the relic's asset
    /// key.
    /// </summary>
    public static void AnalyticsTrackBuy(MerchantGoodState good, GrantResult grantResult, int pricePayed, MerchantData.Currency currency, SaveManager saveManager)
    {
        AnalyticsProps analyticsProps = saveManager.CreateCommonAnalyticsProps();

        analyticsProps["TypeBought"] = new AnalyticsValueString(grantResult.typeAnalyticsName);

        switch (currency)
        {
            case MerchantData.Currency.Gold:
                analyticsProps["PricePayed"] = new AnalyticsValueInt(pricePayed);
                break;
            case MerchantData.Currency.Crystals:
                analyticsProps["ObtainedCrystals"] = new AnalyticsValueInt(good.Crystals);
                break;
        }

        analyticsProps["NumTimesBought"] = new AnalyticsValueInt(good.NumPurchases);

        string itemName = string.IsNullOrEmpty(grantResult.itemAnalyticsName) ? "None" : grantResult.itemAnalyticsName;
        analyticsProps["ItemBought"] = new AnalyticsValueString(itemName);

        if(grantResult.typeAnalyticsName == "CardUpgrade")
        {
            if (good.RewardData is RelicRewardData relicRewardData)
            {
                analyticsProps["CardUpgraded"] = analyticsProps["ItemBought"];
                analyticsProps["ItemBought"] = new AnalyticsValueString(relicRewardData.GetRelicData().GetAssetKey());
            }
        }

        Analytics.Track("MerchantPurchase", analyticsProps);
    }

    #endregion

    /// <summary>
    /// Writes one verbose line listing each good's title and cost in the current order, each entry
    /// followed by ", ".
    /// </summary>
    public static void DeterminismLogMerchantGoods(List<MerchantGoodState> goods)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("Merchant goods ");
        foreach (MerchantGoodState goodState in goods)
        {
            sb.Append($"[Good: {goodState.RewardData.RewardTitle}, Cost: {goodState.Cost}], ");
        }
        Log.Verbose(LogGroups.Determinism, sb.ToString());
    }

    /// <summary>
    /// Collects the current non-service goods, asks the save manager to reroll them, then reads
    /// back the location's non-service goods and tweens them in place while services stay. The new
    /// goods are marked seen here, because PopulateGoods does not do so.
    /// </summary>
    public void RerollItems()
    {
        // Get the old UIs
        List<MerchantGoodState> oldGoods = new List<MerchantGoodState>();
        oldGoods.AddRange(saveManager.GetMerchantGoodsAtDistance(merchantLocation));
        for (int i = oldGoods.Count - 1; i >= 0; i--)
        {
            if (oldGoods[i].IsService)
            {
                oldGoods.RemoveAt(i);
            }
        }

        // Recalcuate the visible goods
        List<MerchantGoodState> newGoods = new List<MerchantGoodState>();
        saveManager.RerollMerchantGoodsAtCurrentDistance(merchantLocation, oldGoods);

        newGoods.AddRange(saveManager.GetMerchantGoodsAtDistance(merchantLocation));
        for (int i =  newGoods.Count - 1; i >= 0; i--)
        {
            if (newGoods[i].IsService)
            {
                newGoods.RemoveAt(i);
            }
        }

        PreviouslySelectedUI = null;
        PopulateGoods(newGoods, tweenInPlace: true);

        newGoods.ForEach(g => g.MarkAsSeen());
        ProvideStatusEffectManager();
        RefreshGoods();
    }

    /// <summary>
    /// If restoring the previous selection yields something that cannot be selected, falls back to
    /// the non-restoring choice.
    /// </summary>
    protected override IGameUIComponent GetUISelectableOnLayerChange(bool restorePrevious)
    {
        IGameUIComponent newSelectable = base.GetUISelectableOnLayerChange(restorePrevious);

        if(restorePrevious)
        {
            if(!newSelectable.CanBeSelected())
            {
                return base.GetUISelectableOnLayerChange(false);
            }
        }

        return newSelectable;
    }

    /// <summary>
    /// Reselects only in input modes that use navigation, and only when UI navigation is allowed.
    /// </summary>
    private void RefreshSelectedButton()
    {
        if (inputManager.currentInputModeUsesNavigation && AllowUINavigation())
        {
            inputManager.SelectGameUIComponent(GetUIToSelectWhenInteractable(), allowClearingSelection: true, reselect: false);
        }
    }
}
