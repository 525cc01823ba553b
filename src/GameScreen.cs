/*
 * Runs the battle screen: it wires the hand, HUD, room, victory UI and the hero, monster and
 * combat managers together as providers arrive through the dependency injector. Once the scenario
 * provider is fully installed it reads the saved scenario. If the save says the run is in battle,
 * it queues loading tasks and then starts the scenario coroutine; otherwise it sets up without a
 * scenario and goes straight to the victory UI. Input passes through ApplyScreenInput, which
 * offers each event to the HUD, victory UI, tooltips, room and hand in a fixed order. When
 * NoMoreHeroes is called during combat, EndCombat records the battle and shows a result, and
 * ShowScreenAfterBattle walks queued story events before opening the map.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using System.Collections.Generic;

public sealed class GameScreen : UIScreen, ICharacterNotifications, IProvider
{
    // Serializable Vars

    [SerializeField] private AllGameData allGameData;
    [SerializeField] private HandUI handUI;
    [SerializeField] private CharacterTooltipContainer characterTooltipsUI;
    [SerializeField] private RoomUI roomUI;
    [SerializeField] private FaderUI faderUI;
    [SerializeField] private MessageUI messageUI;

    [SerializeField] private BattleHud battleHud;
    [SerializeField] private VictoryUI victoryUI;
    [SerializeField] private GameUISelectableWithNavigation towerSelectable;

    [Space]
    [SerializeField] private HeroManager heroManager;
    [SerializeField] private MonsterManager monsterManager;
    [SerializeField] private CombatManager combatManager;

    // Non Serializable Vars
    private ScenarioData loadScenarioData;

    private ScenarioManager scenarioManager;
    private CheatScreen cheatScreen;
    private SaveManager saveManager;
    private GameVFXManager vfxManager;
    private PubSubManager pubsubManager;
    private GameStateManager gameStateManager;

    /// <summary>
    /// Gate for GetUISelectableOnLayerChange. HandleCombatPhaseSignal sets it true on the
    /// MonsterTurn phase and false on the Start phase, so layer changes select nothing until the
    /// player's first turn.
    /// </summary>
    private bool canAcceptInputs = false;
    /// <summary>
    /// Selection remembered when navigation jumps up to the tower; MoveNavigationToHand restores it
    /// if it can still be selected, then clears it.
    /// </summary>
    private IGameUIComponent previouslySelectedComponent;

    /// <summary>
    /// Handle to the running EndCombat coroutine. FinishScenario won't start a second one while
    /// this is set, and nothing in this class clears it.
    /// </summary>
    private Coroutine scenarioEndCoroutine;

    /// <summary>
    /// Registers this screen as a provider and subscribes to the combat signals; OnDestroy undoes
    /// both, so the two methods must stay paired.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        DepInjector.AddProvider(this);

        if (faderUI != null)
        {
            faderUI.FadeOff(true);
        }

        combatManager.killCamEnabledSignal.AddListener(HandleKillCamStarted);
        combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
    }

    /// <summary>
    /// Mirrors Start and also removes the "Game" cheat group that NewProviderAvailable added.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        DepInjector.RemoveProvider(this);

        cheatScreen?.RemoveCheats("Game");

        combatManager.killCamEnabledSignal.RemoveListener(HandleKillCamStarted);
        combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
        
        soundManager?.StopMusic(0.25f);
    }

    /// <summary>
    /// Hides the battle HUD whenever the screen's active state changes, in either direction;
    /// ShowNewScenario shows it again for a battle.
    /// </summary>
    public override void SetScreenActive(bool active)
    {
        base.SetScreenActive(active);
        battleHud.SetActive(false, false, 0.0f);
    }

    /// <summary>
    /// Called once for each provider. MapProvider returns true when the provider fits the field's
    /// type, and only then are the cheats registered or the VFX and sound managers pushed into the
    /// hero and monster managers.
    /// </summary>
    public override void NewProviderAvailable(IProvider provider)
    {
        base.NewProviderAvailable(provider);
        DepInjector.MapProvider(provider, ref scenarioManager);
        DepInjector.MapProvider(provider, ref saveManager);
        DepInjector.MapProvider(provider, ref pubsubManager);
        DepInjector.MapProvider(provider, ref gameStateManager);

        if (DepInjector.MapProvider(provider, ref cheatScreen))
        {
            cheatScreen.AddCheat("Win Battle", "Game", () =>
            {
                StartCoroutine(heroManager.Cheat_EndBattle());
            }, true);

            cheatScreen.AddCheat("Shuffle Music", "Game", () =>
            {
                soundManager.StopMusic(0.0f);
                soundManager.PlayBattleMusic(0.0f);
            }, false);
        }
        
        if (DepInjector.MapProvider(provider, ref vfxManager))
        {
            heroManager.SetVFXManager(vfxManager);
            monsterManager.SetVFXManager(vfxManager);
        }
        
        if (DepInjector.MapProvider(provider, ref soundManager))
        {
            heroManager.SetSoundManager(soundManager);
            monsterManager.SetSoundManager(soundManager);
        }
    }

    /// <summary>
    /// Returns no selectable before the first MonsterTurn phase, so changing layers during scenario
    /// setup doesn't grab focus.
    /// </summary>
    protected override IGameUIComponent GetUISelectableOnLayerChange(bool restorePrevious)
    {
        if (!canAcceptInputs)
        {
            return null;
        }

        return base.GetUISelectableOnLayerChange(restorePrevious);
    }

    /// <summary>
    /// The scenario starts only once ScenarioManager is fully installed, and it reads from
    /// saveManager, so the save manager has to be mapped before then.
    /// </summary>
    public override void NewProviderFullyInstalled(IProvider provider)
    {
        base.NewProviderFullyInstalled(provider);

        if (provider is ScenarioManager)
        {
            StartNewScenario(saveManager.GetCurrentScenarioData());
        }
    }

    public override void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);
        // Unmaps every field that NewProviderAvailable can map, the sound manager included.
        DepInjector.UnmapProvider(removeProvider, ref scenarioManager);
        DepInjector.UnmapProvider(removeProvider, ref cheatScreen);
        DepInjector.UnmapProvider(removeProvider, ref saveManager);
        DepInjector.UnmapProvider(removeProvider, ref vfxManager);
        DepInjector.UnmapProvider(removeProvider, ref soundManager);
        DepInjector.UnmapProvider(removeProvider, ref pubsubManager);
        DepInjector.UnmapProvider(removeProvider, ref gameStateManager);
    }

    /// <summary>
    /// Initialization also waits for the pub/sub and game state managers, which EndCombat and
    /// ShowVictoryUI use.
    /// </summary>
    protected override bool CanInitialize()
    {
        return base.CanInitialize() &&
            pubsubManager != null &&
            gameStateManager != null;
    }

    protected override void Initialize()
    {
        base.Initialize();
        // The tooltip container needs the input manager, which becomes usable only once the base
        // class has initialized.
        characterTooltipsUI.Setup(inputManager);
    }

    public override ScreenName GetScreenName()
    {
        return ScreenName.Game;
    }

    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.Bottom;
    }

    /// <summary>
    /// Only during the MonsterTurn phase does this return a default: the first card in the hand, or
    /// the HUD's default when the hand list is null or empty.
    /// </summary>
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        if (combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn)
        {
            return (handUI.GetCardUIList()?.GetValueOrDefault(0)?.SelectableUI ?? battleHud.GetDefaultGameUISelectable());
        }

        return null;
    }

    public override void SetScreenInteractable(bool setInteractable)
    {
        base.SetScreenInteractable(setInteractable);
        // Passes interactability on to the hand so its cards follow the screen's state.
        handUI.OnSetScreenInteractable(setInteractable);
    }

    public void DropHandUISelect()
    {
        // OrNull makes the call a no-op when the hand UI reference is missing or destroyed.
        GameObjectUtil.OrNull(handUI)?.InputDeselect(null, null);
    }

    /// <summary>
    /// Routes one input event. The HUD and then the victory UI may consume it first. Tooltips
    /// always see the event without consuming it. Room, navigation and hand handling apply only in
    /// a player action phase that allows external input. The method ends by returning true in every
    /// case, so this screen always reports the event as handled.
    /// </summary>
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (battleHud.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (victoryUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        characterTooltipsUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

        if (combatManager.IsPlayerActionPhase() && combatManager.AllowExternalInput)
        {
            // Room input and navigation run only while the hand has no active selection, or while
            // that selection is hidden.
            if (!handUI.IsHandSelectionActive() || handUI.IsHandSelectionHidden())
            {
                roomUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

                // Tower and hand jumps apply only in a navigation input mode, with no card picked
                // and the hand in its Battle state.
                if (InputManager.Inst.currentInputModeUsesNavigation && !handUI.GetSelectionBehaviour().IsCardSelected() && handUI.CurrentState == HandUI.HandState.Battle)
                {
                    bool towerOrHudTooltipSelected = handUI.GetSelectionBehaviour().IsNavigatingTower() || handUI.GetSelectionBehaviour().IsViewingRoomTooltips();
                    bool handSelected = handUI.GetSelectionBehaviour().IsNavigatingHandTopRow();

                    // Down pressed while tower or hud tooltip is selected, move to hand
                    if (towerOrHudTooltipSelected && triggeredMappingID == InputManager.Controls.Down)
                    {
                        MoveNavigationToHand();
                        return true;
                    }
                    // Up pressed while hand is selected, move to tower
                    else if (handSelected && triggeredMappingID == InputManager.Controls.Up)
                    {
                        MoveNavigationToTower();
                        return true;
                    }
                }

                // Player is navigating... no UI selected... move selection to hand
                if (InputManager.Inst.currentInputModeUsesNavigation && InputManager.Inst.GetSelectedGameUIComponent() == null)
                {
                    MoveNavigationToHand();
                }

                // Pointer enter and exit toggle the hover state of character stat widgets
                // directly.
                if (triggeredUI is CharacterStatUISelectable character)
                {
                    if (triggeredMappingID == InputManager.Controls.PointerEnter)
                    {
                        character.SetHovered(true);
                    }
                    else if (triggeredMappingID == InputManager.Controls.PointerExit)
                    {
                        character.SetHovered(false);
                    }
                }
            }

            // The hand still gets the event when its own selection is active, since that check
            // sits outside the room branch.
            if (handUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
            {
                return true;
            }
        }

        // Cheat, Settings and Minimap controls go to the screen manager's shared handler when
        // nothing above consumed them.
        if (triggeredMappingID == InputManager.Controls.Cheat ||
            triggeredMappingID == InputManager.Controls.Settings ||
            triggeredMappingID == InputManager.Controls.Minimap)
        {
            screenManager.HandleCommonInputs(triggeredMappingID);
        }

        return true;
    }

    /// <summary>
    /// Restores the selection saved by MoveNavigationToTower if it can still be selected; otherwise
    /// it uses the screen manager's default. Either way the saved selection is cleared.
    /// </summary>
    public void MoveNavigationToHand()
    {
        if (previouslySelectedComponent != null && previouslySelectedComponent.CanBeSelected())
        {
            InputManager.Inst.SelectGameUIComponent(previouslySelectedComponent);
        }
        else
        {
            screenManager.SelectDefaultGameObject();
        }

        previouslySelectedComponent = null;
    }

    public void MoveNavigationToTower()
    {
        // Saves the current selection before moving to the tower, so that Down can return to the
        // same card.
        previouslySelectedComponent = InputManager.Inst.GetSelectedGameUIComponent();
        InputManager.Inst.SelectGameUIComponent(towerSelectable);
    }

    /// <summary>
    /// Any other phase leaves input state and navigation unchanged.
    /// </summary>
    private void HandleCombatPhaseSignal(CombatManager.Phase newPhase)
    {
        switch (newPhase)
        {
            case CombatManager.Phase.MonsterTurn:
                canAcceptInputs = true;
                break;
            case CombatManager.Phase.MonsterTurnQueueClear:
                // Once the monster turn queue clears, navigation returns to the hand so the player
                // has a selection.
                MoveNavigationToHand();
                break;

            case CombatManager.Phase.Start:
                canAcceptInputs = false;
                break;
        }
    }

    /// <summary>
    /// If the scenario manager hasn't arrived yet, nothing is shown now. NewProviderFullyInstalled
    /// later calls this method again with the saved scenario, which replaces the stored one.
    /// </summary>
    public void StartNewScenario(ScenarioData scenarioData)
    {
        loadScenarioData = scenarioData;
        if (scenarioManager != null)
        {
            ShowNewScenario();
        }
    }

    private void ShowNewScenario()
    {
        // The save's game sequence picks the path: InBattle loads and plays the scenario, and any
        // other value treats the battle as finished and shows the victory UI.
        if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
        {
            ShowLoadingScreenBeforeScenario(() =>
            {
                battleHud?.SetActive(true, true, saveManager.GetActiveTiming().PreBattleHudAnimationPause);
                StartCoroutine(scenarioManager.StartNewScenario(loadScenarioData));
            });
        }
        else // Scenario is already over
        {
            ShowLoadingScreenBeforeVictoryUI(() =>
            {
                scenarioManager.SetupWithoutScenario();
                ShowVictoryUI(ShowScreenAfterBattle);
            });
        }
    }

    /// <summary>
    /// Queues the victory-UI preloads first, with no callback, so reward screens are ready after
    /// the battle. It then queues class assets, the dialog and minimap screens, and finally the
    /// scenario assets task, which carries the callback.
    /// </summary>
    private void ShowLoadingScreenBeforeScenario(System.Action callback)
    {
        ShowLoadingScreenBeforeVictoryUI(null);
        LoadingScreen.AddTask(new LoadClassAssets(LoadingScreen.DisplayStyle.FullScreen));
        LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Dialog));
        LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Minimap));
        LoadingScreen.AddTask(new LoadScenarioAssets(loadScenarioData, LoadingScreen.DisplayStyle.FullScreen, callback));
    }

    /// <summary>
    /// Preloads the victory UI's assets and the reward, draft, deck and relic-choice screens; the
    /// callback is attached to the last of these tasks.
    /// </summary>
    private void ShowLoadingScreenBeforeVictoryUI(System.Action callback)
    {
        victoryUI.PreloadAssets();
        LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Reward));
        LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Draft));
        LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Deck));
        LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.RelicChoice, callback));
    }

    /// <summary>
    /// Infinite scenarios never end here. The method only starts EndCombat and returns, so a caller
    /// yielding on it doesn't wait for the end sequence to finish.
    /// </summary>
    private IEnumerator FinishScenario()
    {
        if (saveManager.IsInfiniteScenario)
        {
            yield break;
        }

        if (scenarioEndCoroutine != null)
        {
            yield break;
        }

        Log.Verbose(LogGroups.Gameplay, "FinishScenario - Starting Coroutine");
        scenarioEndCoroutine = StartCoroutine(EndCombat());
    }

    /// <summary>
    /// Order matters: combat stops and dead characters are removed before the deck screen closes.
    /// The post-battle pause and the HUD hide come next, then the scenario stops, and only after
    /// that is the battle recorded and announced.
    /// </summary>
    private IEnumerator EndCombat()
    {
        yield return combatManager.StopCombat(true);
        yield return combatManager.RemoveDeadCharacters();

        Log.Verbose(LogGroups.Gameplay, "EndCombat - Combat No Longer Running");

        screenManager.SetScreenActive(ScreenName.Deck, false);

        yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().PostBattlePause);
        battleHud?.SetActive(false, true);
        yield return scenarioManager.StopScenario();

        saveManager.BattleComplete();

        // GetCurrentDistance() - 1 is used as the index of the battle just finished; for example,
        // a distance of 3 reports battle index 2.
        pubsubManager.UpdatePresence(new PubSubPresence()
        {
            Event = PubSubPresence.PresenceEvent.BattleEnd,
            BattleIndex = saveManager.GetCurrentDistance() - 1,
            TrainHP = saveManager.GetTowerHP(),
            MaxTrainHP = saveManager.GetMaxTowerHP(),
            Score = saveManager.GetScore(),
        });

        // Test scenarios end with a dialog that returns to the main menu instead of showing the
        // victory UI and the rewards.
        if (saveManager.InTestScenario)
        {
            Dialog.Data dialogData = new Dialog.Data()
            {
                content = "End of Test Scenario.",
                anchor = Dialog.Anchor.Center,
                showOverlay = true,
                defaultIsButton1 = true,
                button1Text = "Back to Main Menu",
                callback1 = () => screenManager.ShowScreen(ScreenName.MainMenu),
            };

            yield return screenManager.WaitForDialog(dialogData);
        }
        else
        {
            ShowVictoryUI(ShowScreenAfterBattle);
        }
    }

    /// <summary>
    /// Uses the same distance - 1 index for the battle record. Rewards are fetched and loaded
    /// against the save before the victory UI is shown, and the UI's navigation layer is pushed so
    /// that it receives input.
    /// </summary>
    private void ShowVictoryUI(System.Action callback)
    {
        Log.Verbose(LogGroups.Gameplay, "Showing Victory UI");
        int completedDistance = saveManager.GetCurrentDistance() - 1;
        ScoringData scoringData = saveManager.GetBalanceData().GetScoringData();
        var battleRecord = saveManager.GetBattleRecord(completedDistance);
        var rewards = new List<RewardState>();

        // Rewards are only loaded when this was not the final battle of the run.
        if (completedDistance + 1 < saveManager.GetRunLength())
        {
            rewards = saveManager.GetPostBattleRewardsAtDistance(completedDistance);

            foreach(RewardState reward in rewards)
            {
                reward.LoadRewardData(saveManager);
            }
        }

        victoryUI.Show(battleRecord, rewards, scoringData, screenManager, soundManager, gameStateManager, saveManager, callback);
        PushNavigationLayer(victoryUI.GetComponent<INavigationLayer>());
    }

    /// <summary>
    /// Stops on game over or when the main menu is showing. Otherwise it marks the run as leaving
    /// the battle and shows one queued story event. Completing that event calls this method again,
    /// so each queued event plays in turn, and the map opens once the queue is empty.
    /// </summary>
    private void ShowScreenAfterBattle()
    {
        if (saveManager.GetGameSequence() == SaveData.GameSequence.GameOver)
        {
            return;
        }
        if (screenManager.GetScreenActive(ScreenName.MainMenu))
        {
            return;
        }

        saveManager.SetGameSequence(SaveData.GameSequence.LeavingBattle);
        if (saveManager.TryGetNextQueuedEvent(out FollowupEventState followupEvent))
        {
            // The setup callback queues any follow-ups from this story, marks the event seen and
            // writes the save to file, so the progress survives a quit mid-event.
            screenManager.ShowScreen(ScreenName.StoryEvent, (IScreen screen) =>
            {
                (screen as StoryEventScreen).SetupStory(followupEvent.StoryEventData);
                saveManager.QueueFollowupEvents(followupEvent.StoryEventData);
                followupEvent.MarkSeen();
                saveManager.Save(writeToFile: true);
            });
            screenManager.OnScreenCompleted(ScreenName.StoryEvent, (IScreen screen) =>
            {
                ShowScreenAfterBattle();
            });
        }
        else
        {
            screenManager.ShowScreen(ScreenName.Map);
        }
    }

    /// <summary>
    /// These notification handlers do nothing on this screen.
    /// </summary>
    public IEnumerator CharacterAdded(CharacterState character, CardState fromCard) { yield break; }
    public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
    {
        yield break;
    }

    public IEnumerator NoMoreHeroes()
    {
        // Ends the scenario only when combat is still running, which stops a late notification
        // from ending the battle twice.
        if (combatManager.GetIsRunningCombat())
        {
            yield return FinishScenario();
        }
    }
    public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect) { }

    /// <summary>
    /// Pile positions come from the HUD in world space and are converted through the room's main
    /// camera when screen space is asked for; the draw, consume and eaten variants follow the same
    /// pattern.
    /// </summary>
    public Vector3 GetDiscardPileLocation(bool useScreenSpace = false)
    {
        Vector3 location = battleHud.GetDiscardPileLocation();
        if (!useScreenSpace)
        {
            return location;
        }

        return WorldToScreenPoint(location);
    }
    public Vector3 GetDrawPileLocation(bool useScreenSpace = false)
    {
        Vector3 location = battleHud.GetDrawPileLocation();
        if (!useScreenSpace)
        {
            return location;
        }

        return WorldToScreenPoint(location);
    }
    public Vector3 GetConsumePileLocation(bool useScreenSpace = false, bool forCardAnimation = true)
    {
        Vector3 location = battleHud.GetConsumePileLocation(forCardAnimation);
        if (!useScreenSpace)
        {
            return location;
        }

        return WorldToScreenPoint(location);
    }

    public Vector3 GetEatenPileLocation(bool useScreenSpace = false)
    {
        Vector3 location = battleHud.GetEatenPileLocation();
        if (!useScreenSpace)
        {
            return location;
        }

        return WorldToScreenPoint(location);
    }

    private Vector3 WorldToScreenPoint(Vector3 v)
    {
        return roomUI.GameCamera.mainCamera.WorldToScreenPoint(v);
    }

    /// <summary>
    /// The HUD hides while the kill cam plays.
    /// </summary>
    private void HandleKillCamStarted()
    {
        battleHud?.KillCamHide();
    }
}
