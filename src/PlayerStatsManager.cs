using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using LansaLix.Networking;
using UnityEngine;

/// <summary>
/// Downloads friends' run stats in pages, attaches their avatars, and ranks them. All state is
/// reset by RefreshFriendStats before a new download starts.
/// </summary>
public class PlayerStatsManager
{
    private IPlatformServices _platformServices;
    private int                   _pageSize        = 25;
    private List<string>          _filteredPlayerList = new List<string>();
    private string[]              _friendIds;
    private int                   _takeIndex;
    private bool                  pageDownloaded;
    private Dictionary<string, PlayerStats> _friendStatsById = new Dictionary<string, PlayerStats>();
    private Dictionary<string, Texture2D> _avatarLookup = new Dictionary<string, Texture2D>();
    
    private SaveManager _saveManager;
    
    public Signal               AllStatsDownloadedSignal { get; } = new Signal();
    public Signal<PlayerStats>  AvatarDownloaded         { get; } = new Signal<PlayerStats>();
    public bool                 AllStatsDownloaded       { get; private set; }
    public bool                 ErrorRetrievingStats     { get; private set; }
    public string               ErrorLocalizationKey     { get; private set; }
    
    // This lazy avatar cacheing is needed because avatar data is stored per profile. We
    // need to know the current profile before requesting avatar data from the client. It needs to be cached because
    // we don't currently have a way of sifting all avatar data to just the current user by save data slot
    public Texture2D            cachedPlayerAvatar       { get; private set; }

    public void Initialize(SaveManager saveManager, IPlatformServices platformServices)
    {
        _saveManager = saveManager;
        _platformServices = platformServices;
        
        // The download coroutine runs on the save manager because this class is not a
        // MonoBehaviour and cannot start coroutines itself.
        _saveManager.StartCoroutine(DownloadFriendStats(false));

        // There's no cleanup for this - can't clean up in Deinitialize since first initialization happens when
        // loading into a run.
        _platformServices.AvatarImageFound -= HandleAvatarFound;
        _platformServices.AvatarImageFound += HandleAvatarFound;
    }

    /// <summary>
    /// Ranks are only reassigned when a focus is given; without one the list comes in dictionary
    /// order and each entry keeps whatever Rank it had before.
    /// </summary>
    public List<PlayerStats> GetFriendsPlayerStats(PlayerStatFocus playerStatFocus = null)
    {
        var friendsPlayerStats = _friendStatsById.Values.ToList();
        var playerId = _saveManager.GetAnalyticsUserId();
        
        if (playerStatFocus != null)
        {
            // Order the player stats, placing the current player first among equal values
            friendsPlayerStats = friendsPlayerStats
                .OrderByDescending(s => s.GetPlayerStatFocusValue(playerStatFocus))
                .ThenBy(s => s.PlayerId != playerId)
                .ToList();
            
            // Once ordered, assign their rank based on their order
            var rank = 1;
            // Ranks are strictly sequential, so tied values still get distinct ranks, e.g. values
            // 9, 9, 7 become ranks 1, 2, 3.
            friendsPlayerStats.ForEach(s => s.Rank = rank++);
        }
        
        return friendsPlayerStats;
    }
    
    public void RefreshFriendStats()
    {
        AllStatsDownloaded = false;
        _takeIndex = 0;
        _filteredPlayerList.Clear();
        _friendStatsById.Clear();
        _avatarLookup.Clear();
        
        // The clears above must happen before the new download, because the paging loop compares
        // the filtered count with the stats count, and stale entries would end it early.
        _saveManager.StartCoroutine(DownloadFriendStats(true));
    }

