/*
 * Compendium section that shows a chosen champion's card upgrade trees next to a sidebar of
 * champion options. Initialize builds the sidebar buttons and, on the first load, starts loading
 * every champion card. Open chooses a default champion, and ShowSelectedClass redraws everything
 * from selectedClass and selectedChampionIndex once cards are loaded. ApplyScreenInput passes
 * input to the sidebar, the champion buttons, the upgrade trees and the tooltip helper, in that
 * order; picking a button changes the selection and redraws. Focus lands on the first tree with a
 * discovered upgrade, or on the sidebar when no tree has one.
 */
using I2.Loc;
using LansaLix;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen that displays champion card upgrades
/// </summary>
public class CompendiumSectionChampUpgrades : CompendiumSection
{
    [SerializeField] private FocusableNavigationLayer sidebarNavLayer = null;
    [SerializeField] private Image classIcon = null;
    [SerializeField] private TMPro.TMP_Text championNameLabel = null;
    [SerializeField] private LayoutGroup championOptionsRoot = null;
    [SerializeField] private LayoutGroup upgradeUnlockUIRoot = null;
    [SerializeField] private CardTooltipHelper cardTooltipHelper = null;

    /// <summary>
    /// Gathered from the spawned option UIs in Initialize. ShowSelectedClass and ApplyScreenInput
    /// match these buttons against the current selection.
    /// </summary>
    private List<ChampionOptionButton> championOptionButtons = null;
    /// <summary>
    /// Trees for the shown champion, replaced on each redraw while a class is selected.
    /// </summary>
    private List<UpgradeTreeUI> upgradeUIs = null;
    
    /// <summary>
    /// Set once the compendium card load finishes. Until then, Open does not redraw.
    /// </summary>
    private bool loaded = false;

    // Data state
    private ClassData selectedClass = null;
    /// <summary>
    /// Which champion of selectedClass is shown; it is passed to GetChampionCard and
    /// GetUpgradeTree.
    /// </summary>
    private int selectedChampionIndex = 0;

    #region Override

