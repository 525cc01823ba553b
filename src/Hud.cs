using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine.UI;
using Audio = LansaLix.Audio;
using TMPro;
using Random = System.Random;

#if !STEAMWORKS_DISABLED
using Galaxy.Api;
#endif

public sealed class Hud : UIScreen, IRelicNotifications
{
    public enum State
    {
        NONE,
        Normal,
        Minimal,
        Hidden,
        Spectator,
    }

    public UIElementTooltipManager TooltipManager => tooltipManager;

    [SerializeField]
    private GameObject gameplayHudRoot = null;

    [SerializeField]
    private CanvasGroup multiplayerHudRoot = null;

    [SerializeField]
    private UIElementTooltipManager tooltipManager = null;

    [SerializeField]
    private RawImage renderTextureImage = null;

    [Header("Player Stats")]
    [SerializeField]
    private TowerHPUI towerHPUI = null;

    [SerializeField]
    private GoldUI goldUI = null;

    [SerializeField]
    private DeckCountUI deckButton = null;

    [SerializeField]
    private PyreAttackUI pyreAttackUI = null;

    [SerializeField]
    private PyreArmorUI pyreArmorUI = null;
    [SerializeField]
    private CrystalHudCountUI crystalHudCountUI = null;
    [SerializeField]
    private List<RelicData> pyreArmorRelicDatas = new List<RelicData>();

    [SerializeField]
    private TrainStatsUI trainStatsUI = null;

    [Header("Top-Right Icons")]
    [SerializeField]
    private ChosenClassesUI classesUI = null;

    [SerializeField]
    private ChallengeCovenantUI covenantUI = null;

    [SerializeField]
    private RunDistanceDisplay runDistanceUI = null;

    [SerializeField]
    private BossTargetUI bossTargetUI = null;

    [SerializeField]
    private WinStreakUI winStreakUI = null;

    [SerializeField]
    private GameUISelectableButton minimapButton = null;

    [SerializeField]
    private GameSpeedUI gameSpeedUI = null;

    [SerializeField]
    private GameUISelectableButton settingsButton = null;

    [SerializeField]
    private TransformResizer settingsButtonResizer = null;

    [Header("Battle Information")]
    [SerializeField]
    private BattleInfoUI battleInfoUI = null;

    [SerializeField]
    private BattleTurnCounter battleTurnCounter = null;

    [Header("Multiplayer")]
    [SerializeField]
    private TransformResizer notificationRepositioner = null;

    [SerializeField]
    private ChallengeInfoUI challengeInfoUI = null;

    [SerializeField]
    private BattleModeUI battleModeUI = null;

    [SerializeField]
    private LivePresenceUI livePresenceUI;

    [SerializeField]
    private BattleTimerWarningMessageUI warningMessageUI = null;

    [Header("Relic Containers")]
    [SerializeField]
    private PaginatedRelicCollectionUI blessingCollectionUI = null;

    [SerializeField]
    private DelayedDisplayRelicCollectionUI sinCollectionUI = null;

    [SerializeField]
    private DelayedDisplayRelicCollectionUI mutatorCollectionUI = null;
    
    [Header("Navigation")]
    [SerializeField]
    private List<GameObject> toggleWhenFocused = null;

    SaveManager saveManager = null;
    CombatManager combatManager = null;
    RelicManager relicManager = null;
    HeroManager heroManager = null;
    FloatingRewardManager floatingRewardManager = null;
    StatusEffectManager statusEffectManager = null;
    CardStatistics cardStatistics = null;
    PubSubManager pubsubManager = null;
    BattleModeManager battleModeManager = null;
    PreferencesManager preferencesManager = null;
    GameStateManager gameStateManager = null;
    GraphicsSettingsManager graphicsManager = null;
    GameVFXManager gameVFXManager = null;
    RenderTexture cardTrailRenderTexture = null;

    GameUISelectableButton deckButtonComponent = null;

    RectTransform gameplayRectTransform = null;

    private State state;

    private bool navigationEnabled = false;

