/*
 * Displays, and in create mode edits, a challenge's starting conditions: the two classes with
 * champion and level, mutators, covenant level and the battle-mode timer scalar. SetUp fills the
 * child widgets from a StartingConditions and subscribes to the class dropdown, the edit buttons
 * and the timer dropdown. Class picks and timer choices then update the class widgets or
 * selectedTimerScalarValue. GetStartingConditions reads them back into a new StartingConditions
 * for submission. ClassChangedSignal tells the owner when a class choice changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ChallengeDetailsUI : MonoBehaviour
{
    /// <summary>
    /// Pairs a timer scalar with its label; a value of 0 stands for a non-battle run in
    /// GetStartingConditions.
    /// </summary>
    [Serializable]
    private class TimerScalarOption
    {
        public double value;
        [LocalizedTextKey(false)] public string labelKey;
    }

    [SerializeField] private ClassLevelInfoUI mainClassInfo = default;
    [SerializeField] private ClassLevelInfoUI subClassInfo = default;
    [SerializeField] private MutatorSelectionUI mutatorRoot = default;
    [SerializeField] private CovenantSelectionUI covenantRoot = default;
    [SerializeField] private ClassSelectionDropdown classDropdown = default;
    [SerializeField] private GameObject noMutatorsSpacer = default;

    [SerializeField] private GameObject optionsRoot = default;
    [SerializeField] private GameUISelectableDropdown timerScalarDropdown = default;
    [SerializeField] private GameObject gameModeOptionRoot = default;
    [SerializeField] private GameModeDisplay gameModeDisplay = default;

    [Space]
    [SerializeField] private List<TimerScalarOption> timerScalarOptions = default;

    public Signal ClassChangedSignal { get; } = new Signal();

    private bool editable;
    private ClassLevelInfoUI editingClassUI;
    private SaveManager saveManager;
    private AllGameData allGameData;

    /// <summary>
    /// Zero means not battle mode. It is set from the loaded data in SetUp and from the timer
    /// dropdown index afterwards.
    /// </summary>
    private double selectedTimerScalarValue;

    private BalanceData balanceData => allGameData.GetBalanceData();

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        return mainClassInfo.GetDefaultGameUISelectable();
    }

    public void SetUp(StartingConditions data, RunType runType, bool editable, SaveManager saveManager, StatusEffectManager statusEffectManager)
    {
        this.editable = editable;
        this.saveManager = saveManager;

        allGameData = saveManager.GetAllGameData();

        // Class level is editable when either level is below the maximum: with a maximum of 10,
        // class 10 and subclass 7 give true for both widgets.
        var canEditClassLevel = data.ClassLevel < saveManager.GetBalanceData().GetMaximumClassLevel()
                                || data.SubclassLevel < saveManager.GetBalanceData().GetMaximumClassLevel();
        mainClassInfo.Initialize(allGameData.FindClassData(data.Class), data.MainChampionIndex, data.ClassLevel, editable, canEditClassLevel, saveManager);
        subClassInfo.Initialize(allGameData.FindClassData(data.Subclass), data.SubChampionIndex, data.SubclassLevel, editable, canEditClassLevel, saveManager);

        // Mutators appear when editing or when the challenge has any; otherwise a spacer takes
        // their place.
        bool showMutators = editable || !data.Mutators.IsNullOrEmpty();
        mutatorRoot.gameObject.SetActive(showMutators);
        noMutatorsSpacer.gameObject.SetActive(!showMutators);

        if (showMutators)
        {
            mutatorRoot.Set(data.Mutators, editable, balanceData.GetMaxMutatorCount(), allGameData, saveManager, statusEffectManager);
        }

        // A read-only daily challenge hides covenant and game-mode options entirely.
        bool showOptions = editable || runType != RunType.Daily;
        optionsRoot.SetActive(showOptions);

        if (showOptions)
        {
            // While editing, the covenant choices follow locally installed and enabled DLCs; while
            // viewing, they follow the DLCs the challenge was made with.
            covenantRoot.SetLevel(data.AscensionLevel, editable, editable ? saveManager.GetInstalledAndMetagameEnabledDLCs() : data.EnabledDlcs);

            gameModeOptionRoot.SetActive(editable);
            gameModeDisplay.gameObject.SetActive(!editable);

            // A non-battle challenge is looked up as scalar 0. FindTimerScalarOption falls back to
            // the option valued 1 and may return null, which leaves the label null.
            selectedTimerScalarValue = data.IsBattleMode ? data.BattleModeTimerScalar : 0;
            var currentTimerScalarOption = FindTimerScalarOption(selectedTimerScalarValue);
            string currentTimerScalarString = currentTimerScalarOption?.labelKey;

            if (editable)
            {
                timerScalarDropdown.SetOptions(timerScalarOptions.Select(option => option.labelKey.Localize()).ToList());
                timerScalarDropdown.SetValue(currentTimerScalarString != null ? currentTimerScalarString.Localize() : null);

                timerScalarDropdown.optionChosenSignal.AddListener(HandleTimerScalarOptionChosen);
            }
            else
            {
                gameModeDisplay.Set(data.IsBattleMode, currentTimerScalarString);
            }
        }

        classDropdown.Initialize(saveManager.GetClassDatasWithDlcAvailableWhenStartingRun());

        classDropdown.classChosenSignal.AddListener(SetClass);

        mainClassInfo.EditButtonTriggeredSignal.AddListener(ShowClassDropdown);
        subClassInfo.EditButtonTriggeredSignal.AddListener(ShowClassDropdown);
    }

    /// <summary>
    /// With mutators hidden, the subclass selectable stands in for the last mutator entry.
    /// </summary>
    public List<Selectable> GetNavTargetsFromLeft()
    {
        return new List<Selectable>
        {
            subClassInfo.GetDefaultGameUISelectable() as Selectable,
            ((mutatorRoot.gameObject.activeSelf ? mutatorRoot.GetFinalEntry() : subClassInfo.GetDefaultGameUISelectable()) as Selectable)
        };
    }

    /// <summary>
    /// Builds fresh conditions on every call, with a new random seed. Battle mode is on when the
    /// scalar is nonzero. Both classes use the maximum balance level, not the displayed levels, and
    /// DLCs come from the local installation.
    /// </summary>
    public StartingConditions GetStartingConditions()
    {
        var data = new StartingConditions();

        data.SetSeed(Random.Range(0, int.MaxValue));

        data.SetIsBattleMode(selectedTimerScalarValue != 0);
        data.SetBattleModeTimerScaler(selectedTimerScalarValue);

        data.SetVersion(65.ToString());
        data.SetMainClass(mainClassInfo.classData.GetID(), balanceData.GetMaximumClassLevel(), mainClassInfo.championIndex, random: false);
        data.SetSubclass(subClassInfo.classData.GetID(), balanceData.GetMaximumClassLevel(),  subClassInfo.championIndex, random: false);
        data.AddRelicData(StartingConditions.RelicListType.Mutators, mutatorRoot.GetMutators());

        var covenants = new List<CovenantState>();
        // Adds one CovenantState per covenant returned for the chosen level, and records that same
        // level as the ascension level.
        foreach (var covenant in allGameData.GetAllCovenantsForLevel(covenantRoot.GetLevel()))
        {
            covenants.Add(new CovenantState(covenant));
        }
        data.AddRelicData(StartingConditions.RelicListType.Covenants, covenants);
        data.SetAscensionLevel(covenantRoot.GetLevel());

        data.SetEnabledDlcs(saveManager.GetInstalledAndMetagameEnabledDLCs());

        return data;
    }

    public bool HasValidStartingConditions()
    {
        return mainClassInfo.classData != null && subClassInfo.classData != null;
    }

    public void RandomizeDetails()
    {
        GenerateRandomClasses();
        mutatorRoot.GenerateRandomMutators();
    }

    private void OnDestroy()
    {
        classDropdown.classChosenSignal.RemoveListener(SetClass);
        timerScalarDropdown.optionChosenSignal.RemoveListener(HandleTimerScalarOptionChosen);
    }

    /// <summary>
    /// The class info widgets always receive input; the other editors get it only when editable.
    /// </summary>
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (mainClassInfo.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }
        if (subClassInfo.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }

        if (!editable) { return false; }

        if (classDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }
        if (mutatorRoot.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }
        if (covenantRoot.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }
        if (timerScalarDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }

        return false;
    }

    private void ShowClassDropdown(ClassLevelInfoUI classUI)
    {
        // Remembers which widget opened the dropdown, so SetClass applies the pick to that widget.
        editingClassUI = classUI;
        classDropdown.Show(classUI.isMainClass, mainClassInfo.classData, subClassInfo.classData);
    }

    /// <summary>
    /// If the picked class is already on the other widget, the two swap. Example: main A, sub B,
    /// editing main picks B gives sub A and main B, keeping them distinct for posting. A null pick
    /// still reaches the widget and signals the change.
    /// </summary>
    private void SetClass(ClassData classData)
    {
        if (editingClassUI != null)
        {
            if (classData != null)
            {
                /*
                 * If the payload is sent out with the same class for both the main and subclass, it will result in a
                 * failure to post.
                 */
                var otherClassUI = editingClassUI == mainClassInfo ? subClassInfo : mainClassInfo;
                if (otherClassUI.classData == classData)
                {
                    otherClassUI.SetClass(editingClassUI.classData, -1, false);
                }
            }

            editingClassUI.SetClass(classData, -1, false);
            ClassChangedSignal.Dispatch();
        }
    }

    /// <summary>
    /// The subclass excludes the main class's id so the two differ; each champion index is picked
    /// independently.
    /// </summary>
    private void GenerateRandomClasses()
    {
        var mainClass = GetRandomAvailableClass();
        var subClass = GetRandomAvailableClass(mainClass.GetID());

        mainClassInfo.SetClass(mainClass, -1, false);
        subClassInfo.SetClass(subClass, -1, false);

        mainClassInfo.SetChampionIndex(RandomManager.Range(0, 2, RngId.NonDeterministic));
        subClassInfo.SetChampionIndex(RandomManager.Range(0, 2, RngId.NonDeterministic));

        ClassChangedSignal.Dispatch();
    }

    private ClassData GetRandomAvailableClass(string excludeId = null)
    {
        var availableClasses = saveManager.GetClassDatasWithDlcAvailableWhenStartingRun();

        // With excludeId null, every available class can be picked.
        return availableClasses.Where(c => excludeId == null || c.GetID() != excludeId).RandomElement(RngId.NonDeterministic);
    }

    /// <summary>
    /// Tries an exact value match, then the option valued 1, else returns null.
    /// </summary>
    private TimerScalarOption FindTimerScalarOption(double timerScalar)
    {
        var option = timerScalarOptions.Find(s => s.value == timerScalar);

        if (option == null)
        {
            option = timerScalarOptions.Find(s => s.value == 1f);
        }

        return option;
    }

    /// <summary>
    /// Out-of-range indices are ignored, and the label argument is unused.
    /// </summary>
    private void HandleTimerScalarOptionChosen(int index, string _)
    {
        if (timerScalarOptions.HasIndex(index))
        {
            selectedTimerScalarValue = timerScalarOptions[index].value;
        }
    }

    public void ResolveSelectedUI()
    {
        mutatorRoot.ResolveSelectedUI();
    }

    public void HideChildTooltips()
    {
        // Called by the screen when a fetch starts, so card previews don't linger over the loading
        // view.
        mainClassInfo.HideCardPreview();
        subClassInfo.HideCardPreview();
    }
}
