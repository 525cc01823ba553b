/*
 * Gathers the stats screen's sort choices (which stat, which class, which covenant-level bucket)
 * into PlayerStatFocus and raises SortOptionsChangedSignal whenever they change. Setup fills
 * whichever class controls and bucket filter are assigned, resets to the ascension-level view,
 * then subscribes to their change signals. ApplyScreenInput lets those controls handle input first
 * and treats Submit on one of four stat buttons as choosing that stat. Choosing win streak swaps
 * the class filter for the covenant-level filter. DispatchSortOptions then writes either the
 * bucket start level or the class id before signalling.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

///<summary>
///Handles logic for UI elements that sort stats
///</summary>
public class StatsSortOptionsUI : MonoBehaviour
{
    /// <summary>
    /// A single instance that the handlers change in place and never replace.
    /// </summary>
    public          PlayerStatFocus             PlayerStatFocus           { get; } = new PlayerStatFocus();

    [SerializeField]    private GameUISelectableDropdown            classDropdown;
    [SerializeField]    private OptionsFilterUI                     classFilterUI;
    [SerializeField]    private OptionsFilterUI                     covenantLevelFilterUI;
    [SerializeField]    private GameUISelectableButton              ascensionLevelButton;
    [SerializeField]    private GameUISelectableButton              scoreButton;
    [SerializeField]    private GameUISelectableButton              winCountButton;
    [SerializeField]    private GameUISelectableButton              winStreakButton;
    

    [Space]
    [SerializeField] private float allClassesFilterOptionWidth;
    
    [SerializeField]    [LocalizedTextKey(false)] 
    private string allClassesOptionKey;
    /// <summary>
    /// Localized all-classes text, used as the dropdown's first option and as the value restored on
    /// reset.
    /// </summary>
    private string _defaultClassOptionValue;

    private             List<string>                _classOptions             = new List<string>();
    private             List<ClassData>             _classDatas;
    private             ClassFilter                 classFilter;
    private             BucketFilter                covenantLevelFilter;
    /// <summary>
    /// True only while the win-streak button is the chosen stat; it decides which filter is visible
    /// and which PlayerStatFocus field DispatchSortOptions fills.
    /// </summary>
    private             bool                        isViewingWinStreak = false;
    /// <summary>
    /// Dropdown index where 0 is the all-classes entry, so index n refers to _classDatas[n - 1].
    /// </summary>
    private int classDropdownIndex;

    public Signal SortOptionsChangedSignal = new Signal();


    public IGameUIComponent GetDefaultGameUISelectable() => ascensionLevelButton;

    public void Setup(List<ClassData> classDatas)
    {
        _defaultClassOptionValue = allClassesOptionKey.Localize();
        _classDatas = classDatas;
        if (classDropdown)
        {
            // The all-classes entry comes first, which offsets every dropdown index from
            // _classDatas by one.
            var options = new List<string> { _defaultClassOptionValue };
            options.AddRange(_classDatas.Select(c => c.GetTitle()));
            classDropdown.SetOptions(options);
        }

        if (classFilterUI)
        {
            classFilter = new ClassFilter(classDatas, new OptionsFilter.OptionDisplay(allClassesOptionKey.Localize()));
            classFilterUI.SetUp(classFilter);

            // Widens the filter's first child to allClassesFilterOptionWidth and switches every
            // SpriteSwapper under it, inactive ones included, to the alternative sprite.
            var uiComponent = classFilterUI.transform.GetChild(0);
            uiComponent.GetComponent<LayoutElement>().preferredWidth = allClassesFilterOptionWidth;
            var spriteSwappers = uiComponent.GetComponentsInChildren<SpriteSwapper>(true);
            foreach (var spriteSwapper in spriteSwappers) {
                spriteSwapper.SetAlternativeSprite(true);
            }
        }

        if (covenantLevelFilterUI)
        {
            covenantLevelFilter = new BucketFilter(MetagameSaveData.WINSTREAK_BUCKET_START_LEVELS);
            covenantLevelFilterUI.SetUp(covenantLevelFilter);
        }

        // The reset runs before the handlers below are attached, and it dispatches nothing itself.
        SetDefaultUIState();
        GameObjectUtil.OrNull(classDropdown)?.optionChosenSignal.AddListener(HandleClassChosen);
        GameObjectUtil.OrNull(classFilterUI)?.filterChangedSignal.AddListener(HandleClassFilterChanged);
        GameObjectUtil.OrNull(covenantLevelFilterUI)?.filterChangedSignal.AddListener(HandleCovenantLevelFilterChanged);
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Child controls get the input first; the first one that reports it handled stops the
        // chain.
        if ((classDropdown != null && classDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
            || (classFilterUI != null && classFilterUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
            || (covenantLevelFilterUI != null && covenantLevelFilterUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))) {
            return true;
        }
        
        // Only Submit on one of the stat buttons changes the stat; any other unhandled input
        // returns false.
        if (triggeredUI != null && triggeredMappingID == InputManager.Controls.Submit) {
            if (triggeredUI.IsGameUIComponent(ascensionLevelButton)) {
                HandleStatTypeButton(ascensionLevelButton, PlayerStatFocus.PlayerStatType.AscensionLevel);
                return true;
            }
                
            if (triggeredUI.IsGameUIComponent(scoreButton)) {
                HandleStatTypeButton(scoreButton, PlayerStatFocus.PlayerStatType.Score);
                return true;
            }
                
            if (triggeredUI.IsGameUIComponent(winCountButton)) {
                HandleStatTypeButton(winCountButton, PlayerStatFocus.PlayerStatType.WinCount);
                return true;
            }
                        
            if (triggeredUI.IsGameUIComponent(winStreakButton)) {
                HandleStatTypeButton(winStreakButton, PlayerStatFocus.PlayerStatType.WinStreak);
                return true;
            }
        }

        return false;
    }

    private void SetDefaultUIState() {
        GameObjectUtil.OrNull(classDropdown)?.SetValue(_defaultClassOptionValue);
        GameObjectUtil.OrNull(classFilterUI)?.Clear();
        GameObjectUtil.OrNull(covenantLevelFilterUI)?.Clear();
        SetButtonActivated(ascensionLevelButton, true);
        SetButtonActivated(scoreButton, false);
        SetButtonActivated(winCountButton, false);
        SetButtonActivated(winStreakButton, false);
        isViewingWinStreak = false;
        ToggleFilter(isViewingWinStreak);
        PlayerStatFocus.StatType = PlayerStatFocus.PlayerStatType.AscensionLevel;
    }

    /// <summary>
    /// Exactly one of the four buttons ends Activated and the rest Enabled, then the new state is
    /// dispatched.
    /// </summary>
    private void HandleStatTypeButton(GameUISelectableButton selectedButton, PlayerStatFocus.PlayerStatType statType) {
        PlayerStatFocus.StatType = statType;
        SetButtonActivated(ascensionLevelButton, ascensionLevelButton == selectedButton);
        SetButtonActivated(scoreButton, scoreButton == selectedButton);
        SetButtonActivated(winCountButton, winCountButton == selectedButton);
        SetButtonActivated(winStreakButton, winStreakButton == selectedButton);
        isViewingWinStreak = selectedButton == winStreakButton;
        ToggleFilter(isViewingWinStreak);
        DispatchSortOptions();
    }

    private void SetButtonActivated(GameUISelectableButton button, bool activated) {
        button.SetState(activated ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
    }

    /// <summary>
    /// Both filter UIs are dereferenced directly here, so both must be assigned for the default
    /// state and stat buttons to work.
    /// </summary>
    private void ToggleFilter(bool showCovenantLevelFilter) {
        classFilterUI.gameObject.SetActive(!showCovenantLevelFilter);
        covenantLevelFilterUI.gameObject.SetActive(showCovenantLevelFilter);
    }

    private void HandleClassChosen(int index, string value)
    {
        classDropdownIndex = index;
        DispatchSortOptions();
    }

    private void HandleClassFilterChanged()
    {
        DispatchSortOptions();
    }

    private void HandleCovenantLevelFilterChanged()
    {
        DispatchSortOptions();
    }

    private void DispatchSortOptions()
    {
        if (isViewingWinStreak)
        {
            // In the win-streak view only the bucket start level applies, so the class id is
            // cleared.
            PlayerStatFocus.WinStreakBucketStartLevel = covenantLevelFilter.GetSelectedValue();
            PlayerStatFocus.ClassId = null;
        }
        else
        {
            // Outside the win-streak view, -1 marks that no bucket applies.
            PlayerStatFocus.WinStreakBucketStartLevel = -1;
            if (covenantLevelFilterUI)
            {
                // If the filter has no selected class, ClassId becomes null.
                PlayerStatFocus.ClassId = classFilter.GetSelectedClass()?.GetID();
            }
            else if (classDropdown)
            {
                // Index 0 gives null for all classes; index 2 gives the id of _classDatas[1].
                PlayerStatFocus.ClassId = classDropdownIndex == 0 ? null : _classDatas[classDropdownIndex - 1].GetID();
            }
        }
        // Fires only after every PlayerStatFocus field for the current view has been written.
        SortOptionsChangedSignal.Dispatch();
    }
}
