/*
 * Shows one page of the friends leaderboard for the sort focus chosen in the sort options UI, ten
 * rows at a time. The data comes from AppManager.PlayerStatsManager. While the download is pending
 * or has failed, the page shows ten empty rows, a spinner or an error message. When the download
 * finishes, a listener sends the view back to page 1. The pagination controls and the sort options
 * report back through signals, and every request ends in ShowStatPage. ShowStatPage rebuilds the
 * rows, the pagination state and the navigation. Triggering a filled row opens that player's
 * profile through the platform services.
 */
using System.Linq;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompendiumStatsLeaderboardPage : CompendiumPage
{
	/// <summary>
	/// Sentinel page number asking ShowStatPage to jump to the page holding the local player.
	/// </summary>
	const int FETCH_PLAYER_PAGE = -1;
	const int INITIAL_PAGE = 1;
	const int PAGE_SIZE = 10;

	[SerializeField]
	private StatsSortOptionsUI statsSortOptionsUI;
	[SerializeField]
	private TMP_Text rowHeaderValueLabel;
	[SerializeField]
	private TMP_Text additionalValueHeaderLabel;
	[SerializeField]
	private VerticalLayoutGroup rowsRoot;
	[SerializeField]
	private PaginationControls paginationControls;
	[SerializeField]
	private GameObject noFriendsMessage;
	[SerializeField]
	private TMP_Text errorLabel;
	[SerializeField]
	private Spinner loadingSpinner;
	[SerializeField]
	private NavigationGroup statsLeaderboardPageNavGroup;
	[SerializeField]
	private NavigationGroup playersNavGroup;

	private SaveManager saveManager;

	int _pageCount = 1;
	/// <summary>
	/// Replaced on every ShowStatPage, so input handling always checks the rows currently on
	/// screen.
	/// </summary>
	List<PlayerStatRow> statRows = new List<PlayerStatRow>();

	public override IGameUIComponent GetDefaultGameUISelectable() => statsSortOptionsUI.GetDefaultGameUISelectable();

	protected void Start()
	{
		paginationControls.pageRequestSignal.AddListener(HandlePageRequest);
		paginationControls.playerPageRequestSignal.AddListener(HandlePageRequestForPlayer);
		statsSortOptionsUI.SortOptionsChangedSignal.AddListener(HandleSortOptionsChanged);
	}

	protected void OnDestroy()
	{
		paginationControls?.pageRequestSignal.RemoveListener(HandlePageRequest);
		paginationControls?.playerPageRequestSignal.RemoveListener(HandlePageRequestForPlayer);
		statsSortOptionsUI?.SortOptionsChangedSignal.RemoveListener(HandleSortOptionsChanged);

		// The download listener may still be registered if the page is destroyed while a download
		// is pending.
		AppManager.PlayerStatsManager?.AllStatsDownloadedSignal.RemoveListener(HandleAllStatsDownloaded);
	}

	public void Initialize(SaveManager saveManager)
	{
		this.saveManager = saveManager;
		// The sort options need the class list from the balance data, so Initialize must run
		// before the page opens.
		statsSortOptionsUI.Setup(saveManager.GetBalanceData().GetClassDatas());

		RefreshNavigation();
	}

	public override void Open()
	{
		base.Open();

		// The spinner and the listener are set up only while a download is still pending, and the
		// placeholder page below is shown either way.
		if (!AppManager.PlayerStatsManager.AllStatsDownloaded
			&& !AppManager.PlayerStatsManager.ErrorRetrievingStats)
		{
			loadingSpinner.Toggle(true);
			AppManager.PlayerStatsManager.AllStatsDownloadedSignal.AddListener(HandleAllStatsDownloaded);
		}

		ShowStatPage(INITIAL_PAGE);
	}

	public override void Close()
	{
		base.Close();
		// Stops a download that finishes after closing from redrawing a hidden page.
		AppManager.PlayerStatsManager?.AllStatsDownloadedSignal.RemoveListener(HandleAllStatsDownloaded);
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// The pagination controls and the sort options get the input first, and only after them
		// the player rows.
		if (paginationControls.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || statsSortOptionsUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}

		foreach(PlayerStatRow playerStatRow in statRows)
		{
			if(playerStatRow.TryTrigger(triggeredUI, triggeredMappingID))
			{
				// Rows with no stats never trigger, so a padding row cannot open a profile.
				AppManager.PlatformServices.OpenUserInfo(playerStatRow.playerStats?.PlayerId);

				return true;
			}
		}

		return false;
	}

	private void HandlePageRequest(int page)
	{
		ShowStatPage(page);
	}

	private void HandlePageRequestForPlayer()
	{
		ShowStatPage(FETCH_PLAYER_PAGE);
	}

	private void HandleSortOptionsChanged()
	{
		ShowStatPage(INITIAL_PAGE);
	}

	private void ShowStatPage(int page)
	{
		TextMeshProHelper.SetTextSafe(rowHeaderValueLabel, GetLeaderboardValueHeaderTitle());
		additionalValueHeaderLabel.enabled = ShouldShowAdditionalValue();

		if (AppManager.PlayerStatsManager.AllStatsDownloaded)
		{
			loadingSpinner.Toggle(false);

			// For example, 23 entries give (23 + 9) / 10 = 3 pages, and 0 entries give 0 pages.
			List<PlayerStats> allPlayerStats = AppManager.PlayerStatsManager.GetFriendsPlayerStats(statsSortOptionsUI.PlayerStatFocus);

			_pageCount = (allPlayerStats.Count + PAGE_SIZE - 1) / PAGE_SIZE; // Round up integer division to next integer

			// Stays -1 when the local player is not in the list.
			int playerPage = -1;
			// The local player is matched by analytics user id. SingleOrDefault throws if that id
			// appears more than once.
			var currentPlayerStats = allPlayerStats.SingleOrDefault(s => s.PlayerId == saveManager.GetAnalyticsUserId());

			if (currentPlayerStats != null)
			{
				// The page is found by counting the players ranked strictly ahead. For example, 14
				// players ahead give 14 / 10 + 1 = 2, and tied ranks land on the same page.
				playerPage = (allPlayerStats.Where(s => s.Rank < currentPlayerStats.Rank)
					.Count()
					/ PAGE_SIZE) + 1;
			}

			if (page == FETCH_PLAYER_PAGE)
			{
				page = playerPage;
			}
			// Page 2, for example, skips 10 entries and takes the next 10.
			var pagePlayerStats = allPlayerStats.Skip((page - 1) * PAGE_SIZE).Take(PAGE_SIZE).ToList();

			// Null entries pad a short page to ten rows, so the row count and the layout stay
			// fixed.
			while (pagePlayerStats.Count < PAGE_SIZE)
			{
				pagePlayerStats.Add(null);
			}

			statRows = GameObjectUtil.PopulateViewList<PlayerStats, PlayerStatRow, PlayerStatFocus>(rowsRoot, pagePlayerStats, statsSortOptionsUI.PlayerStatFocus);
			foreach(var pr in statRows)
			{
				// Runs after populating because it reads the stats each row was just given, and it
				// bolds the local player's row.
				pr.RefreshForPlayer(saveManager.GetAnalyticsUserId());
			}

			GameObjectUtil.OrNull(paginationControls)?.SetPage(page, _pageCount, playerPage);

			// One entry or none means the list holds at most the local player, so the no-friends
			// message is shown.
			noFriendsMessage.SetActive(allPlayerStats.Count <= 1);
			errorLabel.enabled = false;
		}
		else
		{
			List<PlayerStats> placeholderPlayerStats = Enumerable.Repeat<PlayerStats>(null, PAGE_SIZE).ToList();

			statRows = GameObjectUtil.PopulateViewList<PlayerStats, PlayerStatRow, PlayerStatFocus>(rowsRoot, placeholderPlayerStats, statsSortOptionsUI.PlayerStatFocus);

			// Page -1 with -1 counts tells the pagination controls that there is no data yet.
			GameObjectUtil.OrNull(paginationControls)?.SetPage(FETCH_PLAYER_PAGE, -1, -1);

			noFriendsMessage.SetActive(false);

			errorLabel.enabled = AppManager.PlayerStatsManager.ErrorRetrievingStats;

			if (AppManager.PlayerStatsManager.ErrorRetrievingStats)
			{
				// The manager's own error key is used when it has one, otherwise a generic
				// load-failed key.
				string errorTextKey = AppManager.PlayerStatsManager.ErrorLocalizationKey != null ? AppManager.PlayerStatsManager.ErrorLocalizationKey : "ScreenStatsLeaderboard_LoadFailed";
				TextMeshProHelper.SetTextSafe(errorLabel, errorTextKey.Localize());
				loadingSpinner.Toggle(false);
			}
		}

		// Navigation is rebuilt after each repopulation because the row objects may have changed.
		RefreshNavigation();

		RefreshPaginationButtons();

		return;
	}

	private string GetLeaderboardValueHeaderTitle()
	{
		var localizedHeader = string.Empty;
		// Stat types not listed here fall back to the score header.
		switch (statsSortOptionsUI.PlayerStatFocus.StatType)
		{
			case PlayerStatFocus.PlayerStatType.AscensionLevel:
				localizedHeader = "ChallengeCovenant_Name".Localize();
				break;
			case PlayerStatFocus.PlayerStatType.WinCount:
				localizedHeader = "ScreenClassSelection_WinsLabel".Localize();
				break;
			case PlayerStatFocus.PlayerStatType.WinStreak:
				localizedHeader = "ScreenStatsLeaderboard_WinStreak".Localize();
				break;
			default:
				localizedHeader = "Leaderboard_Score".Localize();
				break;
		}

		return localizedHeader;
	}

	private bool ShouldShowAdditionalValue()
	{
		return false;
	}

	private void HandleAllStatsDownloaded()
	{
		ShowStatPage(INITIAL_PAGE);
	}

	private void RefreshNavigation()
	{
		playersNavGroup.ResetNavChildren();
		statsLeaderboardPageNavGroup.RefreshNavigation();
	}

	/// <summary>
	/// With navigation-style input, if the selected element is the first or last pagination button
	/// and it can no longer be selected, selection moves to the target below the players group. If
	/// there is none, it moves to the default selectable.
	/// </summary>
	private void RefreshPaginationButtons()
	{
		if (InputManager.Inst.currentInputModeUsesNavigation)
		{
			var first = paginationControls.GetButtons().Where(b => b != null).FirstOrDefault();
			var last = paginationControls.GetButtons().Where(b => b != null).LastOrDefault();
			var currentUI = InputManager.Inst.GetSelectedGameUIComponent();
			if (currentUI == first || currentUI == last)
			{
				if (!currentUI.CanBeSelected())
				{
					var nextUI = (playersNavGroup.GetNavigationTarget(NavigationGroup.Direction.Down) as IGameUIComponent) ?? GetDefaultGameUISelectable();
					if (nextUI != null && nextUI.CanBeSelected())
					{
						InputManager.Inst.SelectGameUIComponent(nextUI, reselect: false);
					}
				}
			}
		}
	}
}