    protected override void Start()
    {
        base.Start();

        RefreshState();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (saveManager != null)
        {
            saveManager.RemoveDeckNotifications(deckButton);
            saveManager.goldChangedSignal.RemoveListener(goldUI.HandleGoldChanged);
            saveManager.pyreHPChangedSignal.RemoveListener(HandleHPChanged);

            saveManager.pyreAttackChangedSignal.RemoveListener(HandlePyreAttackChanged);

            saveManager.pactCrystalsChangedSignal.RemoveListener(HandlePactCrystalsChanged);   
        }

        if (relicManager != null)
        {
            relicManager.RemoveRelicNotifications(this);
            relicManager.RemoveRelicNotifications(blessingCollectionUI);
            relicManager.RemoveRelicNotifications(sinCollectionUI);
            relicManager.RemoveRelicNotifications(mutatorCollectionUI);
            RelicManager.RelicAdded.RemoveListener(HandleRelicAdded);
        }

        if (combatManager != null)
        {
            combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
            combatManager.combatFinishedSignal.RemoveListener(HandleCombatFinishedSignal);
            combatManager.pyreArmorChangedSignal.RemoveListener(HandlePyreArmorChanged);
            combatManager.turnCountSignal.RemoveListener(HandleCombatTurnSignal);
        }

        screenManager?.screenChangedSignal.RemoveListener(HandleScreenChanged);
        saveManager?.gameSpeedChangedSignal.RemoveListener(HandleGameSpeedChangedSignal);

        LansaLix.CoreSignals.LanguageChanged.RemoveListener(HandleLanguageChanged);
        graphicsManager?.screenSettingsChangedSignal.RemoveListener(HandleResolutionChanged);
        battleModeManager?.BattleModeTimerEndingSignal.RemoveListener(HandleTimerWarningMessageShow);
        RelicManager.DelayedDisplayRequest.RemoveListener(HandleRelicDelayedDisplayRequest);
        
        if (floatingRewardManager)
        {
            floatingRewardManager.UnregisterReceiver(goldUI);
            floatingRewardManager.UnregisterReceiver(towerHPUI);
            floatingRewardManager.UnregisterReceiver(deckButton);
            floatingRewardManager.UnregisterReceiver(blessingCollectionUI);
            floatingRewardManager.UnregisterReceiver(sinCollectionUI);
            floatingRewardManager.UnregisterReceiver(mutatorCollectionUI);
        }
    }

    private void Update()
    {
        if (saveManager.IsBattleMode())
        {
            battleModeManager.RefreshBattleModeUI();
        }
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && 
               relicManager != null &&
               saveManager != null &&
               statusEffectManager != null &&
               battleModeManager != null &&
               pubsubManager != null &&
               preferencesManager != null;
    }

    protected override void Initialize()
    {
        base.Initialize();

        RefreshState();
        RefreshLocalizedUI();
        RelicManager.DelayedDisplayRequest.AddListener(HandleRelicDelayedDisplayRequest);
        LansaLix.CoreSignals.LanguageChanged.AddListener(HandleLanguageChanged);
    }

    private void RefreshLocalizedUI()
    {
        relicManager.AddRelicNotifications(blessingCollectionUI);
        blessingCollectionUI.Set(saveManager.GetCollectedRelics());
        blessingCollectionUI.SetStatusEffectManager(statusEffectManager);
        
        relicManager.AddRelicNotifications(sinCollectionUI);
        sinCollectionUI.SetStatusEffectManager(statusEffectManager);
        
        relicManager.AddRelicNotifications(mutatorCollectionUI);
        mutatorCollectionUI.SetMutators(saveManager.GetMutators());
        mutatorCollectionUI.SetStatusEffectManager(statusEffectManager);

        challengeInfoUI.Refresh(saveManager);

        int bossRunLength = saveManager.GetRunLengthWithoutHellforgedBoss();
        if (bossRunLength > 0)
        {
            bossTargetUI.Set(saveManager.GetScenarioData(bossRunLength - 1));
        }

        InnerGameSpeedChange();
        classesUI.Initialize(saveManager);
        covenantUI.Refresh(saveManager);
        winStreakUI.Refresh(saveManager.GetWinStreakDataForActiveRunType());
    }