    public override void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
    {
        base.Initialize(compendiumScreen, saveManager, assetLoadingManager, statusEffectManager, soundManager);

        // The options are rebuilt on every Initialize from the classes whose DLC is installed.
        GameObjectUtil.PopulateViewList<ClassData, ChampionOptionUI, SaveManager>(championOptionsRoot, saveManager.GetClassDatasWithDlcInstalled(), saveManager);
        championOptionButtons = new List<ChampionOptionButton>(championOptionsRoot.GetComponentsInChildren<ChampionOptionButton>());

        if (!loaded)
        {
            // Before cards load, a null selection draws an empty section: no icon, no trees, and
            // the sidebar focused.
            selectedClass = null;
            ShowSelectedClass();

            // If a load is already running, none is started here and loaded stays false.
            if (!assetLoadingManager.IsLoading())
            {
                var allCards = saveManager.GetClassDatasWithDlcInstalled().SelectMany(cd => cd.GetAllChampionCards());

                assetLoadingManager.LoadCardsForCompendium(allCards, (owner) => AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, saveManager), 
                    delegate {
                        loaded = true;

                        // The section may have closed or been destroyed during the load. loaded is
                        // still recorded, so the next Open draws it.
                        if (GameObjectUtil.IsDestroyedOrInactive(this))
                        {
                            return;
                        }

                        ShowSelectedClass();
                    });
            }
        }
    }

    public override void Open(bool openedFromGameplay)
    {
        base.Open(openedFromGameplay);

        if (selectedClass == null)
        {
            // When opened from gameplay, the run's main class and champion are preselected. A
            // selection made earlier is kept across opens.
            if (openedFromGameplay && saveManager.HasMainClass())
            {
                selectedClass = saveManager.GetMainClass();
                selectedChampionIndex = saveManager.GetStartingConditions().MainChampionIndex;
            }
            else
            {
                // Default to first class for convenience
                selectedClass = championOptionButtons.GetValueOrDefault(0)?.classData;
                // With no buttons, the class stays null and the section shows empty.
                selectedChampionIndex = 0;
            }
        }

        if (loaded)
        {
            ShowSelectedClass();
        }
    }

    public override void Close()
    {
        base.Close();
        sidebarNavLayer.SetFocused(false);
    }

    #endregion

    #region Private

    private void ShowSelectedClass()
    {
        classIcon.enabled = selectedClass != null;
        classIcon.sprite = selectedClass?.GetIcon();

        TextMeshProHelper.SetLocKey(championNameLabel, selectedClass?.GetChampionCard(selectedChampionIndex).GetNameKey());

        foreach (ChampionOptionButton button in championOptionButtons)
        {
            // A button matches only when both class and champion index agree. The matching button
            // becomes the sidebar's default selectable.
            bool selected = button.classData == selectedClass && button.championIndex == selectedChampionIndex;
            button.SetSelected(selected);

            if (selected)
            {
                sidebarNavLayer.SetDefaultGameSelectable(button.Button);
            }
        }

        bool focusedMainNavLayer = false;

        if (selectedClass != null)
        {
            cardTooltipHelper.EnableCardLayoutGroup();

            List<CardUpgradeTreeData.UpgradeTree> upgradeTrees = selectedClass.GetUpgradeTree(selectedChampionIndex)?.GetUpgradeTrees();

            upgradeUIs = GameObjectUtil.PopulateViewList<CardUpgradeTreeData.UpgradeTree, UpgradeTreeUI, CardData>(upgradeUnlockUIRoot, upgradeTrees, selectedClass.GetChampionCard(selectedChampionIndex));

            foreach (var upgradeUI in upgradeUIs)
            {
                // Every tree refreshes its discovery state. Only the first tree with a discovered
                // upgrade sets the main layer's default.
                bool hasDiscoveredUpgrade = upgradeUI.RefreshDiscovered(saveManager.GetMetagameSave());

                if(hasDiscoveredUpgrade && !focusedMainNavLayer)
                {
                    focusedMainNavLayer = true;
                    mainNavLayer.SetDefaultGameSelectable(upgradeUI.GetDefaultGameUISelectable());
                }
            }
        }
        else
        {
            GameObjectUtil.ClearViewList<UpgradeTreeUI>(upgradeUnlockUIRoot);
        }

        // With nothing discovered, focus goes to the sidebar.
        if(!focusedMainNavLayer)
        {
            sidebarNavLayer.SetFocused(true);
        }
    }

    #endregion

    #region Cheats
    public override void DiscoverAllCheat(MetagameSaveData saveData)
    {
        foreach (var classData in saveManager.GetBalanceData().GetClassDatas())
        {
            // Marks champion indices 0 and 1 for every class in the balance data, not only
            // installed ones.
            for (int i = 0; i < 2; i++)
            {
                foreach (var upgradeTree in classData.GetUpgradeTree(i).GetUpgradeTrees())
                {
                    foreach (var cardUpgradeData in upgradeTree.GetCardUpgrades())
                    {
                        saveData.MarkChampionUpgradeDiscovered(cardUpgradeData);
                    }
                }
            }
        }
    }
    #endregion

    #region Overrides
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The sidebar layer gets the input first.
        if (sidebarNavLayer.ApplyScreenInput(triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // Submit while the sidebar is focused releases sidebar focus and is consumed.
        if (sidebarNavLayer.focused && triggeredMappingID == InputManager.Controls.Submit)
        {
            sidebarNavLayer.SetFocused(false);
            return true;
        }

        // Submit always selects; hovering selects only in input modes that use navigation.
        bool triggered = triggeredMappingID == InputManager.Controls.Submit || (InputManager.Inst.currentInputModeUsesNavigation && triggeredMappingID == InputManager.Controls.PointerEnter);

        if (championOptionButtons != null && triggered)
        {
            for (int i = 0; i < championOptionButtons.Count; i++)
            {
                ChampionOptionButton button = championOptionButtons[i];

                if (button.WasTriggered(triggeredUI))
                {
                    selectedClass = button.classData;
                    selectedChampionIndex = button.championIndex;
                    ShowSelectedClass();
                    return true;
                }
            }
        }

        if (upgradeUIs != null)
        {
            foreach (var upgradeUI in upgradeUIs)
            {
                // Hovering a level node inside a tree selects that level.
                if (upgradeUI.ApplyScreenInput(triggeredUI, triggeredMappingID))
                {
                    return true;
                }
            }
        }

        // The tooltip helper sees any input left over, but the input is still reported as
        // unhandled.
        cardTooltipHelper.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
        return false;
    }
    #endregion
}
