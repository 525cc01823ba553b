/*
 * Drives the screen where the player picks a main and a sub class, a champion for each, a covenant
 * level and mutator options, then starts a run from those choices. Initialize waits until the
 * save, status-effect and game-state managers are mapped. It then restores the last saved picks
 * into the child selection widgets and subscribes to their signals. Every change goes through a
 * handler that refreshes the panels depending on it and the navigation, then writes the current
 * StartingConditions through SaveState, so the same builder feeds both the saved selection and
 * StartRun. An Update countdown periodically nudges first-time mouse users toward their next pick.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ClassSelectionScreen : UIScreen
{
    [SerializeField] private BalanceData balanceData = default;
    [SerializeField] private CardsPreviewTooltip cardPreviewTooltip = default;
    /// <summary>
    /// Seconds between attract-animation steps; UpdateAttractAnimation copies it into
    /// attractAnimationCountdown each time it runs for a first-time mouse user.
    /// </summary>
    [SerializeField] private float attractAnimationInterval = 5f;

    [Space]
    [SerializeField] private RectTransform mainClassSelectionRoot = default;
    [SerializeField] private ClassSelectionIconUI mainClassSelectionUI = default;
    [SerializeField] private ChampionSelectionUI mainChampionSelectionUI = default;
    [SerializeField] private ClassProgressInfoUI mainClassInfoUI = default;

    [Space]
    [SerializeField] private RectTransform subClassSelectionRoot = default;
    [SerializeField] private ClassSelectionIconUI subClassSelectionUI = default;
    [SerializeField] private ChampionSelectionUI subChampionSelectionUI = default;
    [SerializeField] private ClassProgressInfoUI subClassInfoUI = default;

    [Space]
    [SerializeField] private CovenantProgressUI covenantProgressUI = default;
    [SerializeField] private WinStreakUI winStreakUI = default;
    [SerializeField] private ClanCovenantRankUI clanCovenantRankUI = default;
    [SerializeField] private GameObject victoryProgressionLockedRoot = default;
    [SerializeField] private GameObject victoryProgressionLockedDefaultMessageRoot = default;
    [SerializeField] private GameObject victoryProgressionLockedModdedMessageRoot = default;

    [Space]
    [SerializeField] private SpMutatorOptionsUI mutatorOptionsUI = default;
    [SerializeField] private GameUISelectableButton startButton = default;
    [SerializeField] private GameUISelectableButton backButton = default;
    [SerializeField] private NavigationGroup mainNavGroup = default;

    [Space]
    [SerializeField] private GameObject subclassSelectionOverlay = default;
    [SerializeField] private GameObject covenantSectionOverlay = default;
    [SerializeField] private ColorSwapper startButtonTextColor = default;
    [SerializeField] private Image startButtonHighlight = default;

    [Space]
    [SerializeField] private Transform charactersRoot = default;

    [SerializeField, LocalizedTextKey] private string confirmBreakWinStreakKey = default;

    private SaveManager saveManager = default;
    private StatusEffectManager statusEffectManager = default;
    private GameStateManager gameStateManager = default;
    /// <summary>
    /// Filled lazily on the first RefreshCharacters call, including inactive children, and reused
    /// afterwards.
    /// </summary>
    private ClassSelectCharacterDisplay[] characterDisplays = default;
    /// <summary>
    /// Set once in Initialize: true only when the save holds neither a last main class nor a last
    /// sub class; it gates the attract animation.
    /// </summary>
    private bool isFirstClassSelection = false;
    /// <summary>
    /// True only while Initialize runs, so that the signals fired during setup don't rebuild
    /// navigation repeatedly; Initialize refreshes it once at the end.
    /// </summary>
    private bool initializing = false;
    /// <summary>
    /// Counts down in seconds in Update; a value of zero or less means the attract animation is not
    /// armed.
    /// </summary>
    private float attractAnimationCountdown;
    private Tween attractAnimationTween;

    /// <summary>
    /// Last champion whose selection cue was played, so RefreshCharacters plays the cue only when
    /// the main champion actually changes.
    /// </summary>
    private ChampionData _currentlySelectedChampion;

    public override ScreenName GetScreenName()
    {
        return ScreenName.ClassSelection;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.Minimal;
    }

    /// <summary>
    /// Detaches the covenant and mutator listeners added in Initialize and fades the music out over
    /// 0.25 seconds.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        soundManager?.StopMusic(0.25f);
        covenantProgressUI.SelectionUI.LevelChangedSignal.RemoveListener(HandleAscensionLevelChanged);
        mutatorOptionsUI.OptionsChangedSignal.RemoveListener(HandleMutatorOptionsChanged);
        attractAnimationTween?.Kill();
    }

    /// <summary>
    /// Managers arrive and leave independently as providers come and go; CanInitialize holds
    /// Initialize back until the required ones are present.
    /// </summary>
    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
        DepInjector.MapProvider(newProvider, ref statusEffectManager);
    }

    public override void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);
        DepInjector.UnmapProvider(removeProvider, ref saveManager);
        DepInjector.UnmapProvider(removeProvider, ref soundManager);
        DepInjector.UnmapProvider(removeProvider, ref gameStateManager);
        DepInjector.UnmapProvider(removeProvider, ref statusEffectManager);
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() &&
            saveManager != null &&
            statusEffectManager != null &&
            gameStateManager != null;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Clan Select");
        initializing = true;
        base.Initialize();

        // Unlock checks run before any widget reads the save, so the class lists and option panels
        // built below see the updated unlock state.
        saveManager.CheckForNewlyUnlockedClasses();
        saveManager.CheckIfSpChallengesUnlocked();
        saveManager.CheckForNewlyUnlockedMasteryFrames();

        covenantProgressUI.Initialize(saveManager);
        covenantProgressUI.SelectionUI.LevelChangedSignal.AddListener(HandleAscensionLevelChanged);

        mutatorOptionsUI.Initialize(saveManager.GetMetagameSave(), saveManager);
        mutatorOptionsUI.OptionsChangedSignal.AddListener(HandleMutatorOptionsChanged);

        List<ClassData> classes = balanceData.GetClassDatas();
        string mainClass = saveManager.GetLastSelectedClass();
        string subClass = saveManager.GetLastSelectedSubClass();
        int mainChampIndex = saveManager.GetLastSelectedMainChampionIndex();
        int subChampIndex = saveManager.GetLastSelectedSubChampionIndex();
        // Neither class stored means the player has never made a pick; this is what enables the
        // attract animation.
        isFirstClassSelection = mainClass == null && subClass == null;

        // Champion pickers are set up before the classes are restored, because restoring a class
        // dispatches classSelectedSignal, whose handlers call SetLocked and SetClass on these
        // pickers and read their currentIndex through GetChampionIndex.
        mainChampionSelectionUI.Initialize(saveManager, mainChampIndex);
        mainChampionSelectionUI.championSelectedSignal.AddListener(HandleMainChampionSelected);

        subChampionSelectionUI.OrNull()?.Initialize(saveManager, subChampIndex);
        subChampionSelectionUI.OrNull()?.championSelectedSignal.AddListener(HandleSubChampionSelected);

        // The listener is added after SetAvailableClasses, whose own SetIndex dispatch therefore
        // goes unhandled; only the SetSelectedClass call below reaches HandleSubClassSelected. The
        // sub list is filled before the main class is restored, so the main handler's swap and
        // nav-disabling calls work on a populated list.
        subClassSelectionUI.SetAvailableClasses(classes, saveManager);
        subClassSelectionUI.classSelectedSignal.AddListener(HandleSubClassSelected);
        subClassSelectionUI.SetSelectedClass(subClass);

        mainClassSelectionUI.SetAvailableClasses(classes, saveManager);
        mainClassSelectionUI.classSelectedSignal.AddListener(HandleMainClassSelected);
        mainClassSelectionUI.SetSelectedClass(mainClass);

        // Panels not driven by class signals are refreshed here, and the restored state is saved
        // once.
        RefreshProgressionUI();
        RefreshWinStreak();
        SaveState();

        soundManager.PlayMusic("CharacterSelect", 0f);

        // If we need to show the user a new unlock, do it
        gameStateManager.TryShowPendingUnlocks(null, new List<MetagameSaveData.UnlockedFeature>
        {
            MetagameSaveData.UnlockedFeature.Class,
            MetagameSaveData.UnlockedFeature.Covenant,
            MetagameSaveData.UnlockedFeature.SpChallenges,
            MetagameSaveData.UnlockedFeature.MasteryCardFrame
        });
        
        // Arms the first attract step before clearing the initializing flag, so the single
        // navigation rebuild sees the final state.
        UpdateAttractAnimation();
        initializing = false;
        RefreshNavigation();
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return mainClassSelectionUI.GetDefaultGameSelectable();
    }

    // #### Event handlers ####

    private void HandleAscensionLevelChanged(int level)
    {
        // A covenant level change only affects the win streak shown for that level, plus
        // navigation and the saved state.
        RefreshWinStreak();
        RefreshNavigation();
        SaveState();
    }

    private void HandleMutatorOptionsChanged()
    {
        RefreshProgressionUI();
        RefreshWinStreak();
        RefreshNavigation();
        SaveState();
    }

    private void HandleMainClassSelected(ClassSelectionUI.ClassOptionData newClass, ClassSelectionUI.ClassOptionData oldClass)
    {
        // newClass may be null when the selection index lies outside the option list.
        mainClassInfoUI.Set(newClass, saveManager);
        subClassSelectionUI.SwapClassIfNecessary(newClass, oldClass);

        subClassSelectionUI.DisableSubClassNavForSelectedMainClass(newClass);

        // The main champion picker is locked when the save reports level 1 of the selected class
        // as not unlocked; the alternate champion unlock level is passed along with that flag.
        mainChampionSelectionUI.SetLocked(!saveManager.IsUnlocked(mainClassSelectionUI.currentClass?.classData, 1),
            balanceData.GetAlternateChampionUnlockLevel());

        HandleClassChanged();
    }

    private void HandleSubClassSelected(ClassSelectionUI.ClassOptionData newClass, ClassSelectionUI.ClassOptionData oldClass)
    {
        // Mirrors HandleMainClassSelected, except that the sub champion picker is optional and
        // skipped when absent.
        subClassInfoUI.Set(newClass, saveManager);
        mainClassSelectionUI.SwapClassIfNecessary(newClass, oldClass);
        
        subChampionSelectionUI.OrNull()?.SetLocked(!saveManager.IsUnlocked(subClassSelectionUI.currentClass?.classData, 1),
            balanceData.GetAlternateChampionUnlockLevel());
        
        HandleClassChanged();
    }

    private void HandleMainChampionSelected(int index)
    {
        // Only the main champion drives the character displays and the selection cue; a sub
        // champion change only touches navigation and the saved state.
        RefreshCharacters();
        RefreshNavigation();
        SaveState();
    }

    private void HandleSubChampionSelected(int index)
    {
        RefreshNavigation();
        SaveState();
    }

    private void HandleClassChanged()
    {
        // Shared follow-up for either class changing; the champion pickers are told their new
        // class last, after the state has been saved.
        RefreshCharacters();
        RefreshCompletionState();
        RefreshClanCovenantUI();
        RefreshNavigation();
        SaveState();

        UpdateAttractAnimation();

        mainChampionSelectionUI.SetClass(mainClassSelectionUI.currentClass?.classData);
        subChampionSelectionUI.OrNull()?.SetClass(subClassSelectionUI.currentClass?.classData);
    }

    // ## UI refreshing ##

    private void RefreshNavigation()
    {
        // Skipped during Initialize, which calls this once itself after clearing the flag.
        if (!initializing)
        {
            mainNavGroup.RefreshNavigation();
        }
    }

    private void RefreshProgressionUI()
    {
        // A selected challenge sets the covenant selector's required level to 25; otherwise -1 is
        // passed.
        covenantProgressUI.SelectionUI.SetRequiredLevel(
            mutatorOptionsUI.GetChallengeData() == null ? -1 : 25);

        bool hasModdedContent = AppManager.PlatformServices.AreAnyModsNonCosmetic();

        // A customized run or any non-cosmetic mod shows the locked-progression panel and hides
        // the clan rank and win streak. The modded message takes precedence: with mods on and no
        // customization, the locked root and modded message show and the default message stays
        // hidden.
        bool hasMetagameProgression = mutatorOptionsUI.HasCustomizedRun() || hasModdedContent;
        victoryProgressionLockedRoot.SetActive(hasMetagameProgression);
        victoryProgressionLockedDefaultMessageRoot.SetActive(!hasModdedContent && hasMetagameProgression);
        victoryProgressionLockedModdedMessageRoot.SetActive(hasModdedContent);
        clanCovenantRankUI.gameObject.SetActive(!hasMetagameProgression);
        winStreakUI.gameObject.SetActive(!hasMetagameProgression);

        bool isProgressionLocked = false;
        mainClassInfoUI.ToggleProgressionLocked(isProgressionLocked);
        subClassInfoUI.ToggleProgressionLocked(isProgressionLocked);
    }

    private void RefreshWinStreak()
    {
        // A challenge run shows no streak; otherwise the streak shown is the one for the covenant
        // level currently selected.
        if (mutatorOptionsUI.GetChallengeData() != null)
        {
            winStreakUI.Clear();
        }
        else
        {
            int currentLevel = covenantProgressUI.SelectionUI.GetLevel();

            winStreakUI.Refresh(saveManager.GetMetagameSave().GetCurrentWinStreakForLevel(currentLevel, true));
        }
    }

    private void RefreshClanCovenantUI()
    {
        ClassData mainClassData = mainClassSelectionUI.currentClass?.classData;
        ClassData subClassData = subClassSelectionUI.currentClass?.classData;

        // Stays at -1 unless both classes are chosen; only then is the combination's recorded win
        // level looked up.
        int ascensionLevel = -1;
        if (mainClassData != null && subClassData != null)
        {
            ascensionLevel = saveManager.GetMetagameSave().GetClassCombinationWinAscensionLevel(
                mainClassData.GetID(), subClassData.GetID());
        }

        clanCovenantRankUI.Set(mainClassData, subClassData, ascensionLevel);
    }

    private void RefreshCompletionState()
    {
        // The overlay shows only while neither class is chosen, but the start button stays
        // disabled until both are.
        subclassSelectionOverlay.SetActive(mainClassSelectionUI.currentClass == null && subClassSelectionUI.currentClass == null);

        bool isComplete = mainClassSelectionUI.currentClass != null && subClassSelectionUI.currentClass != null;
        
        startButton.interactable = isComplete;
        startButtonTextColor.SetAlternativeColor(!isComplete);

        covenantSectionOverlay.SetActive(!isComplete);
        mutatorOptionsUI.SetButtonStates(!isComplete);
    }

    private void RefreshCharacters()
    {
        // Shifted by one so the displays get 0 for no selection: a class at list index 0 becomes
        // 1, while a failed lookup (index -1) becomes 0.
        int mainClassIndex = mainClassSelectionUI.currentIndex + 1;
        int subClassIndex = subClassSelectionUI.currentIndex + 1;
        
        int championIndex = GetChampionIndex(forMainClass: true);
        ChampionData selectedChampion = mainClassSelectionUI.currentClass?.classData?.GetChampionData(championIndex);
        
        // Plays the champion's selection cue only on a real change; a null champion leaves the
        // remembered one untouched.
        if (selectedChampion != null && _currentlySelectedChampion != selectedChampion)
        {
            _currentlySelectedChampion = selectedChampion;
            soundManager.PlaySfx(selectedChampion.championSelectedCue);
        }

        if (characterDisplays == null)
        {
            characterDisplays = charactersRoot.GetComponentsInChildren<ClassSelectCharacterDisplay>(true);
        }

        foreach (ClassSelectCharacterDisplay characterDisplay in characterDisplays)
        {
            characterDisplay.RefreshForClasses(mainClassIndex, subClassIndex, GetChampionIndex(forMainClass: true));
        }
    }

    protected override void ResolveSelectedUI()
    {
        RefreshNavigation();
        
        mutatorOptionsUI.ResolveSelectedUI();
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Child widgets get the input first, in this order, and the first one returning true
        // consumes it.
        if (mainClassSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) ||
            subClassSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) ||
            mainChampionSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) ||
            (subChampionSelectionUI.OrNull()?.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) ?? false) ||
            covenantProgressUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) ||
            mutatorOptionsUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // The switch only handles common inputs, card previews and Submit advancement; back and
        // start are checked afterwards.
        switch(triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
                {
                    screenManager.HandleCommonInputs(triggeredMappingID);
                    break;
                }
            case InputManager.Controls.PointerEnter:
                {
                    // The preview opens only when a tooltip is assigned and the hovered element
                    // carries an enabled preview trigger; PointerExit hides it whenever a trigger
                    // is present, enabled or not.
                    var previewTrigger = triggeredUI?.GetUISubComponent<ClassCardPreviewTrigger>();
                    if (cardPreviewTooltip && previewTrigger != null && previewTrigger.enabled)
                    {
                        ShowCardPreview(previewTrigger.isMainClass);
                    }
                    break;
                }
            case InputManager.Controls.PointerExit:
                {
                    if (triggeredUI != null && triggeredUI.HasUISubComponent<ClassCardPreviewTrigger>())
                    {
                        cardPreviewTooltip.OrNull()?.Hide();
                    }
                    break;
                }
            case InputManager.Controls.Submit:
                {
                    // With navigation input, Submit moves the selection to the next element of the
                    // main group instead of pressing. When no next element exists, it falls
                    // through to the back and start checks below.
                    if (inputManager.currentInputModeUsesNavigation)
                    {
                        IGameUIComponent nextUI = mainNavGroup.GetNextUI(inputManager.GetSelectedGameUIComponent());
                        if (nextUI != null)
                        {
                            inputManager.SelectGameUIComponent(nextUI, true);
                            return true;
                        }
                    }
                    break;
                }
        }

        if (backButton.TryTrigger(triggeredUI, triggeredMappingID) == true)
        {
            screenManager.ReturnToMainMenu();
            return true;
        }

        if (startButton.TryTrigger(triggeredUI, triggeredMappingID) == true)
        {
            StartRun();
        }

        // Returns true even when nothing matched, so input never passes beyond this screen.
        return true;
    }

    private void ShowCardPreview(bool isMainClass)
    {
        // The main class preview shows the champion card followed by the starter card; the sub
        // class shows only the starter card. Each is anchored to its own section root.
        ClassSelectionIconUI classSelectionUi = isMainClass ? mainClassSelectionUI : subClassSelectionUI;
        int championIndex = GetChampionIndex(isMainClass);
        ChampionData championData = classSelectionUi.currentClass?.classData?.GetChampionData(championIndex);

        if (championData != null)
        {
            List<CardData> cards = new List<CardData>();
            if (isMainClass)
            {
                cards.Add(championData.championCardData);
            }

            cards.Add(championData.starterCardData);

            cardPreviewTooltip.Show(cards, saveManager, isMainClass ? mainClassSelectionRoot : subClassSelectionRoot);
        }
    }

    private int GetChampionIndex(bool forMainClass)
    {
        ClassSelectionUI classSelectionUi = forMainClass ? mainClassSelectionUI : subClassSelectionUI; 
        ChampionSelectionUI championSelectionUI = forMainClass ? mainChampionSelectionUI : subChampionSelectionUI;
        // A missing sub champion picker counts as index 0. Any index the save doesn't report as
        // unlocked for the current class also drops to 0: for example, index 1 with
        // IsUnlocked(class, 1) false yields 0.
        int currentIndex = championSelectionUI.OrNull()?.currentIndex ?? 0;
        
        if (!saveManager.IsUnlocked(classSelectionUi.currentClass?.classData, currentIndex))
        {
            currentIndex = 0;
        }

        return currentIndex;
    }

    private StartingConditions GetStartingConditions()
    {
        // IDs are null when no class is chosen and the random constant for the random entry; the
        // class level is looked up with the same ID.
        string mainClass = mainClassSelectionUI.currentClass?.GetID();
        string subclass = subClassSelectionUI.currentClass?.GetID();
        StartingConditions startingConditions = default(StartingConditions);
        startingConditions.SetMainClass(mainClass, saveManager.GetClassLevel(mainClass), GetChampionIndex(forMainClass:true));
        startingConditions.SetSubclass(subclass, saveManager.GetClassLevel(subclass), GetChampionIndex(forMainClass:false));
        startingConditions.SetAscensionLevel(covenantProgressUI.SelectionUI.GetLevel());
        startingConditions.SetSpChallengeId(mutatorOptionsUI.GetChallengeData()?.GetID());
        startingConditions.SetMutatorIds(mutatorOptionsUI.GetCustomMutatorIds());
        startingConditions.SetEnabledDlcs(saveManager.GetInstalledAndMetagameEnabledDLCs());
        return startingConditions;
    }

    private void StartRun()
    {
        // Any mutator customization turns the run into a custom run instead of a class run.
        RunType runType = mutatorOptionsUI.HasCustomizedRun() ? RunType.Custom : RunType.Class;
        // The first-time tutorial flag is passed as isFtue until the player has seen that
        // scenario.
        this.gameStateManager.StartRun(runType, string.Empty, startingConditions: GetStartingConditions(),
            isFtue: !saveManager.GetHasSeenFtueScenario());
    }

    private void SaveState()
    {
        // Persists the current picks as StartingConditions; does nothing while no save manager is
        // mapped.
        saveManager?.SetClassSelectState(GetStartingConditions());
    }

    // ### Attract-y Animation ####

    private void Update()
    {
        // Ticks only while armed. When it crosses zero, UpdateAttractAnimation runs and re-arms it
        // if the attract conditions still hold; otherwise it stays at or below zero and ticking
        // stops.
        if (attractAnimationCountdown > 0)
        {
            attractAnimationCountdown -= Time.deltaTime;
            if (attractAnimationCountdown <= 0)
            {
                UpdateAttractAnimation();
            }
        }
    }

    private void UpdateAttractAnimation()
    {
        // Applies only to mouse input on a first selection, and steps through the picks in order:
        // highlight the main list, then the sub list (given the main choice), then blink the start
        // button by toggling its highlight on each interval.
        if (InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse && isFirstClassSelection)
        {
            if (mainClassSelectionUI.currentClass == null)
            {
                mainClassSelectionUI.UpdateAttractAnimation(null);
            }
            else if (subClassSelectionUI.currentClass == null)
            {
                mainClassSelectionUI.CancelAttractAnimation();
                subClassSelectionUI.UpdateAttractAnimation(mainClassSelectionUI.currentClass);
            }
            else
            {
                mainClassSelectionUI.CancelAttractAnimation();
                subClassSelectionUI.CancelAttractAnimation();
                startButtonHighlight.enabled = !startButtonHighlight.enabled;
            }

            attractAnimationCountdown = attractAnimationInterval;
        }
        else
        {
            // Any other case cancels both list animations without re-arming the countdown, which
            // ends the cycle.
            mainClassSelectionUI.CancelAttractAnimation();
            subClassSelectionUI.CancelAttractAnimation();
        }
    }
}
