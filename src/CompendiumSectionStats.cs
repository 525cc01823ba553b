/*
 * Runs the stats part of the compendium, which shows one of two pages at a time: the friends
 * leaderboard or the lifetime run stats. Initialize passes the save manager on to both pages. Open
 * always starts on the leaderboard, and Close hides both pages. Input can switch pages through the
 * two tab buttons or the context action. Any other input goes on to the leaderboard page. OpenPage
 * is the single place that keeps the page visibility, the button states and currentPage in step.
 */
using LansaLix;
using UnityEngine;

public class CompendiumSectionStats : CompendiumSection
{
	[SerializeField]
	private CompendiumStatsLeaderboardPage statsLeaderboardPage;
	[SerializeField]
	private CompendiumRunStatsPage runStatsPage;

	[Space]
	[SerializeField]
	private GameUISelectableButton statsLeaderboardButton;
	[SerializeField]
	private GameUISelectableButton runStatsButton;

	/// <summary>
	/// Null while the section is closed, because Close routes through OpenPage(null).
	/// </summary>
	private CompendiumPage currentPage;

	public override void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
	{
		base.Initialize(compendiumScreen, saveManager, assetLoadingManager, statusEffectManager, soundManager);
		statsLeaderboardPage.Initialize(saveManager);
		runStatsPage.Initialize(saveManager);
	}

	public override void Open(bool openedFromGameplay)
	{
		base.Open(openedFromGameplay);

		OpenPage(statsLeaderboardPage);
	}

	public override void Close()
	{
		base.Close();
		OpenPage(null);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		switch (triggeredMappingID)
		{
			case InputManager.Controls.Submit:
				{
					// Submit with no UI element, or on any other element, falls through and is
					// forwarded to the leaderboard page.
					if (triggeredUI != null)
					{
						if (triggeredUI.IsGameUIComponent(statsLeaderboardButton))
						{
							ChangePage(statsLeaderboardPage);
							return true;
						}
						else if (triggeredUI.IsGameUIComponent(runStatsButton))
						{
							ChangePage(runStatsPage);
							return true;
						}
					}
					break;
				}
			case InputManager.Controls.ContextAction:
				{
					// Toggles between the two pages. From the closed state, where currentPage is
					// null, it goes to the leaderboard.
					ChangePage(currentPage != statsLeaderboardPage ? statsLeaderboardPage : runStatsPage);
					return true;
				}
		}
		// Unhandled input goes to the leaderboard page even while the run stats page is showing.
		return statsLeaderboardPage.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
	}

	/// <summary>
	/// Plays the tab sound and switches only when the target differs from the current page, so
	/// pressing the active tab does nothing.
	/// </summary>
	private void ChangePage(CompendiumPage page)
	{
		if (currentPage != page)
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_Logbook_Tab");
			OpenPage(page);
		}
	}

	/// <summary>
	/// A null page hides both pages and makes both tab buttons interactable again.
	/// </summary>
	private void OpenPage(CompendiumPage page)
	{
		statsLeaderboardPage.Toggle(page == statsLeaderboardPage);

		runStatsPage.Toggle(page == runStatsPage);

		ToggleButton(statsLeaderboardButton, page == statsLeaderboardPage);
		ToggleButton(runStatsButton, page == runStatsPage);
		currentPage = page;
	}

	/// <summary>
	/// The active tab's button cannot be pressed, and its control hint is hidden. The lookup
	/// includes inactive children, and a button with no hint is skipped.
	/// </summary>
	private void ToggleButton(GameUISelectableButton button, bool activated)
	{
		button.interactable = !activated;
		button.GetComponentInChildren<GameUIControlMapping>(true)?.SetActive(!activated);
	}
}
