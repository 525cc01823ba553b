/*
 * Builds the lifetime run statistics page from the metagame save each time it opens. The save
 * manager passed to Initialize is needed first; until then Open leaves the page unfilled.
 * RefreshStats groups the stats into lists, one list per row section. GameObjectUtil then turns
 * each list into a section under the layout, and the first of those sections supplies the default
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

public class CompendiumRunStatsPage : CompendiumPage
{
	[SerializeField]
	private RunStatDisplayData runStatDisplayData;

	[SerializeField]
	private LayoutGroup runStatsLayout;

	private SaveManager saveManager;
	private List<RunStatRowSection> sections;

	/// <summary>
	/// Hands selection to the first section's first row, so the page has to be refreshed before
	/// this is asked.
	/// </summary>
	public override LansaLix.IGameUIComponent GetDefaultGameUISelectable()
	{
		return sections.GetValueOrDefault(0)?.GetDefaultGameUISelectable();
	}

	public void Initialize(SaveManager saveManager)
	{
		this.saveManager = saveManager;
	}

	public override void Open()
	{
		base.Open();
		RefreshStats();
	}

	private void RefreshStats()
	{
		// With no save manager yet, the page keeps whatever sections it already had.
		if (saveManager == null)
		{
			return;
		}

		RunStats allTimeRunStats = saveManager.GetMetagameSave().GetLifetimeRunStats();

		List<List<RunStat>> valuesToShow = new List<List<RunStat>>();
		// The general stats always form the first section.
		valuesToShow.Add(runStatDisplayData.GetOrderedRunStats(allTimeRunStats));

		List<RunStat> statusEffects = runStatDisplayData.GetOrderedStatusEffectRunStats(allTimeRunStats);
		List<RunStat> triggers = runStatDisplayData.GetOrderedTriggerRunStats(allTimeRunStats);
		// Short lists share one section: for example 2 status effects and 1 trigger give a single
		// section of 3 rows. 3 status effects and 0 triggers give two sections, the second of them
		// empty.
		if (statusEffects.Count <= 2 && triggers.Count <= 2)
		{
			statusEffects.AddRange(triggers);
			valuesToShow.Add(statusEffects);
		}
		else
		{
			valuesToShow.Add(statusEffects);
			valuesToShow.Add(triggers);
		}

		// The returned sections are kept so that GetDefaultGameUISelectable can reach the first of
		// them.
		sections = GameObjectUtil.PopulateViewList<List<RunStat>, RunStatRowSection>(runStatsLayout, valuesToShow);
	}
}