    /// <summary>
    /// Alternates between friend and local highlights by reading the last one saved. It falls back
    /// to any local improvement and returns false only when nothing qualifies.
    /// </summary>
    public bool TryGetStatHighlight(RunAggregateData currentRunData, List<IStatComparisonResult> localStatComparisons, out IStatComparisonResult statComparisonResult)
    {
        statComparisonResult = null;
        var lastHighlight = _saveManager.GetLastStatHighlight();
        
        // Determine preferred comparison type for this highlight based on the previous one shown
        var statComparisonType = (StatComparisonType)(lastHighlight?.comparisonType ?? 0);
        var statResultType = (StatResultType)(lastHighlight?.friendResultType ?? 0);
        
        // Check friend stats first if we haven't shown local stats (also need friend stats in case we can't get our local stats)
        if (statComparisonType == StatComparisonType.Local || statComparisonType == (StatComparisonType)0)
        {
            // First, we'll look for a friend who is worse than us, with whichever result type wasn't shown previously
            var friendStatComparisons = GetFriendStatComparisons(currentRunData);
            // After a friend "Better" highlight, this tries a close friend the player beat. A
            // variation of 0.1 means the values are within 10% of the larger one.
            if (statResultType == StatResultType.Better)
            {
                // Select the closest competition with 10% variation or less
                var startingCompetitionQuery = friendStatComparisons.Where(s => s.GetResultType() == StatResultType.Worse && s.GetVariationPercent() <= 0.1);
                if (startingCompetitionQuery.Count() > 0)
                {
                    statComparisonResult = startingCompetitionQuery.OrderBy(s => s.GetVariationPercent()).First();
                }
            }
            
            // This also runs when the close-competition search above found nothing, so a friend
            // highlight is still tried.
            if (statResultType == StatResultType.Worse || statResultType == (StatResultType)0 || statComparisonResult == null)
            {
                var fasterFriendsStats = friendStatComparisons.Where(s => s.GetResultType() == StatResultType.Better);
                if (fasterFriendsStats.Count() > 0)
                {
                    // Select a random faster friend
                    statComparisonResult = fasterFriendsStats.RandomElement(RngId.NonDeterministic);
                }
            }
        }

        // Check local stats if we haven't shown friend stats - could potentially double back with above if no friend
        // stats were suitable
        if (statComparisonType == StatComparisonType.Friend || statComparisonResult == null)
        {
            // First, try to find a stat that was a new personal best (slower than our last places is better)
            var choices = localStatComparisons.Where(s => s.GetResultType() == StatResultType.Better && s.GetCompareValue() > 0);
            if (choices.Count() > 0)
            {
                statComparisonResult = choices.RandomElement(RngId.NonDeterministic);
            }
        }
        
        // If we still don't have a highlight (couldn't get any of our local stats), choose any type of result for highlight
        if (statComparisonResult == null)
        {
            var betterResults = localStatComparisons.Where(s => s.GetResultType() == StatResultType.Better);
            if (betterResults.Count() > 0)
            {
                statComparisonResult = betterResults.RandomElement(RngId.NonDeterministic);
            }
        }
        
        if (statComparisonResult != null)
        {
            Log.Verbose(LogGroups.Stats, $"Stat highlight - Comparison type:{statComparisonResult.GetComparisonType()}, Result type: {statComparisonResult.GetResultType()}, Current value: {statComparisonResult.GetCurrentValue()}, Compare value: {statComparisonResult.GetCompareValue()}, Variation percent: {statComparisonResult.GetVariationPercent()}");
            var newHighlight = new MetagameSaveData.LastStatHighlight()
            {
                comparisonType = statComparisonResult.GetComparisonType(),
            };
            
            // Only friend highlights record a result type. A local highlight leaves it at zero, so
            // the next friend pass takes the "better friend" branch.
            if (statComparisonResult.GetComparisonType() == StatComparisonType.Friend)
            {
                newHighlight.friendResultType = statComparisonResult.GetResultType();
            }
            _saveManager.SetLastStatHighlight(newHighlight);
        }

        return statComparisonResult != null;
    }

