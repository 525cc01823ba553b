/*
 * Runs the unit synthesis shop. It lists the merchant goods saved for one location, places the
 * synthesis good in the middle, lets the player buy goods with crystals, and stages a
 * sacrifice-then-upgrade unit animation with particle effects. Setup and SetData store their
 * arguments and call TryInitialize, while NewProviderAvailable fills the manager fields that
 * CanInitialize checks, so initialization depends on both data and managers being present.
 * Purchases go from ApplyScreenInput through TryPurchase to GrantGood, and each grant callback
 * refreshes the goods. UpgradeUnit needs the unit that SacrificeUnit created, and input can cut it
 * short through the shared isDoingUpgradeAnimation flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public sealed class SynthesisScreen : UIScreen
{
    [Space]
    [SerializeField]
    private GameObject sceneRoot;

    [SerializeField]
    private Transform charactersRoot;

    [SerializeField]
    private GameObject defaultCharacterPrefab;

    [SerializeField]
    private LayoutGroup goodsContainer;

    [SerializeField]
    private CardTooltipHelper cardTooltipHelper;

    [SerializeField]
    private GameUISelectableButton backButton;

    [SerializeField]
    private TransformResizer transformResizer;

    [Space]
    [SerializeField]
    private Transform unitWorldPosition;

    [SerializeField]
    private ParticleSystem spawnVfx;

    [SerializeField]
    private ParticleSystem smokeVfx;

    [SerializeField]
    private ParticleSystem synthesisVfx;

    [SerializeField]
    private ParticleSystem additionalSynthesisVfx;

    [SerializeField]
    private List<RimLight> characterRimLights;

    [SerializeField]
    private GameObject cannotSynthesizeRoot;

    [Space]

    [SerializeField, Range(0, 3), Tooltip("Delay for hiding the left/right elements when center is selected")]
    private float timeHideElements;

    [SerializeField, Range(0, 3), Tooltip("Delay for how long we should show the sacrifice unit before VFX")]
    private float timeShowSacrificeUnit;

    [SerializeField, Range(0, 3), Tooltip("Delay for how long to wait after sacrifice/death VFX")]
    private float timeShowSacrificeVfx;

    [SerializeField, Range(0, 3), Tooltip("Delay for how long to show upgraded unit before VFX")]
    private float timeShowUpgradedUnit;

    [SerializeField, Range(0, 3), Tooltip("Delay for how long to wait after upgrade VFX")]
    private float timeShowUpgradedVfx;

    private SaveManager saveManager;
    private RelicManager relicManager;
    private PlayerManager playerManager;
    private FloatingRewardManager floatingRewardManager;
    private StatusEffectManager statusEffectManager;

    private MerchantData sourceMerchantData;
    private RewardState.Location merchantLocation;
    /// <summary>
    /// Kept in the same order as the goods list built by PopulateGoods, so with three goods index 1
    /// is the center synthesis good.
    /// </summary>
    private List<MerchantGoodUIBase> goodUIs = new List<MerchantGoodUIBase>();

    private GrantableRewardData.Source rewardSource;

    private Action<GrantResult> rewardGrantedCallback;

    private CharacterState sacrificeUnit;

    private CharacterState upgradedUnit;

    private Tween lGoodTween;
    private Tween mGoodTween;
    private Tween rGoodTween;

    /// <summary>
    /// Set true by UpgradeUnit and cleared by input; every wait loop in UpgradeUnit polls it so the
    /// animation can stop early.
    /// </summary>
    private bool isDoingUpgradeAnimation;
    private Tween delayedVFXTween;

    /// <summary>
    /// Every price check and purchase on this screen uses crystals.
    /// </summary>
    private MerchantData.Currency Currency => MerchantData.Currency.Crystals;

    public override ScreenName GetScreenName()
    {
        return ScreenName.UnitSynthesis;
    }
    
    /// <summary>
    /// Returns the first unclaimed good in display order. Returns null when every good is claimed
    /// or the list is empty.
    /// </summary>
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        foreach (var goodUI in goodUIs)
        {
            if (goodUI?.GoodState != null && !goodUI.GoodState.Claimed)
            {
                return goodUI.SelectableUI;
            }
        }

        return null;
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        KillTweens();
    }

    /// <summary>
    /// Kills the three good fade tweens. It is called before new fades start, so two tweens never
    /// drive the same CanvasGroup, and again on destroy.
    /// </summary>
    private void KillTweens()
    {
        lGoodTween?.Kill();
        mGoodTween?.Kill();
        rGoodTween?.Kill();
    }

    /// <summary>
    /// Requires the managers injected through NewProviderAvailable, except the player and floating
    /// reward managers.
    /// </summary>
    protected override bool CanInitialize()
    {
        return base.CanInitialize() && 
               saveManager != null &&
               statusEffectManager != null &&
               relicManager != null && 
               assetLoadingManager != null;
    }

    public void Setup(GrantableRewardData.Source source, Action<GrantResult> callback)
    {
        rewardSource = source;
        rewardGrantedCallback = callback;
        TryInitialize();
    }
    
    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Level Up Unit");
        base.Initialize();


        soundManager.TransitionToSnapshot("Temple");

        PreviouslySelectedUI = null;

        var goods = new List<MerchantGoodState>();
        // Loads reward data and marks each good as seen before the goods are sorted and shown.
        goods.AddRange(saveManager.GetMerchantGoodsAtDistance(merchantLocation, true));
        goods.ForEach(g =>
        {
            g.LoadRewardData(saveManager);
            g.MarkAsSeen();
        });

        cardTooltipHelper.OrNull()?.EnableCardLayoutGroup();

        // Chooses a layout for the resizer. Example: 16:9 (about 1.78) gives 0, 3:2 (1.5) gives 1,
        // and 16:10 (1.6) gives 2.
        var aspectRatio = (float)Screen.width / Screen.height;

        var aspectState = 0;
        if (aspectRatio <= 1.51f)
        {
            aspectState = 1;
        }
        else if (aspectRatio <= 1.61f)
        {
            aspectState = 2;
        }

        transformResizer.ApplyDimensions(aspectState);
        
        // Removes any units left from an earlier visit before the goods are rebuilt.
        ClearUnits();
        PopulateGoods(goods);
        ProvideStatusEffectManager();
        // fromInitialization skips reselecting a button during setup.
        RefreshGoods(fromInitialization: true);
    }
    
    /// <summary>
    /// Hands the injected status effect manager to every relic tooltip provider under the goods
    /// container. The providers only exist once PopulateGoods has built the good views, so this
    /// must run after it.
    /// </summary>
    private void ProvideStatusEffectManager()
    {
        var tooltipProviders = goodsContainer.GetComponentsInChildren<RelicTooltipProvider>();
        foreach (var tooltipProvider in tooltipProviders)
        {
            tooltipProvider.SetStatusEffectManager(statusEffectManager);
        }
    }

    private void PopulateGoods(List<MerchantGoodState> goods)
    {
        MerchantScreen.MarkDiscoveredGoods(goods, saveManager);

        // Sorts by crystal price, cheapest first; a null entry compares equal to anything.
        goods.Sort((firstGood, secondGood) =>
        {
            if (firstGood == null || secondGood == null)
            {
                return 0;
            }

            return firstGood.Crystals.CompareTo(secondGood.Crystals);
        });

        // The loop keeps the last synthesis good it finds. If there is none, the index stays 0 and
        // the cheapest good is moved to the center instead. The list must hold at least one good
        // for the indexing below.
        var sacrificeIndex = 0;
        for (var i = 0; i < goods.Count; i++)
        {
            var good = goods[i];
            var rewardData = good?.RewardData as UnitSynthesisRewardData;
            if (rewardData != null)
            {
                sacrificeIndex = i;
            }
        }
        // Example with goods A, B, S after sorting: center is 3 / 2 = 1, so S is removed and
        // reinserted at 1, giving A, S, B.
        var centerIndex = goods.Count / 2;
        var centerGood = goods[sacrificeIndex];
        goods.RemoveAt(sacrificeIndex);
        goods.Insert(centerIndex, centerGood);

        MerchantScreen.DeterminismLogMerchantGoods(goods);
        // goodUIs is rebuilt to match the reordered list.
        goodUIs.Clear();
        AddGoodsToGoodUIs(goods);
    }
    
    /// <summary>
    /// Updates affordability and claimed visuals, then decides whether the synthesis good can be
    /// bought right now. It does nothing without a save manager and skips the synthesis check
    /// without a relic manager.
    /// </summary>
    private void RefreshGoods(bool animateClaimed = false, bool fromInitialization = false)
    {
        if (saveManager != null)
        {
            var parameters = new MerchantScreen.RefreshParameters()
            {
                saveManager = saveManager,
                goodUIs     = goodUIs,
                currency    = Currency,
                gold        = saveManager.GetGold(),
            };
            MerchantScreen.RefreshAffordability(parameters);

            foreach (var goodUI in goodUIs)
            {
                goodUI.RefreshClaimed(animateClaimed);
            }

            if (!fromInitialization)
            {
                RefreshSelectedButton();
            }

            if (relicManager != null)
            {
                MerchantGoodState synthesisGoodState = null;
                UnitSynthesisRewardData unitSynthData = null;
                MerchantGoodUIBase synthesisUI = null;
                foreach (var goodUI in goodUIs)
                {
                    var goodState = goodUI.GoodState;
                    var rewardData = goodState.RewardData;
                    if (rewardData is UnitSynthesisRewardData)
                    {
                        synthesisGoodState = goodState;
                        unitSynthData = rewardData as UnitSynthesisRewardData;
                        synthesisUI = goodUI;
                        break;
                    }
                }

                if (synthesisGoodState != null && unitSynthData != null && synthesisUI != null)
                {
                    // A claimed synthesis good never shows the warning. An unclaimed one that
                    // CanSynthesize rejects shows cannotSynthesizeRoot and is forced to look
                    // unaffordable.
                    if (synthesisGoodState.Claimed ||
                        unitSynthData.CanSynthesize(saveManager, relicManager))
                    {
                        cannotSynthesizeRoot.SetActive(false);
                        synthesisUI.ToggleForceDisableAffordability(false);
                    }
                    else
                    {
                        cannotSynthesizeRoot.SetActive(true);
                        synthesisUI.ToggleForceDisableAffordability(true);
                    }
                }
            }
        }
    }

    private void AddGoodsToGoodUIs(List<MerchantGoodState> goods)
    {
        // Builds one MerchantGoodDetailsUI per good under the container, in list order.
        var mgUIs = goodsContainer.PopulateViewList<MerchantGoodState, MerchantGoodDetailsUI>(goods);
        goodUIs.AddRange(mgUIs);
    }

    public void SetData(MerchantData data, RewardState.Location location)
    {
        sourceMerchantData = data;
        merchantLocation = location;
        TryInitialize();
    }

    /// <summary>
    /// Destroys both spawned characters and rewinds the spawn and synthesis effects. smokeVfx is
    /// reset only by UpgradeUnit.
    /// </summary>
    public void ClearUnits()
    {
        ResetVfx(spawnVfx);
        
        if (sacrificeUnit != null)
        {
            Destroy(sacrificeUnit.gameObject);
            sacrificeUnit = null;
        }
        ResetVfx(synthesisVfx);
        ResetVfx(additionalSynthesisVfx);
        if (upgradedUnit != null)
        {
            Destroy(upgradedUnit.gameObject);
            upgradedUnit = null;
        }
    }

    private void ResetVfx(ParticleSystem ps)
    {
        ps.gameObject.SetActive(false);
        // Rewinding to 0 makes the next activation play from the start.
        ps.time = 0;
    }

    private void SetVfxOnUnit(ParticleSystem ps, CharacterState unit, VfxAtLoc.Location location)
    {
        // When the unit has no anchor at this location, the effect keeps its previous position.
        if (unit.GetFirstVFXPosition(location, out var position))
        {
            ps.transform.position = position;
        }
        ps.gameObject.SetActive(true);
    }

    protected override void AdjustCharacterPosition(GameObject characterGO, CharacterState characterState, Transform parent)
    {
        var charPos = parent.transform.position;
        if (characterState.GetFirstVFXPosition(VfxAtLoc.Location.CharacterBottom, out var anchorPos))
        {
            // Example: a parent at y 2 and a bottom anchor at 1.5 give an offset of 0.5, so the
            // character is placed at y 2.5.
            var offset = charPos.y - anchorPos.y;
            characterGO.transform.SetPosition(y: charPos.y + offset);
        }
    }
    
    /// <summary>
    /// Spawns the unit to be consumed, plays its spawn sound and effect, then waits
    /// timeShowSacrificeUnit. UpgradeUnit expects this to have run first.
    /// </summary>
    public IEnumerator SacrificeUnit(CardState monsterCard)
    {
        ResetVfx(spawnVfx);

        sacrificeUnit = InstantiateCharacter(monsterCard.GetSpawnCharacterData(), unitWorldPosition, defaultCharacterPrefab, characterRimLights);
        sacrificeUnit.PlayCharacterSound("Combat_Spawn");
        SetVfxOnUnit(spawnVfx, sacrificeUnit, VfxAtLoc.Location.CharacterBottom);
        yield return CoreUtil.WaitForSecondsOrBreak(timeShowSacrificeUnit);
    }
    
    /// <summary>
    /// Plays the synthesis in stages: a further wait on the sacrifice, its dissolve with smoke, the
    /// upgraded unit's spawn, then the synthesis effects. Once isDoingUpgradeAnimation goes false,
    /// the remaining stages are skipped.
    /// </summary>
    public IEnumerator UpgradeUnit(CardState monsterCard)
    {
        ResetVfx(spawnVfx);
        ResetVfx(smokeVfx);
        ResetVfx(synthesisVfx);
        ResetVfx(additionalSynthesisVfx);

        // Input clears this through TryEndUnitSynthesisAnimation; the first three stage checks
        // below clear the units when it is gone.
        isDoingUpgradeAnimation = true;
        var timer = 0f;
        // Time.deltaTime is added after each frame, so the wait ends on the first frame past the
        // limit or as soon as input clears the flag.
        while (timer < timeShowSacrificeUnit && isDoingUpgradeAnimation)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        if (!isDoingUpgradeAnimation)
        {
            ClearUnits();
            yield break;
        }

        var isDissolveDone = false;
        // Needs sacrificeUnit from SacrificeUnit. The callback ends the wait below once the
        // dissolve finishes.
        sacrificeUnit.GetCharacterUI().DoDissolve(0f, timeShowSacrificeVfx, () => { isDissolveDone = true; });
        sacrificeUnit.PlayCharacterSound("Combat_Death");
        smokeVfx.gameObject.SetActive(true);
        
        while (!isDissolveDone && isDoingUpgradeAnimation)
        {
            yield return null;
        }

        // Runs whether the dissolve finished or was cut short, removing the sacrifice before the
        // upgraded unit appears.
        ClearUnits();

        if (!isDoingUpgradeAnimation)
        {
            yield break;
        }

        upgradedUnit = InstantiateCharacter(monsterCard.GetSpawnCharacterData(), unitWorldPosition, defaultCharacterPrefab, characterRimLights);
        upgradedUnit.PlayCharacterSound("Combat_Spawn");
        SetVfxOnUnit(spawnVfx, upgradedUnit, VfxAtLoc.Location.CharacterBottom);
        timer = 0f;
        while (timer < timeShowUpgradedUnit && isDoingUpgradeAnimation)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        if (!isDoingUpgradeAnimation)
        {
            ClearUnits();
            yield break;
        }

        SetVfxOnUnit(synthesisVfx, upgradedUnit, VfxAtLoc.Location.CharacterCenter);
        additionalSynthesisVfx.gameObject.SetActive(true);
        upgradedUnit.PlayCharacterSound("Combat_Attack");
        upgradedUnit.MarkUIAsHellforgedVariant(false);
        timer = 0f;
        // The last stage only holds the upgraded unit and its effects. Cutting it short ends the
        // coroutine without clearing them.
        while (timer < timeShowUpgradedVfx && isDoingUpgradeAnimation)
        {
            yield return null;
            timer += Time.deltaTime;
        }
    }

    /// <summary>
    /// sceneRoot is switched on before the base activation and off after it, and leaving the screen
    /// also kills the delayed VFX tween.
    /// </summary>
    public override void SetScreenActive(bool active)
    {
        if (active)
        {
            sceneRoot.SetActive(true);
        }

        base.SetScreenActive(active);
        
        if (!active)
        {
            sceneRoot.SetActive(false);
            delayedVFXTween?.Kill();
        }
    }
    
    /// <summary>
    /// Takes the first three good views as left, center and right, matching the centered synthesis
    /// good. Hiding fades the sides to 0.1 and the center to 0, removes the back button at once and
    /// disables the container after the fade. Showing enables the container first, then restores
    /// the back button and refreshes the goods after the fade.
    /// </summary>
    public IEnumerator AnimateGoodsVisibility(bool show)
    {
        var lGoodUI = goodUIs?.Count >= 1 ? goodUIs[0].GetComponent<CanvasGroup>() : null;
        var mGoodUI = goodUIs?.Count >= 2 ? goodUIs[1].GetComponent<CanvasGroup>() : null;
        var rGoodUI = goodUIs?.Count >= 3 ? goodUIs[2].GetComponent<CanvasGroup>() : null;

        if (!show)
        {
            backButton.gameObject.SetActive(false);
        }
        else
        {
            goodsContainer.gameObject.SetActive(true);
        }

        var leftVis = show ? 1f : 0.1f;
        var centerVis = show ? 1f : 0f;

        KillTweens();
        lGoodTween = lGoodUI.OrNull()?.DOFade(leftVis, timeHideElements);
        rGoodTween = rGoodUI.OrNull()?.DOFade(leftVis, timeHideElements);
        mGoodTween = mGoodUI.OrNull()?.DOFade(centerVis, timeHideElements);

        yield return CoreUtil.WaitForSecondsOrBreak(timeHideElements);
        
        if (show)
        {
            backButton.gameObject.SetActive(true);
            RefreshGoods(fromInitialization: true);
        }
        else
        {
            goodsContainer.gameObject.SetActive(false);
        }
    }
    
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The good whose view, or a parent of it, received the input; null otherwise.
        var merchantGoodUI = triggeredUI?.component.GetComponentInParent<MerchantGoodUIBase>();

        switch (triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
                screenManager.HandleCommonInputs(triggeredMappingID);
                return true;

            // Submit on a good buys it. Submit elsewhere only ends the upgrade animation and falls
            // through to the back button and tooltip handling.
            case InputManager.Controls.Submit:
                if (merchantGoodUI != null && merchantGoodUI.GoodState != null)
                {
                    TryPurchase(merchantGoodUI);
                    return true;
                }

                TryEndUnitSynthesisAnimation();
                break;

            // In navigation input modes, hovering a good also opens its tooltips.
            case InputManager.Controls.PointerEnter:
                if (inputManager.currentInputModeUsesNavigation)
                {
                    merchantGoodUI?.ShowTooltips();
                }

                break;

            case InputManager.Controls.Clicked:
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
                TryEndUnitSynthesisAnimation();
                break;
        }

        // Checked for every input not already returned above.
        if (backButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            ReturnToMap();
            return true;
        }

        cardTooltipHelper.OrNull()?.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

        // Input is always reported as consumed.
        return true;
    }

    private void TryEndUnitSynthesisAnimation()
    {
        if (isDoingUpgradeAnimation)
        {
            isDoingUpgradeAnimation = false;
        }
    }
    
    /// <summary>
    /// goodUIs is cleared before closing, so GetDefaultGameUISelectable finds nothing until the
    /// next Initialize.
    /// </summary>
    private void ReturnToMap()
    {
        soundManager.TransitionToSnapshot("Map");
        goodUIs.Clear();
        LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, Close, flushable:false));
    }

    /// <summary>
    /// Draft goods are paid for before the grant: the crystals are spent, a generic floating reward
    /// plays, and its completion grants the good with prepaid true. Other interaction types are
    /// granted first and paid for in GrantGood's callback. Claimed goods are ignored.
    /// </summary>
    private void TryPurchase(MerchantGoodUIBase goodUI)
    {
        var goodState = goodUI?.GoodState;

        if (goodState == null || goodState.Claimed)
        {
            return;
        }

        if (goodState.RewardData.interactionType == GrantableRewardData.InteractionType.Draft)
        {
            saveManager.PurchaseReward(goodState.RewardData, goodState.Crystals, Currency);
            goodUI.CreateFloatingReward(floatingRewardManager, new FloatingRewardUI.Data
                                                               {
                                                                   type = RewardType.Generic,
                                                               }, () => GrantGood(goodUI, true));
        }
        else
        {
            GrantGood(goodUI, false);
        }
    }

    /// <summary>
    /// Targeted rewards play the click and pre-purchase sounds when granting begins. The callback
    /// refreshes goods with the claim animation, charges crystals if not prepaid, shows the
    /// reward's floating reward, and records analytics with the price.
    /// </summary>
    private void GrantGood(MerchantGoodUIBase goodUI, bool prepaid)
    {
        var good = goodUI?.GoodState;

        if (good.RewardData.interactionType == GrantableRewardData.InteractionType.Targeted)
        {
            soundManager.PlaySfx("UI_Click");
            SoundManager.PlaySfxSignal.Dispatch("Temple_PrePurchase");
        }

        good.GrantReward(saveManager, playerManager, screenManager, grantResult =>
        {
            RefreshGoods(animateClaimed: true);
            SoundManager.PlaySfxSignal.Dispatch("Temple_Purchase");

            // Prepaid draft goods already spent their crystals and showed a floating reward in
            // TryPurchase.
            if (!prepaid)
            {
                saveManager.PurchaseReward(good.RewardData, good.Crystals, Currency);

                var floatingRewardData = good.RewardData.GetFloatingReward();
                if (floatingRewardData != null && floatingRewardManager != null)
                {
                    goodUI.CreateFloatingReward(floatingRewardManager, floatingRewardData);
                }
            }
            MerchantScreen.AnalyticsTrackBuy(
                good, 
                grantResult, 
                good.Crystals, 
                Currency, 
                saveManager);
        }, source: GrantableRewardData.Source.Merchant, cost: good.Crystals, prepaid: prepaid);
    }

    /// <summary>
    /// Each call may supply any of these managers; CanInitialize reads the fields they fill.
    /// </summary>
    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);

        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref floatingRewardManager);
        DepInjector.MapProvider(newProvider, ref playerManager);
        DepInjector.MapProvider(newProvider, ref statusEffectManager);
        DepInjector.MapProvider(newProvider, ref relicManager);
    }
    
    protected override IGameUIComponent GetUISelectableOnLayerChange(bool restorePrevious)
    {
        var uiComponent = base.GetUISelectableOnLayerChange(restorePrevious);

        // Each goodsUI can be not interactable (disabled) because we claimed the good
        if (restorePrevious && !uiComponent.CanBeSelected())
        {
            // Falls back to the base selection without restoring the previous one.
            return base.GetUISelectableOnLayerChange(false);
        }
        
        return uiComponent;
    }

    /// <summary>
    /// Called after a purchase so the highlight follows goods whose claimed or affordable state has
    /// changed.
    /// </summary>
    private void RefreshSelectedButton()
    {
        if (inputManager.currentInputModeUsesNavigation && AllowUINavigation()) 
        {
            // refresh in case highlight status has changed
            inputManager.SelectGameUIComponent(GetUIToSelectWhenInteractable(), reselect: true);
        }
    }
}
