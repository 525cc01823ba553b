/*
 * Screen that offers random upgrades from a card upgrade tree for the champion card in the saved
 * deck, then applies the one the player picks. Setup stores the tree, reward source and grant
 * callback, then asks to initialize; CanInitialize holds initialization back until the tree and
 * the managers delivered through NewProviderAvailable are present. Initialize builds a preview
 * card state for each random choice into possibleUpgrades and populates the options layout, which
 * produces upgradeChoiceItems. Picking a card runs DoUpgrade, which reports the grant, upgrades
 * the saved card, records analytics and animates the chosen card before loading back to the map;
 * the no-upgrades button instead records a null choice and returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class ChampionUpgradeScreen : UIScreen, IProvider
{
    /// <summary>
    /// One offered choice: preCardState is the champion's card from the deck and is the same object
    /// in every entry, postCardState is the preview shown on the option, and upgradeState is what
    /// DoUpgrade applies.
    /// </summary>
    public class UpgradeData
    {
        public CardState preCardState;
        public CardState postCardState;
        public CardUpgradeState upgradeState;
        public SaveManager saveManager;
    }
    [Space]
    [SerializeField] private float upgradeTweenDuration = 0.5f;

    [Space]
    [SerializeField] GameObject sceneRoot;
    [SerializeField] LayoutGroupReplacementElement optionsLayoutGroup;

    [SerializeField] MerchantCharacterUI characterUI;
    [SerializeField] MerchantCharacterData characterData;
    [SerializeField] Transform championRoot;
    [SerializeField] GameObject defaultCharacterPrefab;
    [SerializeField] List<RimLight> characterRimLights;

    [Space]
    [SerializeField] GameUISelectableButton noUpgradesButton;
    [SerializeField] GameObject noUpgradesRoot;
    
    [Space]
    [SerializeField, LocalizedTextKey] string skipButtonKey;
    [SerializeField, LocalizedTextKey] string goldForSkipFormatKey;
    /// <summary>
    /// Rebuilt on each InitializeOptions; its order sets the Upgrade1..N keys sent by
    /// AnalyticsTrackUpgrade.
    /// </summary>
    List<UpgradeData> possibleUpgrades = new List<UpgradeData>();
    /// <summary>
    /// Views produced from possibleUpgrades by the layout group; each holds the UpgradeData it
    /// shows, which AnimateUpgrade and input handling match by reference.
    /// </summary>
    List<UpgradeCardChoiceItem> upgradeChoiceItems = new List<UpgradeCardChoiceItem>();

    SaveManager saveManager;
    StatusEffectManager statusEffectManager;
    CardStatistics cardStatistics;
    FloatingRewardManager floatingRewardManager;
    RelicManager relicManager;
    GrantableRewardData.Source rewardSource;
    Action<GrantResult> rewardGrantedCallback;
    CardUpgradeTreeData upgradeTree;
    CharacterState champion;
    /// <summary>
    /// False when the tree produced no choices; then the no-upgrades root is shown and its button
    /// becomes the default selectable.
    /// </summary>
    bool hasOptions;
    CardUI focusedCard;
    UpgradeCardChoiceItem focusedOption;
    /// <summary>
    /// Killed before a new sequence is built and on destroy, so an old tween does not keep running
    /// on this screen's objects.
    /// </summary>
    Sequence animationSequence;
    
    /// <summary>
    /// Dispatched from DoUpgrade with the champion card state and its upgrade count, or null and 0
    /// when there was no card state.
    /// </summary>
    public Signal<CardState, int> championUpgradeSignal = new Signal<CardState, int>();

    public override ScreenName GetScreenName()
    {
        return ScreenName.ChampionUpgrade;
    }

    protected override void Start()
    {
        base.Start();
        
        // Registers the screen with DepInjector so other components can receive it; OnDestroy
        // removes it again.
        DepInjector.AddProvider(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        DepInjector.RemoveProvider(this);
        this.animationSequence?.Kill();
        
        // Stops any tween still running on each card transform, such as the scale tween from
        // AnimateUpgrade.
        foreach (var item in this.upgradeChoiceItems)
        {
            item.cardUI.transform.DOKill();
        }
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        // Before initialization the option list is not built, so there is nothing to select yet.
        if (!this.initialized)
        {
            return null;
        }
        
        if (!this.hasOptions)
        {
            return this.noUpgradesButton;
        }
        
        // Otherwise the first option's selectable; the null-conditional covers a missing first
        // item.
        return this.upgradeChoiceItems.GetValueOrDefault(0)?.SelectableUI;
    }

    /// <summary>
    /// The tree must be stored before TryInitialize, since CanInitialize fails while upgradeTree is
    /// null.
    /// </summary>
    public void Setup(CardUpgradeTreeData upgradeTree, GrantableRewardData.Source source, Action<GrantResult> callback) {
        this.rewardSource = source;
        this.rewardGrantedCallback = callback;
        this.upgradeTree = upgradeTree;
        this.TryInitialize(true);
        
        Log.Verbose(LogGroups.Gameplay, "Running ChampionUpgradeScreen.Setup for " + upgradeTree?.name);
        
    }
    
    private void DoUpgrade(UpgradeData data)
    {
        // A null choice does nothing: no sound, no grant and no return to the map.
        if (data == null) { return; }
 
        SoundManager.PlaySfxSignal.Dispatch("Forge_Upgrade");
        this.rewardGrantedCallback?.Invoke(new GrantResult(data.upgradeState.GetAssetName(), "ChampionUpgrade"));
        // Cleared after invoking, so the grant is reported at most once per Setup even if
        // DoUpgrade runs again.
        this.rewardGrantedCallback = null;
 
        var preCardState = data.preCardState;
        var totalUpgrades = 0;
        if (preCardState != null)
        {
            preCardState.Upgrade(data.upgradeState, this.saveManager, false);
            // The count is read after Upgrade and before RemoveEarlierTreeUpgrades, so it reflects
            // the modifiers as they are before that call changes them.
            totalUpgrades = preCardState.GetCardStateModifiers().GetCardUpgrades().Count;
            preCardState.RemoveEarlierTreeUpgrades(data.upgradeState, this.upgradeTree);
        }
        
        this.AnalyticsTrackUpgrade(data);
        this.characterUI.HandleGoodPurchased();
        // The return to the map runs from the end of the animation sequence, not right away.
        this.AnimateUpgrade(data, () => {
            this.ReturnToMap();
        });
        
        // Sent immediately, while the upgrade animation is still playing.
        this.championUpgradeSignal?.Dispatch(preCardState, totalUpgrades);
    }

    /// <summary>
    /// Turns the layout group off first so it stops positioning the cards while the chosen one
    /// scales; every other option is cleared, leaving only the chosen card visible.
    /// </summary>
    void AnimateUpgrade(UpgradeData data, Action callback)
    {
        this.optionsLayoutGroup.DisableLayoutGroup();
        
        UpgradeCardChoiceItem dataCard = null;
        foreach (var option in this.upgradeChoiceItems)
        {
            if (option.upgradeData == data)
            {
                dataCard = option;
            }
            else
            {
                option.Clear();
            }
        }

        if (dataCard != null)
        {
            dataCard.interactable = false;
            dataCard.HideLabel();
            
            // Any earlier sequence is stopped so two upgrade animations never overlap.
            this.animationSequence?.Kill();
            this.animationSequence = DOTween.Sequence();

            // Scales the card to 1.1 over upgradeTweenDuration (0.5 s by default); the VFX
            // sequence is joined so both start together, and the callback runs after the longer of
            // the two ends.
            this.animationSequence.Append(dataCard.cardUI.transform.DOScale(1.1f, this.upgradeTweenDuration)
                .SetEase(Ease.InOutCubic));
            
            this.animationSequence.Join(dataCard.GetUpgradeVFXSequence());

            this.animationSequence.AppendCallback(() => callback?.Invoke());
        }
        else
        {
            Log.Error(LogGroups.UI, "Can't animate champion upgrade because the upgrade is missing.");
            // Without a matching card the callback still runs, so the screen still returns to the
            // map.
            callback?.Invoke();
        }
    }

    protected override bool CanInitialize()
    {
        // cardStatistics and floatingRewardManager are not required here, so cardStats in the
        // preview StateParams can still be null.
        return base.CanInitialize() && this.upgradeTree != null && this.saveManager != null && this.statusEffectManager != null && this.assetLoadingManager != null && this.relicManager != null;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Champion Upgrade");
        base.Initialize();
        // The Forge sound snapshot set here is switched back to Map in Close.
        this.soundManager.TransitionToSnapshot("Forge");
        
        this.hasOptions = this.InitializeOptions();
        this.noUpgradesRoot.SetActive(!this.hasOptions);

        // Focus is reset because the options it pointed at are rebuilt in InitializeOptions.
        this.focusedCard = null;
        this.focusedOption = null;
        
        this.characterUI.Initialize(this.characterData, this.saveManager.GetBalanceData().GetAnimationTimingData(), this.saveManager);
        this.characterUI.ShowGreeting();
    }

    bool InitializeOptions()
    {
        this.possibleUpgrades.Clear();
        // Takes the first card in the saved deck marked as the champion card and looks up its card
        // data by ID.
        var championCardState = this.saveManager.GetDeckState().Find(cs => cs.IsChampionCard());
        var championState = this.saveManager.GetAllGameData().FindCardData(championCardState.GetCardDataID());
        
        // The number of choices shown comes from balance data; the champion card state is passed
        // so the tree can pick choices for it.
        var upgradeStates = this.upgradeTree.GetRandomChoices(this.saveManager.GetBalanceData().GetChampionUpgradesShown(), championCardState);
        var stateParams = new CardUI.StateParams()
        {
            uiState =  CardUI.CardUIState.Screen,
            cardStats = this.cardStatistics,
        };
        foreach (var upgradeData in upgradeStates)
        {
            // Each choice gets its own upgrade state and a preview card state; the saved card is
            // upgraded only later, through preCardState in DoUpgrade.
            var upgradeState = new CardUpgradeState();
            upgradeState.Setup(upgradeData, false);
            var cardState = CardManager.GetUpgradedCardState(championState, championCardState, upgradeState, stateParams, this.relicManager, this.saveManager, this.saveManager.GetAllGameData());

            var lastUpgrade = cardState.GetTemporaryCardStateModifiers().GetMostRecentUpgrade();
            // Passes the most recent temporary upgrade to MergeEarlierTreeUpgrades, mirroring the
            // RemoveEarlierTreeUpgrades call made on the saved card in DoUpgrade.
            cardState.MergeEarlierTreeUpgrades(lastUpgrade, this.upgradeTree);
            
            this.possibleUpgrades.Add(new UpgradeData()
            {
                preCardState = championCardState,
                postCardState = cardState,
                upgradeState = upgradeState,
                saveManager = this.saveManager
            });
            // Every shown choice is marked discovered, whether or not it is picked.
            this.saveManager.MarkChampionUpgradeDiscovered(upgradeData);
        }

        // Re-enabled because AnimateUpgrade turns the layout group off.
        this.optionsLayoutGroup.EnableLayoutGroup();
        this.upgradeChoiceItems = this.optionsLayoutGroup.PopulateViewList<UpgradeData, UpgradeCardChoiceItem>(this.possibleUpgrades);
        var activeOptions = possibleUpgrades.Count > 0;
        if (!activeOptions)
        {
            Log.Warning(LogGroups.Gameplay,
                "Could not display ChampionUpgradeScreen! No upgrades displayed for card upgrade tree " +
                this.upgradeTree.name + ".");
        }
        
        // The whole options layout is hidden when there is nothing to offer.
        this.optionsLayoutGroup.gameObject.SetActive(activeOptions);

        if (this.champion)
        {
            // Destroys the model from a previous initialization so repeated runs do not stack
            // champion models.
            Destroy(this.champion.gameObject);
        }
            
        try
        {
            this.champion = this.InstantiateCharacter(championCardState.GetSpawnCharacterData(), championRoot, defaultCharacterPrefab, this.characterRimLights);        
        }
        catch
        {
            
        }

        return activeOptions;
    }

    public override void SetScreenActive(bool active)
    {
        // The scene root is turned on before the base call when showing and off after it when
        // hiding, so it is active while the base class changes the screen's state.
        if (active)
            sceneRoot.SetActive(true);
        base.SetScreenActive(active);
        if (!active)
            sceneRoot.SetActive(false);
    }

    void SkipUpgrade()
    {
        // Records "null" as the chosen upgrade; the grant callback is not invoked on a skip.
        this.AnalyticsTrackUpgrade(null);
        this.ReturnToMap();
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Input is checked in order: the merchant character first, then the skip button, then the
        // switch below.
        if (triggeredUI != null && triggeredUI.GetUISubComponent<MerchantCharacterUI>() == this.characterUI
                                && this.characterUI.HandleInput(triggeredMappingID))
        {
            return true;
        }
        
        if (this.noUpgradesButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            this.SkipUpgrade();
            return true;
        }
        
        // input handling:           
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
                this.screenManager.HandleCommonInputs(triggeredMappingID);
                break;
            case InputManager.Controls.PointerEnter:
                // Focuses the option whose card was hit, then separately focuses whatever CardUI
                // the pointer entered.
                foreach (var upgradeChoice in this.upgradeChoiceItems)
                {
                    if (upgradeChoice.WasCardTriggered(triggeredUI))
                    {
                        SetFocusedOption(upgradeChoice);
                    }
                }
                
                var card = triggeredUI?.GetUISubComponent<CardUI>();
                if (card)
                {
                    this.SetFocusedCard(card);
                }
                break;
            case InputManager.Controls.PointerExit:
                // Leaving clears both the focused option and the focused card.
                this.SetFocusedOption(null);
                this.SetFocusedCard(null);
                break;
            case InputManager.Controls.Clicked:
            case InputManager.Controls.Submit:
            {
                // Runs DoUpgrade for the option whose card was clicked or submitted.
                foreach (var option in this.upgradeChoiceItems)
                {
                    if (option.WasCardTriggered(triggeredUI))
                    {
                        this.DoUpgrade(option.upgradeData);
                    }
                }
                break;
            }
        }
        // Every input is reported as handled, so none falls through to other handlers while this
        // screen is active.
        return true;
    }
    public override void Close() 
    {
        base.Close();
        this.soundManager.TransitionToSnapshot("Map");
    }

    private void ReturnToMap()
    {
        // Closes the screen through a full-screen loading task rather than calling Close directly.
        LoadingScreen.AddTask(new LoadInstantly(
            LoadingScreen.DisplayStyle.FullScreen,
            Close));
    }
    
    private void SetFocusedCard(CardUI card)
    {
        // Only a change of card resets the previous card's focus and focuses the new one in the
        // options layout, with lore tooltips never shown.
        if (this.focusedCard != card)
        {
            this.focusedCard?.ResetFocus();
            this.focusedCard = card;
            FocusCardInLayoutGroup(this.focusedCard, this.optionsLayoutGroup, CardTooltipContainer.LoreTooltipSetting.Never, false);
        }
    }
    
    private void SetFocusedOption(UpgradeCardChoiceItem option)
    {
        // Unfocuses the previous option before focusing the new one; passing null just clears
        // focus.
        if (this.focusedOption != option)
        {
            this.focusedOption?.SetFocused(false);
            this.focusedOption = option;
            this.focusedOption?.SetFocused(true);
        }
    }

    public override void NewProviderAvailable(IProvider newProvider) {
        base.NewProviderAvailable(newProvider);
        // Each MapProvider call fills the matching field when the new provider fits its type;
        // CanInitialize waits on several of these.
        DepInjector.MapProvider(newProvider, ref this.saveManager);
        DepInjector.MapProvider(newProvider, ref this.statusEffectManager);
        DepInjector.MapProvider(newProvider, ref this.cardStatistics);
        DepInjector.MapProvider(newProvider, ref this.floatingRewardManager);
        DepInjector.MapProvider(newProvider, ref this.relicManager);
    }

    void AnalyticsTrackUpgrade(UpgradeData upgradeData)
    {
        var trackProps = this.saveManager.CreateCommonAnalyticsProps();
        trackProps["UpgradeChosen"] = new AnalyticsValueString(upgradeData != null ? upgradeData.upgradeState.GetAssetName() : "null");
        // With three choices this adds Upgrade1, Upgrade2 and Upgrade3, each set to that choice's
        // asset name.
        for (var i = 0; i < possibleUpgrades.Count; i++)
        {
            trackProps.Add($"Upgrade{i+1}", new AnalyticsValueString(possibleUpgrades[i].upgradeState.GetAssetName()));
        }
        Analytics.Track("ChampionUpgrade", trackProps);
    }
}
