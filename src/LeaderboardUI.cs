/*
 * Shows a paginated challenge leaderboard with a global tab and a friends-only tab, and opens run
 * summaries from its rows. Initialize stores the challenge context and requests the page that
 * contains the player. Tab submits and pagination signals also lead into FetchLeaderboardEntries.
 * That method drops the request if one is already in flight, records the request time for
 * throttling, and starts a coroutine on a shared behaviour. The coroutine waits out the throttle,
 * checks cross-play, and calls the network. Responses are applied by ShowLeaderboardPage only
 * while the challenge details screen is active. platformServices is read when refreshing the tab
 * buttons and when fetching friends, so SetPlatformServices has to run before either happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
	[SerializeField] private GameUISelectableButton allEntriesButton;
	[SerializeField] private GameUISelectableButton friendsOnlyButton;
	[SerializeField] private Graphic friendsOnlyButtonLabel;

	[Space][SerializeField] private PaginationControls paginationControls;
	[SerializeField] private VerticalLayoutGroup rowsRoot;
	[SerializeField] private int maxRows;

	[SerializeField] private CanvasGroup interactivityCanvasGroup;
	[SerializeField] private Spinner loadingSpinner;

	[SerializeField] private NavigationGroup navGroup;
	
	private SaveManager saveManager;
	private RunType challengeType;
	private string challengeId;
	private bool viewingYesterdaysChallenge;

	private string playerId;
	private string playerFriendlyName;
	private string[] friendIds;
	/// <summary>
	/// Holds the sentinel until a response reports the player's page offset, and is reset only by
	/// Initialize.
	/// </summary>
	private int playerPage = FETCH_PLAYER_PAGE;

	/// <summary>
	/// Request timestamps in DateTime ticks, pruned to the last 10 seconds by
	/// GetPageRequestThrottleDelaySeconds.
	/// </summary>
	private List<long> pageRequests = new List<long>();

	private TabType SelectedTab = TabType.Global;

	private bool fetchingLeaderboard = false;
	private ScreenManager screenManager;

	private IPlatformServices platformServices;

	private List<LeaderboardRow> currentRows;
	private List<ChallengeLeaderboardData.LeaderEntry> currentEntries;
	public bool hasPlayerEntry => playerPage != FETCH_PLAYER_PAGE;

	/// <summary>
	/// Used as a page number to mean "fetch around the player": the coroutine then filters by
	/// playerId and passes -1 as the page.
	/// </summary>
	private const int FETCH_PLAYER_PAGE = -1;

	private List<Selectable> leftNavTargets;

	private void Start()
	{
		paginationControls.pageRequestSignal.AddListener(FetchLeaderboardPage);
		paginationControls.playerPageRequestSignal.AddListener(FetchLeaderboardPageForPlayer);
	}

	private void OnDestroy()
	{
		paginationControls?.pageRequestSignal.RemoveListener(FetchLeaderboardPage);
		paginationControls?.playerPageRequestSignal.RemoveListener(FetchLeaderboardPageForPlayer);
	}

	public void Initialize(SaveManager saveManager, RunType challengeType, string challengeId, string playerId, string playerFriendlyName, ClassData mainClass, ClassData subClass, ScreenManager screenManager, bool viewingYesterdaysChallenge = false)
	{
		this.saveManager = saveManager;
		this.challengeType = challengeType;
		this.challengeId = challengeId;
		this.playerId = playerId;
		this.playerFriendlyName = playerFriendlyName;
		this.screenManager = screenManager;
		// For non-daily challenges the previous value is kept; it is only read when returning from
		// a run summary.
		if (this.challengeType == RunType.Daily)
		{
			this.viewingYesterdaysChallenge = viewingYesterdaysChallenge;
		}
		// Resetting the tab and the cached player page makes every new challenge open on the
		// global tab, focused on the player.
		SelectedTab = TabType.Global;
		playerPage = FETCH_PLAYER_PAGE;

		FetchLeaderboardEntries(FETCH_PLAYER_PAGE);
	}

	public void SetPlatformServices(IPlatformServices services)
	{
		platformServices = services;
		RefreshLeaderboardButtons();
	}

	public void SetLeftNavTargets(List<Selectable> targets)
	{
		leftNavTargets = targets;
		RefreshNavigation();
	}
	
	/// <summary>
	/// Input is offered in a fixed order: pagination first, then each row's run summary and user
	/// info buttons, then the tab buttons on Submit. The method returns true as soon as one
	/// consumes it.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (paginationControls.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (currentRows != null)
		{
			foreach (var row in currentRows)
			{
				if (row.TryTriggerRunSummaryButton(triggeredUI, triggeredMappingID))
				{
					ShowRunSummary(row.GetEntryData());
					return true;
				}
				else if (row.TryTriggerUserInfoButton(triggeredUI, triggeredMappingID))
				{
					AppManager.PlatformServices.OpenUserInfo(row.GetEntryData().GetPlayerId());
					return true;
				}
			}
		}
		if (triggeredMappingID == InputManager.Controls.Submit && triggeredUI != null)
		{
			if (triggeredUI.IsGameUIComponent(allEntriesButton))
			{
				// The tab changes right away, but the button visuals only update once the response
				// reaches ShowLeaderboardPage.
				SelectedTab = TabType.Global;
				FetchLeaderboardEntries(FETCH_PLAYER_PAGE);
				return true;
			}
			else if (triggeredUI.IsGameUIComponent(friendsOnlyButton))
			{
				SelectedTab = TabType.Friends;
				FetchLeaderboardEntries(FETCH_PLAYER_PAGE);
				return true;
			}
		}
		return false;
	}

	private void RefreshLeaderboardButtons()
	{
		if (allEntriesButton != null)
		{
			allEntriesButton.SetState(SelectedTab == TabType.Global ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
		}

		if (friendsOnlyButton != null)
		{
			// Without friends support the tab cannot be selected, and GetFriendsLabelColor grays
			// its label.
			friendsOnlyButton.interactable = platformServices.SupportsFeature(PlatformFeature.Friends);
			friendsOnlyButton.SetState(SelectedTab == TabType.Friends ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
		}

		if (friendsOnlyButtonLabel != null)
		{
			friendsOnlyButtonLabel.color = GetFriendsLabelColor();
		}

		// Both tabs are moved to the front first, then the selected one is moved last, so it is
		// drawn above the other.
		allEntriesButton.OrNull()?.transform.SetAsFirstSibling();
		friendsOnlyButton.OrNull()?.transform.SetAsFirstSibling();
		switch(SelectedTab)
		{
			case TabType.Global:
				allEntriesButton.OrNull()?.transform.SetAsLastSibling();
				break;
			case TabType.Friends:
				friendsOnlyButton.OrNull()?.transform.SetAsLastSibling();
				break;
		}
	}

	private Color GetFriendsLabelColor()
	{
		if (platformServices.SupportsFeature(PlatformFeature.Friends) == false)
		{
			return Color.gray;
		}
		return Color.white;
	}

	/// <summary>
	/// While loading, interaction is disabled, the spinner is shown and the rows are hidden; false
	/// reverses all three.
	/// </summary>
	private void SetFetchingLeaderboard(bool fetchingLeaderboard)
	{
		this.fetchingLeaderboard = fetchingLeaderboard;
		
		if (interactivityCanvasGroup != null)
		{
			interactivityCanvasGroup.interactable = !fetchingLeaderboard;
		}

		loadingSpinner.OrNull()?.Toggle(fetchingLeaderboard);
		rowsRoot.OrNull()?.gameObject.SetActive(!fetchingLeaderboard);
	}

	private void FetchLeaderboardPage(int page)
	{
		FetchLeaderboardEntries(page);
	}

	private void FetchLeaderboardPageForPlayer()
	{
		FetchLeaderboardEntries(FETCH_PLAYER_PAGE);
	}

	private void FetchLeaderboardEntries(int page)
	{
		// A request made while another is in flight is dropped, not queued.
		if (fetchingLeaderboard)
		{
			return;
		}
		
		// Reset on every fetch; only the friends tab fills it, and it includes the player's own
		// ID. The stored value is also handed to the run summary screen.
		friendIds = null;
		if (SelectedTab == TabType.Friends)
		{
			friendIds = platformServices.GetFriendPlatformIDs(includeSelf: true);
		}
		Log.Debug(LogGroups.Network, $"Fetching challenge leaderboard. Focus on player? {page == FETCH_PLAYER_PAGE}. Friends only? {SelectedTab == TabType.Friends}.");
		SetFetchingLeaderboard(true);
		// The timestamp is added before the delay is computed, so this request counts too. For
		// example, two earlier requests within 10 s make the count 3, which gives a 1.5 s delay.
		pageRequests.Add(DateTime.Now.Ticks);
		// The coroutine runs on the shared GlobalMonoBehavior instance, so it can outlive this
		// screen; the callbacks therefore check whether the screen is still active.
		GlobalMonoBehavior.Inst.StartCoroutine(FetchLeaderboardEntriesCoroutine(page, GetPageRequestThrottleDelaySeconds()));
	}

	private IEnumerator FetchLeaderboardEntriesCoroutine(int page, float throttleDelaySeconds)
	{
		yield return new WaitForSeconds(throttleDelaySeconds);

		bool crossNetworkPlayAllowed = false;
		// Cross-play is checked only when the preference is on; a faulted or cancelled task counts
		// as not allowed.
		if (PreferencesManager.Instance.CrossNetworkPlayEnabled)
		{
			var checkCrossPlayTask = AppManager.PlatformServices.IsCrossPlayAllowed(showUiIfNotAllowed: false);
			yield return new WaitUntil(() => checkCrossPlayTask.IsCompleted);

			// Result is read only after RanToCompletion, because reading it from a faulted task
			// would throw.
			crossNetworkPlayAllowed = checkCrossPlayTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && checkCrossPlayTask.Result.HasPrivilege;
		}
		string playerIdFilter = (page == FETCH_PLAYER_PAGE) ? playerId : null;
		HadesNetworkCaller.GetChallengeLeaderboard(challengeType, challengeId, playerIdFilter, friendIds, page, maxRows, leaderboardData =>
			{
				// The response may arrive after the player has left the screen. In that case it is
				// ignored and only fetchingLeaderboard is cleared.
				if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
				{
					ShowLeaderboardPage(leaderboardData);
				}
				else
				{
					fetchingLeaderboard = false;
				}
			}, 
			error =>
			{
				if (screenManager.GetScreenActive(ScreenName.ChallengeDetails))
				{
					// Uses the server's localization key if it provides one, otherwise the generic
					// leaderboard failure message.
					string errorKey = error.GetResponseLocalizationKey("Message_LeaderboardLoadFailed");
					screenManager.ShowNotificationDialog(errorKey.Localize());

					SetFetchingLeaderboard(false);
					if (rowsRoot != null)
					{
						// Populating with null empties the visible rows after a failure.
						GameObjectUtil.PopulateViewList<ChallengeLeaderboardData.LeaderEntry, LeaderboardRow>(
							rowsRoot, null);
					}
				}
				else
				{
					fetchingLeaderboard = false;
				}
			}, true, !crossNetworkPlayAllowed);
	}

	private void ShowLeaderboardPage(ChallengeLeaderboardData data)
	{
		// The offset is cached as the player's page only when it is positive and the rank is
		// non-negative; otherwise playerPage keeps its earlier value.
		if (data.GetTargetPlayerInfo() != null && data.GetTargetPlayerInfo().offset > 0 && data.GetTargetPlayerInfo().rank >= 0)
		{
			// Make sure that the correct page is cached so that going the next/previous page buttons work correctly later.
			playerPage = data.GetTargetPlayerInfo().offset;
		}

		// The player page is passed along as -1 while it is unknown.
		paginationControls.OrNull()?.SetPage(data.GetCurrentPage(), data.GetTotalPageCount(), playerPage);

		SetFetchingLeaderboard(false);

		RefreshLeaderboardButtons();

		if (data.GetLeaderboardEntries() != null && rowsRoot != null)
		{
			// The entries are cut to maxRows (for example, 12 returned with maxRows 10 gives 10
			// rows), and each entry receives the SaveManager before its row is built.
			currentEntries = data.GetLeaderboardEntries().Take(maxRows).ToList();
			currentEntries.ForEach(entry =>
			{
				entry.SaveManager = saveManager;
			});
			currentRows = GameObjectUtil.PopulateViewList<ChallengeLeaderboardData.LeaderEntry, LeaderboardRow>(
				rowsRoot, currentEntries);

			foreach (LeaderboardRow row in currentRows)
			{
				// Rows are refreshed after they are populated, so each one can highlight the
				// player and know whether the player has an entry.
				row.RefreshForPlayer(playerId, hasPlayerEntry);
			}
		}

		RefreshNavigation();
	}

	private void RefreshNavigation()
	{
		// Navigation is rebuilt only for a live, active component; only the left-side external
		// targets are supplied.
		if (GameObjectUtil.IsDestroyedOrInactive(this) == false)
		{
			navGroup.ResetNavChildren();
			navGroup.RefreshNavigation();
			navGroup.ApplyExternalNavTargets(null, null, leftNavTargets: leftNavTargets, null);
		}
	}

	private void ShowRunSummary(ChallengeLeaderboardData.LeaderEntry leaderEntry)
	{
		Dialog waitingDialog = null;
		// Pressing Cancel sets this flag, so a reply that arrives later is discarded.
		// waitingDialog is captured when the dialog is created, so it can be closed from the
		// callbacks.
		bool ignoreNetworkResponse = false;

		var loadingDialogButtons = new Dialog.Data(){
			content = "Message_RunSummary_Loading".Localize(),
			button1Text = "Cancel".Localize(),
			closeAutomatically = true, // Can close when summary screen is loaded
			dialogInstantiated = dialog => waitingDialog = dialog, 
			callback1 = () => ignoreNetworkResponse = true
		};

		screenManager.ShowDialog(loadingDialogButtons);

		HadesNetworkCaller.GetGameRun(leaderEntry.GetPlayerId(), leaderEntry.GetRunId(), 
			aggregateData => // Success
			{
				if (!ignoreNetworkResponse && screenManager.GetScreenActive(ScreenName.ChallengeDetails))
				{
					waitingDialog?.Close(isBaseScreenChange: false);
					// The current leaderboard state (entries, friends, pages) is passed to the
					// summary screen. Returning reopens challenge details and fetches the
					// challenge again, keeping the yesterday flag.
					screenManager.ShowScreen(ScreenName.RunSummary, summaryScreen =>
					{
						var leaderboardData = new RunSummaryScreen.RunSummaryLeaderboardData()
						{
							challengeType = challengeType,
							challengeId = challengeId,
							currentEntries = currentEntries,
							friendIds = friendIds,
							maxRows = maxRows,
							currentPage = paginationControls.GetCurrentPage(),
							lastPage = paginationControls.GetLastPage()
						};
						(summaryScreen as RunSummaryScreen).Setup(aggregateData,
							onReturn: () =>
							{
								screenManager.ShowChallengeDetailsScreen(challengeScreen =>
									(challengeScreen as ChallengeDetailsScreen).FetchChallenge(
										challengeType, challengeId, false, viewingYesterdaysChallenge));
							}, leaderboardData);
					});
				}
			}, 
			error => // Error
			{
				if (!ignoreNetworkResponse && screenManager.GetScreenActive(ScreenName.ChallengeDetails))
				{
					waitingDialog?.Close(isBaseScreenChange: false);
					string errorKey = error.GetResponseLocalizationKey("Message_RunSummaryLoadFailed");
					screenManager.ShowNotificationDialog(errorKey.Localize());
					// Also clears the loading state so the leaderboard accepts input again.
					SetFetchingLeaderboard(false);
				}
			}, true, false, false);
	}
	
	/// <summary>
	/// Returns 0 on platforms without request throttling. Otherwise it drops timestamps older than
	/// 10 s, iterating backwards so RemoveAt does not skip items. 0 to 2 recent requests give no
	/// delay, 3 or 4 give 1.5 s, and 5 or more give 3 s.
	/// </summary>
	private float GetPageRequestThrottleDelaySeconds()
	{
		if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.ThrottleRequests) == false)
		{
			return 0f;
		}
		
		var cutoffTicks = DateTime.Now.AddSeconds(-10d).Ticks;
		for (int i = pageRequests.Count - 1; i >= 0; i--)
		{
			if (pageRequests[i] < cutoffTicks)
			{
				pageRequests.RemoveAt(i);
			}
		}

		if (pageRequests.Count >= 5)
		{
			// Long throttle if you're two past the limit
			return 3f;
		}
		else if (pageRequests.Count >= 3)
		{
			// Normal throttle delay
			return 1.5f;
		}
		else
		{
			// No throttle
			return 0f;
		}
	}
	

	private enum TabType 
	{       
		Global,
		Friends
	}
}