    /// <summary>
    /// Updates the stats for the current player based on the run data for their current profile
    /// </summary>
    public void RefreshCurrentPlayerStats(RunAggregateData currentRun)
    {
        // Only the main class stats are updated. If the player has no downloaded stats entry,
        // nothing happens.
        if (_friendStatsById.ContainsKey(currentRun.GetAnalyticsPlayerId()))
        {
            // Only update main class stats for now, we can expand this to look up the starting benefit class stats
            // when we decide to make them interactable on the stats page possibly
            var classStats = _friendStatsById[currentRun.GetAnalyticsPlayerId()]?.ClassStats?.SingleOrDefault(c => c.ClassId == currentRun.GetMainClassID());
            classStats?.UpdateFromCurrentRun(currentRun);
        }
    }

    private IEnumerator DownloadFriendStats(bool wasExplicitUserAction)
    {
        ErrorLocalizationKey = string.Empty;
        
        // Ensure we're capable of connecting before attempting to retrieve stats
        yield return new WaitUntil(() =>
            _platformServices.PlatformIsInitialized()
                       && (!string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken)
                           || HadesNetworkCaller.IsNetworkOffline()));
        
        // Offline is treated as an error, so the wait above also ends without a token when there
        // is no network.
        ErrorRetrievingStats = HadesNetworkCaller.IsNetworkOffline();

        if (ErrorRetrievingStats)
        {
            ErrorLocalizationKey = "Message_Network_ConnectionCheck";
            yield break;    
        }
        
        // Get player's steam friends list - this will change as we get further into integrating with platforms
        _friendIds = _platformServices?.GetFriendPlatformIDs(true);
        // When the friends list is empty, the download is marked complete without dispatching
        // AllStatsDownloadedSignal, so listeners must also check AllStatsDownloaded.
        if (_friendIds == null || _friendIds.Length == 0)
        {
            Log.Warning(LogGroups.Stats, "Friends list is empty - this should always include at least the current player");
            AllStatsDownloaded = true;
            yield break;
        }

        // Request all players with stats - this will reduce our individual stats requests to the subset of players who have submitted a run
        Log.Verbose(LogGroups.Stats, "Filtering friend list to those with submitted runs");
        var filteredListRetrieved = false;
        HadesNetworkCaller.GetPlayersWithRuns(_friendIds, (filteredPlayers) =>
        {
            Log.Verbose(LogGroups.Stats, "Found friends with submitted runs: " + (filteredPlayers?.FriendIds.Count()).ToString());
            _filteredPlayerList.AddRange(filteredPlayers?.FriendIds);
            filteredListRetrieved = true;
        }, (error) =>
        {
            Log.Warning(LogGroups.Stats, "Failed getting players with runs: " + error.response);
            ErrorLocalizationKey = error.GetResponseLocalizationKey();
            ErrorRetrievingStats = true;
        }, true, wasExplicitUserAction);
        // Execution continues after an error too. The filtered list is then empty, so the paging
        // loop breaks at once and only the signal is dispatched.
        yield return new WaitUntil(() => filteredListRetrieved || ErrorRetrievingStats);
        
        // Get player stats 
        Log.Verbose(LogGroups.Stats, $"Begin retrieving player stats - page size: {_pageSize}");
        var filteredFriendsList = _filteredPlayerList.ToArray();
        // Avatars are requested before any stats arrive. Avatars that come back early are held in
        // _avatarLookup and applied when their stats page lands.
        GetAvatarImages(filteredFriendsList);
        
        // If the server returns fewer stats than the IDs requested, the counts never match. The
        // empty page after the last one ends the loop instead.
        while (_filteredPlayerList.Count != _friendStatsById.Count)
        {
            pageDownloaded = false;
            // Pages are taken by index, e.g. with a page size of 25, index 2 takes entries 50 to
            // 74.
            var takePage = _filteredPlayerList.Skip(_takeIndex * _pageSize).Take(_pageSize).ToArray();
            _takeIndex++;
            if (takePage.Length == 0)
            {
                break;
            }
            
            GetPlayerStats(takePage, wasExplicitUserAction);
            // Any failed page sets ErrorRetrievingStats, which ends this wait. Every later wait
            // then passes at once, so the remaining pages are requested without waiting for them.
            yield return new WaitUntil(() => pageDownloaded || ErrorRetrievingStats);
        }

