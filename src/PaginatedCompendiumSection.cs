/*
 * Adds page state to a compendium section: opening starts at GetInitialPage and refreshes, turning
 * clamps to the page range, and each refresh rewrites the page label. Subclasses override
 * pageCount and RefreshPage to show their content.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class PaginatedCompendiumSection : CompendiumSection
{
    public Signal pageCountChangedSignal { get; } = new Signal();

    [SerializeField]
    protected TMP_Text pageCountLabel;

    [SerializeField]
    [LocalizedTextKey(false)]
    protected string pageCountKey;

    protected int currentPageIndex;

    protected virtual int pageCount => 1;

    public override void Open(bool openedFromGameplay)
    {
        base.Open(openedFromGameplay);
        currentPageIndex = GetInitialPage();
        RefreshPage();
    }

    protected virtual int GetInitialPage()
    {
        return 0;
    }

    public override bool CanTurnPage(PageTurnZone.TurnDir dir)
    {
        return CoreUtil.INRANGE(currentPageIndex + (int)dir, 0, pageCount - 1);
    }

    public override void TurnPage(int dir)
    {
        int newPage = Mathf.Clamp(currentPageIndex + dir, 0, pageCount - 1);
        SetPage(newPage);
    }

    /// <summary>
    /// Refreshes so the page label and content pick up the new language.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        RefreshPage();
    }

    protected void SetPage(int newPage)
    {
        // Turning at the first or last page clamps to the same index, so no sound or refresh
        // happens.
        if (newPage != currentPageIndex)
        {
            currentPageIndex = newPage;
            soundManager.PlaySfx("UI_Logbook_PageTurn");
            RefreshPage();
        }
    }

    protected virtual void RefreshPage()
    {
        RefreshPagination();
    }

    private void RefreshPagination()
    {
        // Shown one-based, except that an empty section reads 0 of 0; page index 2 of 3 reads 3 of
        // 3.
        int displayedPage = ((pageCount != 0) ? (currentPageIndex + 1) : 0);
        TMP_Text label = GameObjectUtil.OrNull(pageCountLabel);
        if (label == null)
        {
            return;
        }

        TextMeshProHelper.SetTextSafe(label, string.Format(pageCountKey.Localize(), displayedPage, pageCount));
    }
}
