/*
 * Pops up next to a card summary item to show either the full card or, for a locked item, a locked
 * message. Show sets the examine cursor and Hide restores the default one, so each Show should be
 * paired with a Hide.
 */
using UnityEngine;

public sealed class CardSummaryPreview : PreviewTooltip
{
    [SerializeField] private CardUI cardUI;
    [SerializeField] private TooltipContainer lockedTooltip;

    [SerializeField, LocalizedTextKey] private string lockedTooltipBodyKey;

    private RectTransform _rectTransform;
    /// <summary>
    /// Fetched once and cached. Unity's null check on the cached value decides when it has to be
    /// fetched.
    /// </summary>
    protected override RectTransform previewRectTransform => _rectTransform ? _rectTransform : _rectTransform = GetComponent<RectTransform>();

    public void Show(CardSummaryItem cardItem, SaveManager saveManager)
    {
        gameObject.SetActive(true);

        InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Examine);

        RectTransform cardRectTransform = cardItem.GetComponent<RectTransform>();
        Place(cardRectTransform);

        bool hasCardState = cardItem.cardState != null;
        // The card is hidden when the item is locked or has no card state. An unlocked item
        // without a state therefore shows only the placed, empty preview.
        cardUI.SetCardVisible(hasCardState && !cardItem.locked);
        lockedTooltip.gameObject.SetActive(cardItem.locked);

        if (cardItem.locked)
        {
            lockedTooltip.ShowNewTooltip(new TooltipContent(null, lockedTooltipBodyKey.Localize(), TooltipDesigner.TooltipDesignType.Default));
        }
        else if (hasCardState)
        {
            cardUI.ResetFocus();
            cardUI.ApplyStateToUI(new CardUI.StateParams() { cardState = cardItem.cardState, uiState = CardUI.CardUIState.Screen, saveManager = saveManager });
            cardUI.SetFocus(null, true, CardTooltipContainer.LoreTooltipSetting.Never, false);
            cardUI.EnableInteractivity(false);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);

        InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Default);
    }
}
