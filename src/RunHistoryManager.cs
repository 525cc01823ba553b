/*
 * A Unity component that owns the current user's run history and answers run queries from it or
 * from the online service. When platform services arrive through DepInjector, Initialize
 * subscribes to player ID changes and queues a loading-screen task. That task creates the
 * run-history directory, gets an IRunHistoryData from the platform, initializes it and starts
 * migration. Until the task finishes, _runHistoryData is null, so HasData is false, adds are
 * refused and queries go to the network. Network results for the current user are stored locally
 * and then re-read, so callers receive the local copy.
 */
using System;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using LansaLix.Networking;
using static LansaLix.Platform;
using UnityEngine;
using Log = LansaLix.Logging.Log;

public sealed class RunHistoryManager : MonoBehaviour, IProvider, IClient
{
    public const string RunHistoryDir = "run-history";
    public const int GlobalVersion = 2;

    private IRunHistoryData _runHistoryData;

    /// <summary>
    /// Set once a backend finishes initializing. Nothing here clears it, so it stays true across
    /// later user changes.
    /// </summary>
    private bool _initialized;

    #region Dependency Injections

    private IPlatformServices _platformServices;
    private CheatScreen _cheatScreen;
    #endregion
   
    public bool HasData()
    {
        return _runHistoryData != null && _runHistoryData.HasData();
    }

    public string GetUserId()
    {
        return _runHistoryData?.GetUserId();
    }

    /// <summary>
    /// False when there is no backend, since GetMigrationState needs one.
    /// </summary>
    public bool IsMigrationDone()
    {
        return _runHistoryData != null && GetMigrationState() == RunHistoryMigrationHelper.MigrationState.MigrationDone;
    }

