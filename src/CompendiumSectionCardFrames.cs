/*
 * A paginated compendium page for choosing the active mastery card frame. Initialize builds the
 * list of frame types, and RefreshPage slices the current page out of it and fills the grid with
 * CardFrameOptionUI views. RefreshSelectedCardFrame marks the option that matches the save's
 * active frame and updates the no-frame button. Input either picks a frame through SelectFrame,
 * which writes the save and refreshes, or passes to the base section.
 */
using LansaLix;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompendiumSectionCardFrames : PaginatedCompendiumSection
{
    [SerializeField] private GridLayoutGroup optionsLayout;
    [SerializeField] private GameUISelectableButton noMasteryFrameButton;
    [SerializeField] private TMP_Text noMasteryFrameButtonLabel;

    [Space]
    [SerializeField, LocalizedTextKey] private string disableMasteryButtonKey;
    [SerializeField, LocalizedTextKey] private string masteryDisabledKey;

    /// <summary>
    /// For example, 7 frame types at 4 per page gives CeilToInt(1.75) = 2 pages; before Initialize
    /// the list is null and one page is reported.
    /// </summary>
    protected override int pageCount => frameTypes == null ? 1 : Mathf.CeilToInt((float)frameTypes.Count / optionsPerPage);

    [SerializeField] private int optionsPerPage = 4;

    private List<MasteryFrameType> frameTypes;

    private List<CardFrameOptionUI> cardFrameOptionUIs;

    public override void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
    {
        base.Initialize(compendiumScreen, saveManager, assetLoadingManager, statusEffectManager, soundManager);
        // Takes every enum value except None, in declaration order, which is also the page order.
        frameTypes = System.Enum.GetValues(typeof(MasteryFrameType)).Cast<MasteryFrameType>().Where(t => t != MasteryFrameType.None).ToList();

        if(!saveManager.IsDlcInstalled(DLC.Hellforged)) {
            // Without the DLC installed, these three frame types are left out of the list
            // entirely.
            frameTypes.RemoveAll(t => t == MasteryFrameType.Wurmkin || t == MasteryFrameType.StainedGlass || t == MasteryFrameType.Remnant);
        }
    }

    protected override int GetInitialPage()
    {
        if(metagameSave != null && frameTypes != null)
        {
            var frameType = metagameSave.GetActiveMasteryFrameType();
            // At 4 per page, a frame at list index 5 opens page 1; a frame missing from the list,
            // such as None, gives IndexOf -1, and -1 / 4 truncates to page 0.
            return frameTypes.IndexOf(frameType) / optionsPerPage;
        }
        return 0;
    }

    protected override void RefreshPage()
    {
        base.RefreshPage();
        // Page 1 at 4 per page skips 4 entries and takes up to 4, so the last page may hold fewer
        // options.
        var framesToView = frameTypes?.Skip(currentPageIndex * optionsPerPage).Take(optionsPerPage).ToList();
        cardFrameOptionUIs = GameObjectUtil.PopulateViewList<MasteryFrameType, CardFrameOptionUI, MetagameSaveData>(optionsLayout, framesToView, metagameSave);
        RefreshSelectedCardFrame();
    }

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
        // The no-frame button is checked first, and it sets the active frame to None.
        if(noMasteryFrameButton && noMasteryFrameButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            SelectFrame(MasteryFrameType.None);
            return true;
        }

        if(triggeredMappingID == InputManager.Controls.Submit && triggeredUI != null)
        {
            var cardFrameOptionUI = triggeredUI.GetUISubComponent<CardFrameOptionUI>();
            if(cardFrameOptionUI != null && cardFrameOptionUI.FrameType != MasteryFrameType.None)
            {
                SoundManager.PlayButtonActivatedSfxSignal.Dispatch(triggeredUI);
                SelectFrame(cardFrameOptionUI.FrameType);
                return true;
            }
        }
        return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    public override bool CanNavigationTurnPage(PageTurnZone.TurnDir dir)
    {
        if(!CanTurnPage(dir) || IEnumerableUtility.IsNullOrEmpty(cardFrameOptionUIs))
        {
            return false;
        }

        var currentlySelected = InputManager.Inst.GetSelectedGameUIComponent();
        var selectedLastFrame = InputManager.Inst.GetSelectedGameUIComponentLastFrame();
        // If the selection moved during this frame, the same navigation input has only just
        // reached this option, so it does not also turn the page.
        if(currentlySelected != selectedLastFrame)
        {
            return false;
        }

        var index = cardFrameOptionUIs.FindIndex(ui => ui.Button == currentlySelected);
        // Only the first option turns the page left, and only the option in the last slot position
        // turns it right.
        return (index == 0 && dir == PageTurnZone.TurnDir.Left)
            || (index == optionsPerPage - 1 && dir == PageTurnZone.TurnDir.Right);
    }

    public override void TurnPage(int dir)
    {
        base.TurnPage(dir);

        if(InputManager.Inst.currentInputModeUsesNavigation)
        {
            // NOTE: DO NOT USE GetValueInLoopingList here. We want it to default to the leftmost (if navigating right), and the rightmost (if navigating left) on page turns
            int index = dir > 0 ? 0 : optionsPerPage - 1;
            var button = cardFrameOptionUIs.GetValueInRange(index)?.Button;
            if(button.CanBeSelected())
            {
                InputManager.Inst.SelectGameUIComponent(button);
            }
        }
    }

    private void SelectFrame(MasteryFrameType frame)
    {
        metagameSave.SetActiveMasteryFrameType(frame);
        RefreshSelectedCardFrame();
	}

	private void RefreshSelectedCardFrame()
	{
        // The first option is the navigation layer's default unless an option matches the active
        // frame, in which case that option becomes the default.
        if(!IEnumerableUtility.IsNullOrEmpty(cardFrameOptionUIs))
        {
            var defaultSelectable = cardFrameOptionUIs[0].Button;
            var activeFrame = metagameSave.GetActiveMasteryFrameType();
            foreach(var option in cardFrameOptionUIs)
            {
                bool selected = option.FrameType == activeFrame;
                option.SetSelected(selected);

                if(selected)
                {
                    defaultSelectable = option.Button;
                }
            }

            mainNavLayer.SetDefaultGameSelectable(defaultSelectable);
        }

        if(noMasteryFrameButton)
        {
            // When no frame is active, the no-frame button shows the disabled-state text and stops
            // being interactable, because choosing None again would change nothing.
            var frameDisabled = metagameSave.GetActiveMasteryFrameType() == MasteryFrameType.None;
            noMasteryFrameButtonLabel.SetTextSafe((frameDisabled ? masteryDisabledKey : disableMasteryButtonKey).Localize());
            noMasteryFrameButton.interactable = !frameDisabled;
        }
    }
}