        if (!ErrorRetrievingStats)
        {
            Log.Verbose(LogGroups.Stats, "All stats set as downloaded");
            AllStatsDownloaded = true;
        }
        AllStatsDownloadedSignal.Dispatch();
    }

    private void GetPlayerStats(string[] friendIds, bool wasExplicitUserAction)
    {
        Log.Verbose(LogGroups.Stats, $"Getting player stats - friend count: {friendIds?.Length ?? 0}");
        HadesNetworkCaller.GetPlayerStats(friendIds, 
            playerStatsArray =>
            {
                foreach (var playerStats in playerStatsArray.GetPlayerStats())
                {
                    Log.Verbose(LogGroups.Stats, "Retrieved player stats for: " + playerStats.PlayerId);
                    playerStats.SetFriendlyName(_platformServices?.GetDisplayNameFromFriendPlatformID(playerStats.PlayerId));
                    
                    // Writing by key means a repeated player ID replaces the earlier entry rather
                    // than adding a second one.
                    _friendStatsById[playerStats.PlayerId] = playerStats;
                    if (_avatarLookup.ContainsKey(playerStats.PlayerId))
                    {
                        HandleAvatarFound(playerStats.PlayerId, _avatarLookup[playerStats.PlayerId]);
                    }
                }

                pageDownloaded = true;
            }, 
            (error) =>
            {
                ErrorLocalizationKey = error.GetResponseLocalizationKey();
                ErrorRetrievingStats = true;
            }, true, wasExplicitUserAction);
    }
    
    private void GetAvatarImages(string[] playerIds)
    {
        _platformServices?.RequestAvatarImageForUsers(playerIds, PlatformAvatarImageSize.Large);
    }

    private void HandleAvatarFound(string playerId, Texture2D avatarImage)
    {
        // Avatars can arrive before the stats for that player. They are cached here and applied
        // later by GetPlayerStats.
        if (!_friendStatsById.ContainsKey(playerId))
        {
            Log.Warning(LogGroups.Stats, $"Avatar found but playerID {playerId} does not exist in our list - caching");
            _avatarLookup[playerId] = avatarImage;
            return;
        }
        
        Log.Debug(LogGroups.Stats, "Avatar found - setting " + playerId + " avatar texture");
        var playerStats = _friendStatsById[playerId];
        playerStats.AvatarTexture = avatarImage;
        AvatarDownloaded.Dispatch(playerStats);
        
        if (playerId == _saveManager.GetAnalyticsUserId())
        {
            cachedPlayerAvatar = avatarImage;
        }
    }
    
    /// <summary>
    /// Builds comparisons of the current run against every other friend's stats. The list is empty
    /// when the current player has no downloaded stats.
    /// </summary>
    private List<IStatComparisonResult> GetFriendStatComparisons(RunAggregateData currentRunData)
    {
        var stats = new List<IStatComparisonResult>();
        if (_friendStatsById != null && _friendStatsById.Count > 0)
        {
            var playerStats = _friendStatsById.GetValueOrDefault(_saveManager.GetAnalyticsUserId());
            if (playerStats != null)
            {
                foreach (var stat in _friendStatsById.Values)
                {
                    // The target for the comparison is the currentRun, so filter it out of any comparisons
                    if (stat.PlayerId != currentRunData.GetAnalyticsPlayerId())
                    {
                        stats.AddRange(stat.GetPlayerStatComparisons(playerStats, currentRunData));
                    }
                }
            }
        }

        return stats;
    }
}
