/*
 * Handles navigation controls for paged UI: first, previous, next, last, and a button that jumps
 * to the player's page. Button presses only dispatch pageRequestSignal or playerPageRequestSignal.
 * The owner must answer with SetPage, which alone updates the current page, the last page, the
 * button states and the label. Pages are numbered from 1.
 */
using LansaLix;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI used to navigate between multiple pages of UI. 
/// </summary>
public class PaginationControls : MonoBehaviour
{
    /// <summary>
    /// Passed as playerPage when the player has no page, which disables the focus-player button.
    /// </summary>
    public const int NO_PAGE = -1;

    private const int FIRST_PAGE = 1;

    [SerializeField] private GameUISelectableButton firstButton;
    [SerializeField] private GameUISelectableButton prevButton;
    [SerializeField] private GameUISelectableButton nextButton;
    [SerializeField] private GameUISelectableButton lastButton;
    [SerializeField] private GameUISelectableButton focusPlayerButton;
    [SerializeField] private TMP_Text pageLabel;

    [SerializeField] private bool hideDisabledButtons = false;

    public Signal<int> pageRequestSignal = new Signal<int>();
    public Signal playerPageRequestSignal = new Signal();

    private int currentPage = FIRST_PAGE;
    /// <summary>
    /// Starts unbounded, so next and last stay enabled until the first SetPage call gives the real
    /// count.
    /// </summary>
    private int lastPage = int.MaxValue;
    private List<Selectable> _buttons;

    public int GetCurrentPage()
    {
        return currentPage;
    }

    public int GetLastPage()
    {
        return lastPage;
    }

    // Use to parameterize SelectableListNavigationHelper when nesting this UI in a list
    public List<Selectable> GetButtons()
    {
        // Built once on first request and cached, in the order first, previous, focus-player,
        // next, last.
        if (_buttons == null)
        {
            _buttons = new List<Selectable>()
            {
                firstButton,
                prevButton,
                focusPlayerButton,
                nextButton,
                lastButton
            };
        }

        return _buttons;
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Each button is optional; Unity's bool conversion skips unassigned ones.
        if (firstButton && firstButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            RequestPage(FIRST_PAGE);
            return true;
        }

        if (prevButton && prevButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            // The requested page is not clamped; currentPage changes only when the owner calls
            // SetPage.
            RequestPage(currentPage - 1);
            return true;
        }

        if (nextButton && nextButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            RequestPage(currentPage + 1);
            return true;
        }

        if (lastButton && lastButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            RequestPage(lastPage);
            return true;
        }

        if (focusPlayerButton && focusPlayerButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            playerPageRequestSignal.Dispatch();
            return true;
        }

        return false;
    }

    private void RequestPage(int page)
    {
        pageRequestSignal.Dispatch(page);
    }

    public void SetPage(int page, int lastPage, int playerPage)
    {
        currentPage = page;

        this.lastPage = lastPage;
        RefreshButtons(playerPage);

        if (pageLabel != null)
        {
            // The total is shown as at least 1, so a lastPage of 0 is displayed with a total of 1.
            TextMeshProHelper.SetTextSafe(pageLabel, string.Format("PaginationControls_PageLabel".Localize(), currentPage, Mathf.Max(lastPage, 1)));
        }
    }

    private void RefreshButtons(int playerPage)
    {
        // On page 1 of 5, first and previous are off while next and last are on; on page 5 of 5 it
        // is the reverse.
        ToggleButton(firstButton, currentPage > FIRST_PAGE);
        ToggleButton(prevButton, currentPage > FIRST_PAGE);
        ToggleButton(nextButton, currentPage < lastPage);
        ToggleButton(lastButton, currentPage < lastPage);
        ToggleButton(focusPlayerButton, playerPage != NO_PAGE && playerPage != currentPage);

        // Tooltips are hidden because the buttons under them may just have been disabled or
        // hidden.
        CoreSignals.HideAllTooltips.Dispatch();
    }

    private void ToggleButton(GameUISelectableButton button, bool enable)
    {
        if (button)
        {
            // Depending on the serialized setting, a disabled button is either removed from view
            // or kept visible in its disabled state.
            if (hideDisabledButtons)
            {
                button.gameObject.SetActive(enable);
            }
            else
            {
                button.SetState(enable
                    ? GameUISelectableButton.State.Enabled
                    : GameUISelectableButton.State.Disabled);
            }
        }
    }
}
