/*
 * Relic collection view that splits relics into pages sized from its width, with up and down
 * arrows to move between them. A size change recomputes how many cells fit per row and sets a
 * flag, and the next Update rebuilds the view, so the rebuild happens outside the resize callback.
 * Refresh takes the displayable relics, slices out the current page when they overflow,
 * repopulates the icons and updates arrow state. Screen input from the arrows, or any mapped input
 * while the HUD has focus, changes the page and refreshes.
 */
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class PaginatedRelicCollectionUI : RelicCollectionUI
{
    [Space]
    [SerializeField] private GameObject paginationRoot = default;
    [SerializeField] private GameUISelectableButton upArrow = default;
    [SerializeField] private GameUISelectableButton downArrow = default;
    [SerializeField] private BidirectionalButtonHint buttonHint = default;

    /// <summary>
    /// Rounds up: 7 relics at 3 per page gives 3 pages.
    /// </summary>
    private int totalPages => Mathf.CeilToInt((float)relics.Count / relicsPerPage);
    private int currentPage = 0;
    /// <summary>
    /// Zero until the first dimension change computes it from the grid layout.
    /// </summary>
    private int relicsPerPage = 0;
    private bool needsRefresh = false;

    protected override RelicIconUI GetFirstVisibleRelic() {
        RelicIconUI icon = relicIcons.GetValueOrDefault(GetFirstIndexOnPage());
        // Returns the icon only when it exists and is active; otherwise null.
        return (icon && icon.gameObject.activeSelf) ? icon : null;
    }

    public RectTransform GetFirstVisibleTransform() {
        return GetFirstVisibleRelic()?.transform as RectTransform;
    }

    private void OnRectTransformDimensionsChange()
    {
        // Skips the recalculation when the game object is gone.
        if (!gameObject) {
            return;
        }

        // Fetches each component only if it is not already cached.
        rectTransform = rectTransform ?? GetComponent<RectTransform>();
        gridLayoutGroup = gridLayoutGroup ?? GetComponent<GridLayoutGroup>();
        
        float possibleSpace = rectTransform.rect.width;
        float relicsAreaSpace = gridLayoutGroup.cellSize.x + gridLayoutGroup.spacing.x;

        // One extra spacing is added because n cells need only n-1 gaps. Example: width 500, cell
        // 100, spacing 10 gives floor(510 / 110) = 4 per page.
        int updatedRelicsPerPage = Mathf.FloorToInt((possibleSpace + gridLayoutGroup.spacing.x) / relicsAreaSpace);
        // Only a change in capacity schedules a refresh, so resizes that fit the same count do
        // nothing.
        if (updatedRelicsPerPage != relicsPerPage) {
            relicsPerPage = updatedRelicsPerPage;
            needsRefresh = true;
        }
    }

    private void Update() {
        if (needsRefresh) {
            Refresh();
        }
    }

    protected override void Refresh()
    {
        // Starts from the relics the display-count adjustment allows, in list order.
        System.Collections.Generic.IEnumerable<RelicState> relicsToDisplay = relics.Take(GetAdjustedDisplayCount(relics.Count));
        // Pagination appears only when that set exceeds one page.
        bool needsPagination = relicsToDisplay.Count() > relicsPerPage;
        paginationRoot.gameObject.SetActive(needsPagination);
        if (needsPagination) {
            // Example: 3 per page on page 1 skips 3 and shows items 3 to 5.
            relicsToDisplay = relicsToDisplay.Skip(relicsPerPage * currentPage).Take(relicsPerPage);
            upArrow.interactable = currentPage > 0;
            // Each arrow is enabled only when a neighbouring page exists in that direction; the
            // hint mirrors them.
            downArrow.interactable = currentPage < totalPages - 1;
            buttonHint.EnableDirections(upArrow.interactable, downArrow.interactable);
        }
        else {
            // Falling back to a single page resets to the first page, so a later overflow starts
            // from page 0.
            currentPage = 0;
        }

        // Icons are repopulated from the visible slice only.
        relicIcons = GameObjectUtil.PopulateViewList<RelicState, RelicIconUI>(this, relicsToDisplay.ToList());

        ApplyStatusEffectManagerToRelicIcons();

        bool currentlyInBattle = false;
        // Without a save manager, condition labels are refreshed as if out of battle.
        if (saveManager != null) {
            currentlyInBattle = saveManager.IsInBattle();
        }
        RefreshConditionLabels(currentlyInBattle);
        RefreshVisibility();
        
        // Cleared last, so a Refresh triggered by paging also satisfies a pending resize refresh.
        needsRefresh = false;
    }

    protected override int GetFinalIndexInGrid() {
        // Count of displayable relics from the current page onward, capped to one page. Example: 8
        // displayable, 3 per page, page 2 gives clamp(2, 0, 3) = 2.
        return Mathf.Clamp(GetAdjustedDisplayCount(relics.Count) - (relicsPerPage * currentPage), 0, relicsPerPage);
    }

    private int GetFirstIndexOnPage() {
        return relicsPerPage * currentPage;
    }

    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID, bool hudHasNavigationFocus) {
        // Input is handled when the HUD has navigation focus or it came from one of the arrows.
        bool isTriggerUiRelatedToPagination = triggeredUI != null && (triggeredUI.IsGameUIComponent(upArrow) || triggeredUI.IsGameUIComponent(downArrow));
        if (hudHasNavigationFocus || isTriggerUiRelatedToPagination) {
            // A triggered arrow consumes the input even if the page cannot move further.
            if (upArrow.TryTrigger(triggeredUI, triggeredMappingID)) {
                AdjustPage(-1);
                return true;
            }
            else if (downArrow.TryTrigger(triggeredUI, triggeredMappingID)) {
                AdjustPage(+1);
                return true;
            }
            else if (paginationRoot.activeSelf) {
                // While pagination is visible, the arrows' mapped inputs are consumed even when
                // neither arrow triggered.
                if (triggeredMappingID == upArrow.GetOnClickedMappingID() || triggeredMappingID == downArrow.GetOnClickedMappingID())
                {
                    return true;
                }
            }
        }
        // False leaves the input to other handlers.
        return false;
    }

    private bool AdjustPage(int adjustment)
    {
        // Moves outside the page range are refused, returning false with no refresh.
        if (CoreUtil.INRANGE(currentPage + adjustment, 0, (totalPages - 1)))
        {
            currentPage += adjustment;
            Refresh();
            return true;
        }
        return false;
    }
}
