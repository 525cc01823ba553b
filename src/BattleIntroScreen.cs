/*
 * Builds the pre-battle intro screen: battle name and description, either the active trial's relic
 * or the scenario's hero blessings, enemy portraits and the threat meter. Initialization is gated
 * by CanInitialize on the save manager, the relic manager and a minimap preload, and the preload's
 * callback retries it. The animator's "Advance" trigger opens the screen, the fight button fires
 * "Close", and HandleCloseAnimationComplete moves the game into battle. The trial on/off state
 * lives in trialEnabled and is mirrored to the save manager on each change. The "FlameLoop" sounds
 * start in Initialize and are stopped on Close, on screen completion and after the close
 * animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Loading;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class BattleIntroScreen : UIScreen
{
    [SerializeField]
    NavigationGroup rootNavGroup;

    [Header("Enemy Info")]
    [SerializeField]
    TMP_Text battleNameLabel;
    [SerializeField]
    MultilineTextFitter battleDescriptionLabel;
    [SerializeField]
    HellforgedThreatLevelUI hellforgedThreatLevelUI;

    [Header("Trial Info")]
    [SerializeField]
    CanvasGroup trialCanvasGroup;
    [SerializeField]
    TrialInfoUI trialInfoUI;
    [SerializeField]
    Transform enemyRelicContainer;
    [SerializeField]
    GameUISelectableToggle trialToggleButton;
    [SerializeField]
    List<GameObject> trialOnlyObjects;
    [SerializeField]
    LayoutElement relicInfoLayoutElement;
    /// <summary>
    /// Component 0 (x) is the relic panel's preferred width when a trial exists; component 1 (y) is
    /// its width without one.
    /// </summary>
    [SerializeField]
    Vector2 relicInfoWidthWithAndWithoutTrial;

    [Header("Fight Button")]
    [SerializeField]
    GameUISelectableButton fightButton;

    [Header("Enemy Visuals")]
    [SerializeField]
    List<BattleIntroEnemy> enemyDisplays;
    [SerializeField]
    BattleIntroEnemy bigBossDisplay;

    Animator animator;

    SaveManager saveManager;
    RelicManager relicManager;
    StatusEffectManager statusEffectManager;

    /// <summary>
    /// Rebuilt on each SetupScenarioTrial call; stays null until the first setup, which
    /// SetStatusEffectManagerOnRelicUIs checks for.
    /// </summary>
    List<RelicInfoUI> relicInfoUIs;

    TrialData trialData;
    bool trialEnabled;

    /// <summary>
    /// Set only by the minimap preload callback; CanInitialize waits for it.
    /// </summary>
    bool loadingDone;

    public override ScreenName GetScreenName() => ScreenName.BattleIntro;

    /// <summary>
    /// Providers can arrive in any order, so each dependent step runs only on the call where
    /// MapProvider returns true for the matching field.
    /// </summary>
    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);

        // Have to wait for SaveManager to setup scene loading
        if (DepInjector.MapProvider(newProvider, ref saveManager))
        {
            PreloadScenes();
        }

        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref relicManager);
        if (DepInjector.MapProvider(newProvider, ref statusEffectManager))
        {
            SetStatusEffectManagerOnRelicUIs();
        }

        // The VFX manager is only cleaned up here and not kept in a field.
        GameVFXManager vfxManager = null;
        if (DepInjector.MapProvider(newProvider, ref vfxManager))
        {
            vfxManager.CleanUp();
        }
    }

    public void PlaySound(string eventName)
    {
        soundManager.PlaySfx(eventName);
    }

    /// <summary>
    /// With an outer train boss only index 0 plays. Otherwise an index at or past the displayed
    /// count is skipped: with 2 displayed enemies, index 2 and above stay silent.
    /// </summary>
    public void PlayCharacterAppearSound(int index)
    {
        // Skip playing sound on anyone but the first if it's the outer train boss
        if (index > 0 && saveManager.GetCurrentScenarioData().GetOuterTrainBoss(saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter)) != null)
        {
            return;
        }

        // Skip if this enemy isn't enabled so we don't play the sound on invisible enemies
        if (index >= saveManager.GetCurrentScenarioData().GetDisplayedEnemies(saveManager).Count)
        {
            return;
        }

        soundManager.PlaySfx(SfxCue.UI_BattleIntroCharacterAppear.ToString());
    }

    /// <summary>
    /// The callback sets loadingDone before TryInitialize, so that retry can pass CanInitialize if
    /// the managers are already mapped.
    /// </summary>
    private void PreloadScenes()
    {
        // Add loading task to load the minimap so it's ready when the player completes a battle
        LoadingScreen.AddTask(
            new PreloadAdditiveScreen(
                ScreenName.Minimap,
                doneCallback: () =>
                {
                    loadingDone = true;
                    TryInitialize();
                }
            )
        );
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && saveManager != null && relicManager != null && loadingDone;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Battle Intro");
        base.Initialize();

        SetupScenarioInfo();

        // Cached lazily; HandleFightButton does the same, so either can run first.
        animator = animator ?? GetComponent<Animator>();
        animator.SetTrigger("Advance");
        soundManager.PlayAllSfxByTag("FlameLoop");

        // Registers a stop for the flame loop when this screen completes, in addition to the stops
        // in Close and HandleCloseAnimationComplete.
        screenManager.OnScreenCompleted(ScreenName.BattleIntro, screen => soundManager.StopAllSfxByTag("FlameLoop"));

        string bossSpawnSfxCueName = saveManager.GetCurrentScenarioData().GetBossSpawnSFXCue();
        if (!string.IsNullOrEmpty(bossSpawnSfxCueName)) 
        { 
            soundManager.PlaySfx(bossSpawnSfxCueName); 
        }

        // Above a 2.34 aspect ratio the scaler blends width and height, otherwise it matches
        // width. For example, 3440x1440 gives about 2.39 and 0.5, while 1920x1080 gives 1.78 and
        // 0.
        CanvasScaler canvasScaler = transform.parent.GetComponent<CanvasScaler>();
        if (canvasScaler != null)
        {
            float aspectRatio = (float)Screen.width / (float)Screen.height;
            float ultraWideRatio = 2.34f;
            if (aspectRatio > ultraWideRatio)
            {
                canvasScaler.matchWidthOrHeight = 0.5f;
            }
            else
            {
                canvasScaler.matchWidthOrHeight = 0.0f;
            }
        }
    }

    public override void Close()
    {
        base.Close();
        soundManager.StopAllSfxByTag("FlameLoop");
    }

    /// <summary>
    /// Runs from Initialize and again from OnLanguageChanged, so every label is re-set in the new
    /// language. With no scenario, it logs and returns before touching the relics, the enemies or
    /// the threat meter.
    /// </summary>
    void SetupScenarioInfo()
    {
        ScenarioData scenarioData = saveManager.GetCurrentScenarioData();
        if (scenarioData == null)
        {
            Log.Error(LogGroups.Gameplay, "Can't initialize BattleIntroScreen because there's no active scenario data!");
            return;
        }

        SetupScenarioTitleDescription(scenarioData);
        SetupScenarioTrial(scenarioData);
        SetupScenarioEnemyDisplay(scenarioData);

        hellforgedThreatLevelUI.Initialize(saveManager);
    }

    void SetupScenarioTitleDescription(ScenarioData currentScenario)
    {
        string battleName = currentScenario.GetBattleName();
        // Falls back to the scenario asset's name when no battle name is set.
        battleNameLabel?.SetTextSafe(string.IsNullOrEmpty(battleName) ? currentScenario.name : battleName);
        battleDescriptionLabel?.SetText(currentScenario.GetBattleDescription());
    }

    /// <summary>
    /// With trial data, the trial's Sin is shown as the single relic. Without it, the hero
    /// blessings are shown, and the container is hidden when there are none. trialEnabled is read
    /// from the save, applied to the toggle and written back.
    /// </summary>
    void SetupScenarioTrial(ScenarioData currentScenario)
    {
        bool trialWasAvailable = false;

        trialEnabled = saveManager.GetTrialEnabled();
        trialData = saveManager.GetTrialData();
        if (trialData != null)
        {
            trialWasAvailable = true;

            // Set UI to active trial
            List<RelicState> trialRelicStates = new List<RelicState> { new RelicState(trialData.Sin) };
            // The no-trial branch may have hidden the container on an earlier call, so it is
            // re-enabled here.
            enemyRelicContainer.gameObject.SetActive(true); // Enable this in case we have two trials in a row
            relicInfoUIs = enemyRelicContainer.PopulateViewList<RelicState, RelicInfoUI>(trialRelicStates);
            SetStatusEffectManagerOnRelicUIs();

            trialOnlyObjects.ForEach(o => o.SetActive(true));
            relicInfoLayoutElement.preferredWidth = relicInfoWidthWithAndWithoutTrial[0];

            if (trialData.Reward is GrantableRewardData grantableRewardData)
            {
                grantableRewardData.SetSaveManager(saveManager);
            }

            trialInfoUI.Set(trialData);
        }

        RefreshTrialDisplay();
        saveManager.SetTrialEnabled(trialEnabled);

        if (!trialWasAvailable)
        {
            // If there is no trial, turn off the object
            List<RelicState> relicStates = currentScenario.GetHeroBlessingData().Select(relicData => new RelicState(relicData)).ToList();
            enemyRelicContainer.gameObject.SetActive(relicStates.Count > 0); // If we don't have heroic blessing, turn off the object

            trialOnlyObjects.ForEach(o => o.SetActive(false));
            // Overrides the 0.75 dim that RefreshTrialDisplay may have just applied, so the
            // blessing display is never faded.
            trialCanvasGroup.alpha = 1.0f;
            relicInfoLayoutElement.preferredWidth = relicInfoWidthWithAndWithoutTrial[1];
            relicInfoUIs = enemyRelicContainer.PopulateViewList<RelicState, RelicInfoUI>(relicStates);
            SetStatusEffectManagerOnRelicUIs();
        }

    }

    /// <summary>
    /// Every fixed display slot is set through GetValueOrDefault, including slots past the end of
    /// the enemy or offset list.
    /// </summary>
    void SetupScenarioEnemyDisplay(ScenarioData currentScenario)
    {
        List<CharacterData> displayEnemies = currentScenario.GetDisplayedEnemies(saveManager);
        List<Vector2> displayOffset = currentScenario.GetDisplayedEnemyOffsets();

        for (int i = 0; i < enemyDisplays.Count; ++i)
        {
            enemyDisplays[i].Set(displayEnemies.GetValueOrDefault(i), displayOffset.GetValueOrDefault(i), relicManager, statusEffectManager);
        }

        // The big boss display is used only when no regular enemies are displayed, and it reuses
        // the first offset.
        if (displayEnemies.IsNullOrEmpty())
        {
            CharacterData outerTrainBoss = currentScenario.GetOuterTrainBoss(saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter));
            bigBossDisplay.Set(outerTrainBoss, displayOffset.GetValueOrDefault(0), relicManager, statusEffectManager);
        }
        else
        {
            bigBossDisplay.Clear();
        }
    }

    public override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        SetupScenarioInfo();
    }

    /// <summary>
    /// Called both after the relic UIs are built and when the status effect manager arrives, so the
    /// UIs get it whichever comes first.
    /// </summary>
    void SetStatusEffectManagerOnRelicUIs()
    {
        if (statusEffectManager != null && relicInfoUIs != null)
        {
            foreach (RelicInfoUI relicInfoUI in relicInfoUIs)
            {
                relicInfoUI.SetStatusEffectManager(statusEffectManager);
            }
        }
    }

    /// <summary>
    /// Every path returns true. Settings, Escape and Cheat go to the screen manager and return
    /// early. Other inputs try the trial toggle first, then the fight button.
    /// </summary>
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            // Two actions can happen when using the face buttons/keyboard enter:
            // 1. screenManager.HandleCommonInputs(triggeredMappingID); to open settings
            // 2. when "fightButton" isn't triggered by mouse but because it's the selected UI
            case InputManager.Controls.Submit:
                // A null triggeredUI means Submit came from a face button or the keyboard rather
                // than from a clicked element. When a UI element is given, the TryTrigger checks
                // below handle it.
                if (triggeredUI == null)
                {
                    HandleFightButton();
                }
                break;
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
            case InputManager.Controls.Cheat:
                screenManager.HandleCommonInputs(triggeredMappingID);
                return true;
            default:
                break;
        }

        if (trialToggleButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            HandleTrialToggleButton();
        }
        else if (fightButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            HandleFightButton();
        }

        return true;
    }

    public override IGameUIComponent GetDefaultGameUISelectable() => fightButton;

    /// <summary>
    /// This only starts the close animation; the switch to the Game screen waits for
    /// HandleCloseAnimationComplete.
    /// </summary>
    void HandleFightButton()
    {
        saveManager.AnalyticsTrackBattleStart();

        animator = animator ?? GetComponent<Animator>();
        animator.SetTrigger("Close");
    }

    void HandleTrialToggleButton()
    {
        if (trialData != null)
        {
            // Ignored when there is no trial. Toggle's return value becomes the new state and is
            // saved at once.
            trialEnabled = trialToggleButton.Toggle();
            saveManager.SetTrialEnabled(trialEnabled);
            RefreshTrialDisplay();
        }
    }

    void RefreshTrialDisplay()
    {
        trialToggleButton.isOn = trialEnabled;
        // A disabled trial stays visible but is dimmed to 0.75.
        trialCanvasGroup.alpha = trialEnabled ? 1.0f : 0.75f;
    }

    public void HandleCloseAnimationComplete()
    {
        // The game sequence is set to InBattle before the Game screen is shown.
        saveManager.SetGameSequence(SaveData.GameSequence.InBattle);
        screenManager.ShowScreen(ScreenName.Game, null);
        soundManager.StopAllSfxByTag("FlameLoop");
    }

    public void HandleOpenAnimationComplete()
    {
        // Navigation is refreshed and the selection restored once the open animation has finished.
        rootNavGroup.OrNull()?.RefreshNavigation();
        inputManager.ReselectSelectedUI();

        if (trialData != null && !saveManager.HasSeenOneTimeMessage(OneTimeMessage.TrialIntro))
        {
            StartCoroutine(
                screenManager.WaitForDialog(
                    new Dialog.Data
                    {
                        content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.TrialIntro),
                        anchor = Dialog.Anchor.Right,
                        showOverlay = false,
                        overlayBlocksInteraction = false
                    },
                    new CutoutOverlay.Data
                    {
                        targetRectTransform = enemyRelicContainer.transform.GetChild(0).GetComponent<RectTransform>(),
                        shape = CutoutOverlay.Shape.Rectangle
                    },
                    continueIfBaseScreenChanges: false));

            // The message is marked as seen right after the dialog coroutine starts, not after it
            // is dismissed.
            saveManager.MarkOneTimeMessageComplete(OneTimeMessage.TrialIntro);
        }
    }
}
