/*
 * Shows one featured category as a localized header above up to maxRows challenge rows, and hides
 * itself when cleared.
 */
using LansaLix;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeaturedChallengesSection : MonoBehaviour, IDataView<FeaturedChallengesSection.Data, SaveManager>, IDataViewBase
{
    public class Data
    {
        public ChallengeData.Category category;
        public List<ChallengeData> challenges;
    }

    [SerializeField] private TMP_Text headerLabel;
    [SerializeField] private LayoutGroup rowsLayout;
    [SerializeField] private int maxRows = 3;

    /// <summary>
    /// The category enum's name fills the placeholder, so each category needs a matching
    /// localization key.
    /// </summary>
    private const string LOC_KEY_FORMAT = "ScreenChallengeOverview_ChallengeSection_{0}";

    private List<RecentChallengesRow> rows = new List<RecentChallengesRow>();

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // The first row's button, or null when the section has no rows.
        return rows.GetValueOrDefault(0)?.Button;
    }

    public void Set(FeaturedChallengesSection.Data data, SaveManager saveManager, int index)
    {
        // Re-shown here because Clear only deactivates the object.
        gameObject.SetActive(true);

        var locKey = string.Format(LOC_KEY_FORMAT, data.category);
        TextMeshProHelper.SetTextSafe(headerLabel, locKey.Localize());

        // Extra challenges are dropped: for example, 5 challenges with maxRows 3 show the first 3.
        IEnumerable<ChallengeData> rowCategories = data.challenges.Take(maxRows);
        rows = GameObjectUtil.PopulateViewList<ChallengeData, RecentChallengesRow, SaveManager>(rowsLayout, rowCategories.ToList(), saveManager);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