    public RunHistoryMigrationHelper.MigrationState GetMigrationState()
    {
        return _runHistoryData.GetMigrationState();
    }
    
    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());

        DepInjector.AddProvider(this);

        AppManager.LogManagerStartEnd(GetType());
    }

    /// <summary>
    /// Unregisters from DepInjector, the player ID event and the cheat screen.
    /// </summary>
    private void OnDestroy()
    {
        DepInjector.Remove<RunHistoryManager>(this);

        if (_platformServices != null)
        {
            UnRegisterPlatformListeners();
        }

        _cheatScreen?.RemoveCheats(nameof(RunHistoryManager));
    }

    /// <summary>
    /// Platform services trigger user initialization, and the cheat screen gets the delete cheat.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    {
        if (DepInjector.MapProvider(newProvider, ref _platformServices))
        {
            Initialize();
        }

        if (DepInjector.MapProvider(newProvider, ref _cheatScreen))
        {
            AddCheats();
        }
    }

    /// <summary>
    /// The listener is removed while the reference is still set, and then only platform services
    /// are unmapped.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider)
    {
        if (removeProvider == _platformServices)
        {
            UnRegisterPlatformListeners();
        }

        DepInjector.UnmapProvider(removeProvider, ref _platformServices);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    /// <summary>
    /// Removing before adding keeps a single subscription when Initialize runs again, as it does
    /// after local history is deleted.
    /// </summary>
    private void RegisterPlatformListeners()
    {
        if (_platformServices != null)
        {
            _platformServices.PlayerIDChanged -= HandleUserIdChanged;
            _platformServices.PlayerIDChanged += HandleUserIdChanged;

        }
    }

    private void UnRegisterPlatformListeners()
    {
        if (_platformServices != null)
        {
            _platformServices.PlayerIDChanged -= HandleUserIdChanged;
        }
    }
    
    /// <summary>
    /// The queued spinner task deletes the run-history directory and then calls Initialize, which
    /// creates a new backend and restarts migration.
    /// </summary>
    private void StartDeletingLocalRunHistory(Action doneCallback = null)
    {
        Log.Verbose(LogGroups.RunHistory, "Run history: Deleting local run history and restarting migration");

        Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save,
            "StartDeletingLocalRunHistory: No player is signed in");

        SaveDataFileTaskBase.RestrictId restrict = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Other, null,SaveDataFileTaskBase.FileOp.Other);
        
        LoadingScreen.AddTask(new SaveDataFileTask(loadingTask => DeleteLocalRunHistoryAsync(loadingTask),
                LoadingScreen.DisplayStyle.Spinner, "DeleteLocalRunHistory", AppManager.PlatformServices.GetPlayerUniquePlatformID(), restrict, 
                false, null, doneCallback));
    }

    private async Task DeleteLocalRunHistoryAsync( SaveDataFileTaskBase loadingTask)
    {
        if (loadingTask.IsValidUser(true, true)==false)
        {
            return;
        }
        
        await DeleteRunHistoryDirAsync();
        
        Initialize();
    }
    
    public void Initialize()
    {
        RegisterPlatformListeners();

        StartInitUser();
    }
    
    /// <summary>
    /// The current backend is dropped first, so HasData stays false until the queued task ends.
    /// With no signed-in player, nothing is queued and the manager stays without data. A null
    /// platform ID becomes an empty string.
    /// </summary>
    private void StartInitUser()
    {
        SetToNoUser();

        if(  _platformServices.HasPlayerID())
        {
            string userId = _platformServices.GetPlayerUniquePlatformID() ?? string.Empty;
            
            SaveDataFileTaskBase.RestrictId restrict = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Other, null, SaveDataFileTaskBase.FileOp.Other);
            
            LoadingScreen.AddTask(new SaveDataFileTask(loadingTask => InitUserAsync(loadingTask, userId),
                    LoadingScreen.DisplayStyle.Spinner, "RunHistoryInitUser", AppManager.PlatformServices.GetPlayerUniquePlatformID(), restrict, false,
                    (Exception ex) => { SaveManager.LogFileIOError(ex); }));
        }
    }
    
    /// <summary>
    /// The directory must exist before the backend's InitUserAsync, and _initialized is set only
    /// after migration has started.
    /// </summary>
    private async Task InitUserAsync(SaveDataFileTaskBase loadingTask, string userId)
    {
        if (loadingTask.IsValidUser(true,true)==false)
        {
            return;
        }

        await CreateRunHistoryDirAsync();
        
        _runHistoryData = AppManager.PlatformServices.CreateEmptyRunHistory();
        await _runHistoryData.InitUserAsync(userId);
        _runHistoryData.StartMigration(this);
        
        _initialized = true;
    }
    
    private void SetToNoUser()
    {
        _runHistoryData?.SetToNoUser();

        _runHistoryData = null;
    }
    
    /// <summary>
    /// Matches the stored user ID, or the platform's alternate ID when that ID is non-empty.
    /// </summary>
    private bool IsCurrentUser(string userId)
    {
        if (userId == GetUserId())
        {
            return true;
        }
        
        // Steam can "log in" with their ID or Profile ID, so doing the call even if the IDs don't match
        string altUserId = AppManager.PlatformServices.GetAlternatePlayerUniquePlatformID();
        if (!string.IsNullOrEmpty(altUserId) && altUserId == userId)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Re-initializes when nothing is loaded or the signed-in player no longer matches the stored
    /// user.
    /// </summary>
    private void HandleUserIdChanged()
    {
        if (!HasData() || AppManager.PlatformServices.GetPlayerUniquePlatformID() != GetUserId())
        {
            StartInitUser();
        }
    }
    
    public void AddRuns(RunAggregateDatas runs, bool forceAdd)
    {
        foreach (RunAggregateData runData in runs.GetRuns())
        {
            AddRun(runData, forceAdd);
        }
    }

    /// <summary>
    /// Returns false only when no data is loaded. A run for another analytics player is skipped but
    /// reported as true, and so is a run with a score of 0 or less unless forceAdd is set. Example:
    /// a score-0 run from the network, added with forceAdd true, is stored.
    /// </summary>
    public bool AddRun(RunAggregateData run, bool forceAdd = false)
    {
        if (!HasData())
        {
            return false;
        }

        if (run.GetAnalyticsPlayerId() != GetUserId())
        {
            return true;
        }

        if (!forceAdd && run.GetScore() <= 0)
        {
            return true;
        }

        return _runHistoryData.AddRun(run);
    }
    
    /// <summary>
    /// Serves the page locally, one frame later, when data is loaded and migration has reached
    /// HaveAllMinimal. Otherwise it fetches online, stores every run with forceAdd, and re-reads
    /// the page locally. The result then has the larger of the two page counts and the online
    /// current page.
    /// </summary>
    public void GetGameRuns(string userId, int page, int numPerPage, HadesNetworkCaller.SortFieldName sortFieldName = HadesNetworkCaller.SortFieldName.SaveDate, 
        HadesNetworkCaller.SortDirection sortDirection = HadesNetworkCaller.SortDirection.Desc, 
        Action<RunAggregateDatas> onSuccess = null, Action<NetworkErrorInformation> onFailure = null, bool runAsync = false, bool forMigration = false )
    {
        if (HasData() && GetMigrationState() >= RunHistoryMigrationHelper.MigrationState.HaveAllMinimal)
        {
            DelayForFrames.Start(1, ()=>
            {
                GetGameRunsLocal(userId, page, numPerPage, sortFieldName, sortDirection, onSuccess, onFailure);
            });
        }
        else
        {
            HadesNetworkCaller.GetGameRuns(userId, page, numPerPage, sortFieldName, sortDirection,
                (RunAggregateDatas runDatas) =>
                {
                    AddRuns(runDatas, true); // Add all of the runs we got - doesn't duplicate runs because this just overwrites the online data. Also adds any missing ones to run history
                    GetGameRunsLocal(userId, page, numPerPage, sortFieldName, sortDirection, (RunAggregateDatas runDatasLocal) => {
                        
                        // The score information from the online get only has minimal fields
                        // so we create new entries to merge the two; this allows Recap to display
                        // information about in progress game runs that aren't in the online data
                        RunAggregateDatas runDatasMerged = new RunAggregateDatas(runDatasLocal.GetRunsAsStrings(), Math.Max(runDatas.GetTotalPageCount(), runDatasLocal.GetTotalPageCount()), runDatas.GetCurrentPage());
                        runDatasMerged.SetRuns(runDatasLocal.GetRuns());
                        
                        onSuccess?.Invoke(runDatasMerged);
                    }, onFailure);
                }, 
                (NetworkErrorInformation error) =>
                {
                    onFailure?.Invoke(error);
                }, runAsync, forMigration);
        }
    }

    private void GetGameRunsLocal(string userId, int page, int numPerPage, HadesNetworkCaller.SortFieldName sortFieldName,
        HadesNetworkCaller.SortDirection sortDirection, Action<RunAggregateDatas> onSuccess, Action<NetworkErrorInformation> onFailure)
    {
        // Requires the exact stored user ID, and the alternate ID is only passed on to the
        // backend.
        if (!HasData() || userId != GetUserId())
        {
            onFailure?.Invoke(new NetworkErrorInformation());
            return;
        }

        string altUserId = AppManager.PlatformServices.GetAlternatePlayerUniquePlatformID();

        RunAggregateDatas retval = _runHistoryData.GetGameRunsLocal(altUserId, page, numPerPage, sortFieldName, sortDirection);
        if (retval == null)
        {
            onFailure?.Invoke(new NetworkErrorInformation());
        }
        else
        {
            onSuccess?.Invoke(retval);
        }
    }

    /// <summary>
    /// First probes local history. The success callback of that GetFullRunLocal runs inside the
    /// call, so the flags are set before the check below. Battle-mode runs are always fetched
    /// online, and unranked ones as background requests.
    /// </summary>
    public void GetGameRun(string userId, string runId, Action<RunAggregateData> onSuccess = null, 
        Action< NetworkErrorInformation> onFailure = null, bool runAsync = false, bool forMigration = false)
    {
        bool hasRunLocal = false;
        bool isHellRush = false;
        bool isRanked = false;
        
        if (IsCurrentUser(userId))
        {            
            GetFullRunLocal(userId, runId, (RunAggregateData runData) => {
                hasRunLocal = true;
                isHellRush = runData.IsBattleMode();
                isRanked = runData.GetBattleModeRank() > 0;
            }, null);
        }

        if (IsCurrentUser(userId) && (IsMigrationDone() || hasRunLocal) && !isHellRush)
        {
            DelayForFrames.Start(1, ()=>
            {
                GetFullRunLocal(userId, runId, onSuccess, onFailure);
            });
        }
        else
        {
            bool isBackgroundRequest = isHellRush && !isRanked;
            
            HadesNetworkCaller.GetGameRun(userId, runId, (RunAggregateData runData) =>
                {
                    // Only an exact match of the stored user ID stores the run. A request made
                    // with the alternate ID gets the network result without storing it.
                    if (userId == GetUserId())
                    {
                        AddRun(runData, true); // Add run to local run history
                        GetFullRunLocal(userId, runId, onSuccess, onFailure);
                    }
                    else
                    {
                        // Don't add run from another user to the local run history
                        onSuccess?.Invoke(runData);
                    }
                },
                (NetworkErrorInformation error) =>
                {
                    onFailure?.Invoke(error);
                }, runAsync, forMigration, isBackgroundRequest);
        }
    }

    /// <summary>
    /// Accepts the stored or the alternate user ID. It fails with an empty NetworkErrorInformation
    /// when nothing is loaded or the backend has no full run.
    /// </summary>
    private void GetFullRunLocal(string userId, string runId, Action<RunAggregateData> onSuccess, Action<NetworkErrorInformation> onFailure)
    {
        if (!HasData() || !IsCurrentUser(userId))
        {
            onFailure?.Invoke(new NetworkErrorInformation());
            return;
        }

        RunAggregateData retval = _runHistoryData.GetFullRunLocal(runId);
        if (retval == null)
        {
            onFailure?.Invoke(new NetworkErrorInformation());
        }
        else
        {
            // Local names aren't reliable, meaning doing local changes to local name, like appending " (you)",
            // isn't reliable. This isn't very obvious so as a work around, we set the name to current known name
            // in cases where the request is for local user.
            if (AppManager.PlatformServices.GetAlternatePlayerUniquePlatformID() == userId)
            {
                retval.SetPlayerFriendlyName(AppManager.PlatformServices.GetPlayerDisplayName());
            }

            onSuccess?.Invoke(retval);
        }
    }
    
    public static async Task CreateRunHistoryDirAsync()
    {
        if (!await SaveDataIO.DirectoryExists(SaveDir.GetRunHistoryDirectory()))
        {
            await SaveDataIO.DirectoryCreate(SaveDir.GetRunHistoryDirectory());
        }
    }

    /// <summary>
    /// Deletes the run-history directory recursively, including everything the backends keep inside
    /// it.
    /// </summary>
    public static async Task DeleteRunHistoryDirAsync()
    {
        if (await SaveDataIO.DirectoryExists(SaveDir.GetRunHistoryDirectory()))
        {
            await SaveDataIO.DirectoryDelete(SaveDir.GetRunHistoryDirectory(), true);
        }
    }

    /// <summary>
    /// Runs only after initialization and while a player is signed in, and skips a null backend.
    /// </summary>
    public void Backup()
    {
        if (_initialized && _platformServices.HasPlayerID())
        {
            _runHistoryData?.Backup();
        }
    }
    
    #region Cheats
    
    /// <summary>
    /// The cheat does nothing until a backend has been initialized at least once.
    /// </summary>
    private void AddCheats()
    {
        _cheatScreen.AddCheat("Delete Local Run History", nameof(RunHistoryManager),
            () =>
            {
                if (_initialized)
                {
                    StartDeletingLocalRunHistory();
                }
            }, false);
    }
    #endregion
}