    private void RefreshDataFromSave()
    {
        deckButton.Set(saveManager.GetVisibleDeckCount());
        goldUI.Set(saveManager.GetGold());
        towerHPUI.SetHP(saveManager.GetTowerHP(), saveManager.GetMaxTowerHP());
        InnerGameSpeedChange();
        
        HandlePyreAttackChanged(saveManager.GetDisplayedPyreAttack(), saveManager.GetDisplayedPyreNumAttacks());

        if (saveManager.ShowPactCrystals())
        {
            var dlcData = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);
            HandlePactCrystalsChanged(dlcData.GetCrystals());
        }
        else
        {
            crystalHudCountUI.EnableVisibility(false);
        }
    }

    private void HandleScreenChanged()
    {
        RefreshState();
        RefreshLocalizedUI();
        tooltipManager.ClearTooltips();
        trainStatsUI.HandleScreenChanged();
        
        bool championUpgradeScreenActive = screenManager?.GetScreenActive(ScreenName.ChampionUpgrade) ?? false;
        bool uiScaleIsLarge = preferencesManager.GetUIScaleMode() == PreferencesManager.UIScaleMode.Large;
        bool hideMultiplayerHud = uiScaleIsLarge && championUpgradeScreenActive;
        
        multiplayerHudRoot.alpha = hideMultiplayerHud ? 0f : 1f;
    }

    private void HandleGameSpeedChangedSignal()
    {
        if (preferencesManager == null || saveManager == null)
        {
            return;
        }
        tooltipManager.RehoverSelectedObject(gameSpeedUI, inputManager);
        InnerGameSpeedChange();
    }
    private void InnerGameSpeedChange()
    {
        if (preferencesManager == null || saveManager == null)
        {
            return;
        }
        gameSpeedUI.Set(saveManager.GetActiveGameSpeed(), preferencesManager.GameSpeedMode);
    }

    private void RefreshPyreArmorUI()
    {
        int baselineArmor = 0;
        bool hasArmorRelic = false;
        foreach( RelicData armorRelicData in pyreArmorRelicDatas )
        {
            if (saveManager.GetHasRelic(armorRelicData))
            {
                hasArmorRelic = true;
                // Assign the static armor from the relic to our baseline
                var relicStatusEffects = armorRelicData.GetFirstRelicEffectData<RelicEffectAddStatusEffectOnSpawn>();
                baselineArmor += relicStatusEffects.GetParamStatusEffects()[0].count;
            }
        }

        var pyreArmorParameters = new PyreArmorUI.Parameters
        {
            hasArmorRelic = hasArmorRelic,
            isInBattle = saveManager.IsInBattle(),
            baselineArmor = baselineArmor
        };

        pyreArmorUI.SetData(pyreArmorParameters);
    }
    private void RefreshProgressInfo()
    {
        runDistanceUI.Refresh(saveManager);
        RefreshPyreArmorUI();
        
        if (saveManager.ShowPactCrystals())
        {
            var dlcData = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);
            HandlePactCrystalsChanged(dlcData.GetCrystals());
        }
        
        if (saveManager.IsInBattle())
        {
            var scenarioData = saveManager.GetScenarioData(saveManager.GetDisplayDistance() - 1);
            if (scenarioData != null)
            {
                battleInfoUI.Show(scenarioData);
                return;
            }
        }
        
        battleInfoUI.Hide();
    }

    void RefreshState()
    {
        SetState(GetAppropriateState());
        RefreshProgressInfo();
        RefreshTrainStats();
    }

    private State GetAppropriateState()
    {
        if (screenManager != null)
        {
            var desiredHudState = screenManager.GetHudState();
            if (desiredHudState != State.NONE)
            {
                return desiredHudState;
            }
        }

        return State.Hidden;
    }

    private void SetState(State newState)
    {
        if (state == newState)
        {
            return;
        }
        state = newState;

        gameplayHudRoot.SetActive(state == State.Normal);
        multiplayerHudRoot.gameObject.SetActive((state == State.Normal || state == State.Spectator) && saveManager.IsMultiplayerRun());

        if (multiplayerHudRoot.gameObject.activeSelf)
        {
            battleModeUI.gameObject.SetActive(saveManager.IsBattleMode());
            if (saveManager.IsBattleMode())
            {
                battleModeUI.Initialize(battleModeManager, saveManager);
                battleModeManager.RefreshBattleModeUI();
                battleModeManager.BattleModeTimerEndingSignal.AddListener(HandleTimerWarningMessageShow);
            }
        }
        
        if (gameplayHudRoot.activeSelf)
        {
            RefreshDataFromSave();
        }

        RefreshSettingsButton();
        settingsButtonResizer?.ApplyAlternativeDimensions(!gameplayHudRoot.activeSelf, 0f);

        if (multiplayerHudRoot.gameObject.activeSelf && saveManager.GetGameSequence() != SaveData.GameSequence.Initial)
        {
            livePresenceUI.Initalize(pubsubManager, saveManager, preferencesManager, battleModeManager, screenManager, gameStateManager);
        }

        if (notificationRepositioner)
        {
            var didAdjust = notificationRepositioner.ApplyDimensions(state.ToString());
            if (!didAdjust)
            {
                notificationRepositioner.ApplyAlternativeDimensions(false, 0f);
            }
        }

        ToggleHudNavigation(false);
    }

    private void RefreshSettingsButton()
    {
        var isAccessible = state != State.Hidden;
        if (inputManager.currentInputDeviceMode == InputDeviceType.Gamepad)
        {
            isAccessible = gameplayHudRoot.activeSelf;
        }

        settingsButton.gameObject.SetActive(isAccessible);
    }

    private void RefreshTrainStats()
    {
        if (trainStatsUI != null && trainStatsUI.gameObject.activeInHierarchy)
        {
            trainStatsUI.SetCardsPerTurn(saveManager.GetBalanceData().GetStartOfTurnCards(), saveManager.GetStartOfTurnCards());
            var baseEnergy = saveManager.GetBalanceData().GetStartOfTurnEnergy();
            var effectiveEnergy = relicManager.ShouldConserveEnergyStartOfTurn() ? 0 : baseEnergy;
            effectiveEnergy += relicManager.GetEnergyPerTurnModification();
            trainStatsUI.SetEnergyPerTurn(baseEnergy, effectiveEnergy);

            trainStatsUI.SetCapacityPerFloor(saveManager.GetBalanceData().GetCharacterCapacityPerFloor(), saveManager.GetCharacterCapacityPerFloor());
        }
        if (towerHPUI != null && towerHPUI.gameObject.activeInHierarchy)
        {
            var isFragile = relicManager.GetPyreStatusEffectCount("fragile") > 0;
            towerHPUI.SetFragile(isFragile);
        }
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        if (DepInjector.MapProvider(newProvider, ref saveManager))
        {
            saveManager.AddDeckNotifications(deckButton);
            saveManager.goldChangedSignal.AddListener(goldUI.HandleGoldChanged);
            saveManager.pyreHPChangedSignal.AddListener(HandleHPChanged);
            saveManager.gameSpeedChangedSignal.AddListener(HandleGameSpeedChangedSignal);
            saveManager.pyreAttackChangedSignal.AddListener(HandlePyreAttackChanged);
            saveManager.pactCrystalsChangedSignal.AddListener(HandlePactCrystalsChanged);
            blessingCollectionUI.SetSaveManager(saveManager);
            RefreshDataFromSave();
        }
        
        if (DepInjector.MapProvider(newProvider, ref screenManager))
        {
            screenManager.screenChangedSignal.AddListener(HandleScreenChanged);
        }

        if (DepInjector.MapProvider(newProvider, ref combatManager))
        {
            combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
            combatManager.combatFinishedSignal.AddListener(HandleCombatFinishedSignal);
            combatManager.pyreArmorChangedSignal.AddListener(HandlePyreArmorChanged);
            combatManager.turnCountSignal.AddListener(HandleCombatTurnSignal);
        }

        if (DepInjector.MapProvider(newProvider, ref relicManager))
        {
            relicManager.AddRelicNotifications(this);
            RelicManager.RelicAdded.AddListener(HandleRelicAdded);
        }

        if (DepInjector.MapProvider(newProvider, ref heroManager))
        {
            sinCollectionUI.Set(heroManager.GetHeroBlessings());
        }

        DepInjector.MapProvider(newProvider, ref statusEffectManager);
        if (DepInjector.MapProvider(newProvider, ref cardStatistics))
        {
            blessingCollectionUI.SetCardStatistics(cardStatistics);
            sinCollectionUI.SetCardStatistics(cardStatistics);
        }
        if (DepInjector.MapProvider(newProvider, ref floatingRewardManager))
        {
            floatingRewardManager.RegisterReceiver(goldUI);
            floatingRewardManager.RegisterReceiver(towerHPUI);
            floatingRewardManager.RegisterReceiver(deckButton);
            floatingRewardManager.RegisterReceiver(blessingCollectionUI);
            floatingRewardManager.RegisterReceiver(sinCollectionUI);
            floatingRewardManager.RegisterReceiver(mutatorCollectionUI);
        }
        DepInjector.MapProvider(newProvider, ref pubsubManager);
        DepInjector.MapProvider(newProvider, ref battleModeManager);
        DepInjector.MapProvider(newProvider, ref preferencesManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
        DepInjector.MapProvider(newProvider, ref graphicsManager);
        DepInjector.MapProvider(newProvider, ref gameVFXManager);

        if (graphicsManager != null && gameVFXManager != null)
        {
            graphicsManager.screenSettingsChangedSignal.AddListener(HandleResolutionChanged);
            var screenSettings = graphicsManager.CurrentScreenSettings;
            HandleResolutionChanged(screenSettings);
        }
    }

    private void HandleCombatTurnSignal(int currentWave, int totalWaves, bool showCurrentWaveOnly)
    {
        battleTurnCounter?.Set(currentWave, totalWaves, showCurrentWaveOnly);
    }

    private void HandleCombatPhaseSignal(CombatManager.Phase phase)
    {
        switch(phase)
        {
            case CombatManager.Phase.HeroTurn:
                tooltipManager.ClearTooltips();
                break;
        }
    }

    private void HandleCombatFinishedSignal()
    {
        saveManager.SetActiveTimingLudacrisMode(false);
        HandleGameSpeedChangedSignal();
    }

    private void HandleLanguageChanged()
    {
        RefreshLocalizedUI();
    }

    private void HandleRelicDelayedDisplayRequest(RewardType rewardType)
    {
        switch(rewardType)
        {
            case RewardType.EnemyRelic:
                sinCollectionUI.HideRelics();
                break;
            case RewardType.Mutator:
                mutatorCollectionUI.HideRelics();
                break;
        }
    }

    public override ScreenName GetScreenName()
    {
        return ScreenName.Hud;
    }

    public override State GetHudState()
    {
        return State.NONE;
    }

    public override bool DoesBlockInteractions()
    {
        return navigationEnabled;
    }

    public override bool AllowUINavigation()
    {
        return base.AllowUINavigation() && navigationEnabled;
    }

    public override bool HandleBaseScreenChange()
    {
        return true;
    }
    
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return blessingCollectionUI.GetDefaultGameUISelectable() ??
               classesUI.SelectableUI;
    }

    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.Hud;
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (livePresenceUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (blessingCollectionUI.ApplyScreenInput(triggeredUI, triggeredMappingID, navigationEnabled))
        {
            return true;
        }

        if (trainStatsUI.ApplyScreenInput(triggeredUI, triggeredMappingID))
        {
            return true;
        }

        deckButtonComponent = deckButtonComponent ?? deckButton.GetComponent<GameUISelectableButton>();
        if (deckButtonComponent.TryTrigger(triggeredUI, triggeredMappingID))
        {
            soundManager.PlaySfx("UI_PlayButtonSelected_HUD");
            screenManager.SetScreenActive(ScreenName.Deck, true, (screen) =>
            {
                (screen as DeckScreen).Setup(new DeckScreen.Params(){mode = DeckScreen.Mode.Deck});
            });
            return true;
        }

        if (minimapButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            screenManager.ShowScreen(ScreenName.Minimap);
            return true;
        }

        if (settingsButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            screenManager.HandleCommonInputs(InputManager.Controls.Settings);
            return true;
        }

        if (gameSpeedUI.gameUISelectable is GameUISelectableButton gameSpeedButton && gameSpeedButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            saveManager.ToggleGameSpeed();
            return true;
        }

        switch (triggeredMappingID)
        {
            case InputManager.Controls.AccessHud:
                if (state == State.Normal && inputManager.currentInputModeUsesNavigation)
                {
                    ToggleHudNavigation(!navigationEnabled);
                    return true;
                }
                break;
            case InputManager.Controls.Close:
                if (navigationEnabled)
                {
                    ToggleHudNavigation(false);
                    return true;
                }
                break;
            case InputManager.Controls.PointerEnter:
                if (triggeredUI != null)
                {
                    var relicIconUI = triggeredUI.GetUISubComponent<RelicIconUI>();
                    if (relicIconUI != null)
                    {
                        if (blessingCollectionUI.SetSelectedRelic(relicIconUI) ||
                            sinCollectionUI.SetSelectedRelic(relicIconUI) ||
                            mutatorCollectionUI.SetSelectedRelic(relicIconUI))
                        {
                            return true;
                        }
                    }

                    var hoveredTowerHPUI = triggeredUI.GetUISubComponent<TowerHPUI>();
                    if (hoveredTowerHPUI != null)
                    {
                        hoveredTowerHPUI.SetHovered(true);
                        return true;
                    }
                }
                break;
            case InputManager.Controls.PointerExit:
                if (triggeredUI != null)
                {
                    blessingCollectionUI.SetSelectedRelic(null);
                    sinCollectionUI.SetSelectedRelic(null);
                    mutatorCollectionUI.SetSelectedRelic(null);
                    towerHPUI.SetHovered(false);
                }
                break;
            case InputManager.Controls.LudacrisMode:
                if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
                {
                    saveManager.SetActiveTimingLudacrisMode(mapping.gestureID == InputGesture.Pressed);
                    HandleGameSpeedChangedSignal();
                    return true;
                }
                break;
            case InputManager.Controls.PreviewMode:
                if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
                {
                    saveManager.SetTemporaryBattlePreviewEnabled(mapping.gestureID == InputGesture.Pressed);
                    return true;
                }
                break;
        }

        return false;
    }

    private void ToggleHudNavigation(bool enabled)
    {
        navigationEnabled = enabled;
        PreviouslySelectedUI = null;
        toggleWhenFocused.ForEach(b => b.SetActive(enabled));
        screenManager.UpdateInteractable();

        (screenManager.GetScreen(ScreenName.Game) as GameScreen)?.DropHandUISelect();
    }
    
    private void HandleHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        towerHPUI.HandleHPChanged(data);
    }

    private void HandlePyreAttackChanged(int value, int numAttacks)
    {
        pyreAttackUI.ChangeCount(value, numAttacks);
    }

    private void HandlePyreArmorChanged(int value)
    {
        pyreArmorUI.ChangeCount(value);
    }
    private void HandleRelicAdded(List<RelicState> allRelics, RelicState newRelic, Team.Type team)
    {
        if (team != Team.Type.Monsters) return;
        RefreshPyreArmorUI();
    }
    private void HandlePactCrystalsChanged(int value)
    {
        crystalHudCountUI.EnableVisibility(true);
        crystalHudCountUI.SetSaveManager(saveManager);
        crystalHudCountUI.ChangeCount(value);
    }

    public void EmoteMessageReceived(Sprite sprite, string playerName)
    {
        livePresenceUI.EmoteMessageReceived(sprite, playerName);
    }

    private void HandleResolutionChanged(GraphicsSettingsManager.ScreenSettings screenSettings)
    {
        var width = screenSettings.resolution.width;
        var height = screenSettings.resolution.height;

        if (cardTrailRenderTexture != null)
        {
            if (cardTrailRenderTexture.width == width && cardTrailRenderTexture.height == height)
            {
                return;
            }

            cardTrailRenderTexture.Release();
        }

        cardTrailRenderTexture = new RenderTexture(width, height, 0);
        cardTrailRenderTexture.Create();

        gameVFXManager.CardTrailManager.SetRenderTexture(cardTrailRenderTexture);
        renderTextureImage.texture = cardTrailRenderTexture;
        renderTextureImage.enabled = true;
    }
    
    public override void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
    {
        base.OnInputModeChanged(newDeviceID, previousDeviceID);

        RefreshSettingsButton();

        if (!inputManager.currentInputModeUsesNavigation)
        {
            ToggleHudNavigation(false);
        }
    }

    private void HandleTimerWarningMessageShow()
    {
        if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
        {
            warningMessageUI.Show();
        }
    }

    public void RelicAddedNotification(List<RelicState> relics, RelicState newRelic, Team.Type team)
    {
        RefreshTrainStats();
    }

    public void RelicTriggeredNotification(RelicState relic, IRelicEffect triggeredEffect)
    {
    }

    public float GetHudScreenHeight()
    {
        gameplayRectTransform = gameplayRectTransform ?? gameplayHudRoot.GetComponent<RectTransform>();
        var corners = new Vector3[4];
        gameplayRectTransform.GetWorldCorners(corners);
        var height = corners[1].y - corners[0].y + 10f; // Add padding
        return height;
    }

    public RectTransform GetGameSpeedButtonTransform()
    {
        return gameSpeedUI.transform as RectTransform;
    }

    public RectTransform GetFirstVisibleBlessingTransform()
    {
        return blessingCollectionUI.GetFirstVisibleTransform();
    }

    public RectTransform GetCrystalCountTransform()
    {
        return crystalHudCountUI.transform as RectTransform;
    }
}
