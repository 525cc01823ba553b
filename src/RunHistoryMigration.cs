using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;
using RunHistory;

/// <summary>Migrates all existing on-server game run data over time.</summary>
public class RunHistoryMigrationHelper
{
    /// <summary>Determines the kind of migration logic that should be performed.</summary>
    public enum MigrationState
    {
        None,

        /// <summary>Clear saved run data. And download the list of runs that we're migrating.</summary>
        DbCreated,

        /// <summary>Download minimal summaries of all the runs we're migrating. This detail level is for showing
        /// them in the run history menu.</summary>
        HaveRunList,

        /// <summary>Download the full summaries of all the runs we're migrating. This detail level is for use in game
        /// and for the post-run recap screen.</summary>
        HaveAllMinimal,

        /// <summary>Tell the server that we've finished downloading all those runs.</summary>
        HaveAllFull,

        /// <summary>As far as we're concerned, the migration has finished.</summary>
        MigrationDone,
    }

    RunHistoryManager _runHistoryManager;
    MainDb _mainDb;
    CoroutineController _coroutine;

    /// <summary>
    /// No use of this value appears in this file; it is public so other code can compare against
    /// it.
    /// </summary>
    public const int MigrationVersion = 1;

    /// <summary>
    /// Retry waits start at 3 seconds and double after each network failure: 3, 6, 12, 24 and so
    /// on, with no upper limit.
    /// </summary>
    const float DelayBeforeNetworkRetry = 3f;
    const float NetworkRetryBackoffFactor = 2f;
    const float DelayBeforeBegin = 60f;
    const float DelayBetweenDownloadingPages = 30f;
    const float DelayBetweenDownloadingRuns = 30f;

    /// <summary>A generic delegate used in DoNetworkRequest. If the request succeeds, onSuccess should be invoked.
    /// If it fails, onFailure should be invoked with the relevant ErrorInformation.
    /// ErrorInformation is available via RunHistory.LastError.lastError as well.</summary>
    public delegate void NetworkRequestDelegate(System.Action onSuccess,
        System.Action<NetworkErrorInformation, ErrorCode> onFailure);

    public RunHistoryMigrationHelper(RunHistoryManager runHistoryManager, MainDb mainDb)
    {
        _runHistoryManager = runHistoryManager;
        _mainDb = mainDb;
    }

    public void Start()
    {
        // Stopping first means only one migration coroutine runs at a time. Calling Start again
        // restarts from whatever state has been saved.
        Stop();
        // Without a local database there is nowhere to store runs, so nothing is started.
        if (!_mainDb.HasDatabase())
            return;
        _coroutine = _runHistoryManager.StartCoroutineController(MigrationCoroutine());
    }

    public void Stop()
    {
        _coroutine?.Stop();
        _coroutine = null;
    }

    string GetUserId()
    {
        return _mainDb.GetUserDbEntry().userId;
    }

    IEnumerator MigrationCoroutine()
    {
        Log.Verbose(LogGroups.RunHistory,
            $"Run history migration: Begin for user {GetUserId()}");

        // Especially on clients that don't have migration state saved (e.g. just updated to the run history release),
        // they might launch the game just to quit. To avoid generating a burst of backend requests from everyone
        // launching and quitting the game in quick succession at that point, we'll wait a bit before doing anything.
        yield return new UnityEngine.WaitForSeconds(DelayBeforeBegin);

        // Always start with Phase 0:
        // - If we didn't have our local DB when the client launched, we haven't started this yet, so do it now.
        if (_runHistoryManager.GetMigrationState() == MigrationState.DbCreated)
        {
            // Each phase re-reads the saved state. A relaunch therefore resumes at the first
            // unfinished phase. A phase that succeeds advances the state, so the next check runs
            // in the same pass.
            yield return DownloadRunList();
        }

        // Perform phases 1-3 unconditionally, in procession. Each earlier phase is required by the later phases.
        // - Phase 1: Get minimal details about all runs.
        if (_runHistoryManager.GetMigrationState() == MigrationState.HaveRunList)
        {
            yield return DownloadMinimalRunSummaries();
        }

        // - Phase 2: Get full details about all runs.
        if (_runHistoryManager.GetMigrationState() == MigrationState.HaveAllMinimal)
        {
            yield return DownloadFullRunSummaries();
        }

        // - Phase 3: Tell the server we're done with all that.
        if (_runHistoryManager.GetMigrationState() == MigrationState.HaveAllFull)
        {
            yield return TellServerDone();
        }
    }

    IEnumerator DownloadRunList()
    {
        Log.Verbose(LogGroups.RunHistory,
            "Run history migration: DownloadRunList");
        bool stepSuccess = false;
        yield return DoNetworkRequest((onSuccess, onFailure) =>
        {
            // This is captured synchronously because the callbacks arrive later, when this
            // controller is no longer the current one. The IsRunning checks drop any result that
            // comes in after Stop.
            CoroutineController coroutine = CoroutineController.CurrentExecuting;
            HadesNetworkCaller.GetGameRunIdsToSync(GetUserId(), (runsList) =>
            {
                if (!coroutine.IsRunning())
                    return;
                Log.Verbose(LogGroups.RunHistory,
                    "Run history migration: DownloadRunList success");
                // The run list is written before the state advances. If the client dies between
                // the two writes, the state is still DbCreated and the list is downloaded again.
                if (!SetRunsToMigrate(runsList))
                {
                    // This is not a network error code, so DoNetworkRequest stops retrying.
                    // stepSuccess stays false, which leads to the abort below.
                    onFailure.Invoke(default(NetworkErrorInformation), ErrorCode.FailedToWriteToDatabase);
                    return; // local failure, do not retry
                }
                _mainDb.GetUserDbEntry().migrationState = MigrationState.HaveRunList;
                if (!WriteUserDbEntry())
                {
                    onFailure.Invoke(default(NetworkErrorInformation), ErrorCode.FailedToWriteToDatabase);
                    return; // local failure, do not retry
                }
                stepSuccess = true;
                onSuccess.Invoke();
            }, (error) =>
            {
                if (!coroutine.IsRunning())
                    return;
                Log.Verbose(LogGroups.RunHistory,
                    "Run history migration: DownloadRunList failure");
                onFailure.Invoke(error, ErrorCode.FailedToDownloadData);
            }, suppressGlobalErrorResponse: true);
        });
        // stepSuccess is the only sign that the callbacks finished the whole step, since
        // DoNetworkRequest also ends on non-network failures.
        if (!stepSuccess)
            yield return AbortMigration();
    }

    IEnumerator DownloadMinimalRunSummaries()
    {
        Log.Verbose(LogGroups.RunHistory,
            "Run history migration: DownloadMinimalRunSummaries");
        HashSet<string> runsToMigrate = GetRunsToMigrate();
        if (runsToMigrate == null)
            yield return AbortMigration();

        // curPage is 0-based while the request is 1-based. numPages is 1 until the first response
        // reports the real page count.
        int curPage = 0;
        int numPages = 1;
        while (true)
        {
            HashSet<string> runsLocal = RunMinDbEntry.GetAtLeastMinimalRunSummaryIds(
                _mainDb.GetDatabaseUri(), GetUserId());
            if (runsLocal == null)
                yield return AbortMigration();
            // Completion is judged only from what the local database holds, not from which pages
            // were fetched. An empty list to migrate counts as done at once.
            if (runsLocal.IsSupersetOf(runsToMigrate))
            {
                Log.Verbose(LogGroups.RunHistory,
                    "Run history migration: DownloadMinimalRunSummaries success");
                _mainDb.GetUserDbEntry().migrationState = MigrationState.HaveAllMinimal;
                if (!WriteUserDbEntry())
                    yield return AbortMigration();
                yield break; // success
            }

            yield return DoNetworkRequest((onSuccess, onFailure) =>
            {
                Log.Verbose(LogGroups.RunHistory,
                    $"Run history migration: DownloadMinimalRunSummaries page {curPage+1}/{numPages}");
                CoroutineController coroutine = CoroutineController.CurrentExecuting;

                // Pages hold 15 runs and are sorted by ascending save date.
                _runHistoryManager.GetGameRuns(GetUserId(), curPage + 1, 15,
                    HadesNetworkCaller.SortFieldName.SaveDate, HadesNetworkCaller.SortDirection.Asc, (runs) =>
                {
                    if (!coroutine.IsRunning())
                        return;
                    Log.Verbose(LogGroups.RunHistory,
                        $"Run history migration: DownloadMinimalRunSummaries page {curPage + 1} success");
                    // The page count comes from each response, so it can change while the loop
                    // runs.
                    numPages = runs.GetTotalPageCount();
                    onSuccess.Invoke();
                }, (error) =>
                {
                    if (!coroutine.IsRunning())
                        return;
                    Log.Verbose(LogGroups.RunHistory,
                        $"Run history migration: DownloadMinimalRunSummaries page {curPage + 1} failure");
                    onFailure.Invoke(error, ErrorCode.FailedToDownloadData);
                }, runAsync: true, forMigration: true);
            });

            yield return new WaitForSeconds(DelayBetweenDownloadingPages);
            // The loop cycles through the pages until every listed run is local. With 3 pages the
            // order is 0, 1, 2, 0, and so on.
            if (++curPage >= numPages)
                curPage = 0;
        }
    }

    IEnumerator DownloadFullRunSummaries()
    {
        Log.Verbose(LogGroups.RunHistory,
            "Run history migration: DownloadFullRunSummaries");
        HashSet<string> runsToMigrate = GetRunsToMigrate();
        if (runsToMigrate == null)
            yield return AbortMigration();

        // This is captured before the set shrinks so progress can be logged. With 10 runs and 7
        // remaining, the log shows run 4/10.
        int numRunsToMigrate = runsToMigrate.Count;
        while (true)
        {
            HashSet<string> runsLocal = RunMinDbEntry.GetFullRunSummaryIds(
                _mainDb.GetDatabaseUri(), GetUserId());
            if (runsLocal == null)
                yield return AbortMigration();
            // This removes runs already held in full from the in-memory set only. The saved list
            // is left unchanged.
            runsToMigrate.ExceptWith(runsLocal);
            if (runsToMigrate.Count == 0)
            {
                Log.Verbose(LogGroups.RunHistory,
                    "Run history migration: DownloadFullRunSummaries success");
                _mainDb.GetUserDbEntry().migrationState = MigrationState.HaveAllFull;
                if (!WriteUserDbEntry())
                    yield return AbortMigration();
                yield break;
            }

            // The run taken is the first one the set enumerates, not the oldest. If its download
            // fails with a non-network error, the next pass can pick the same run again after the
            // delay.
            HashSet<string>.Enumerator runEnumerator = runsToMigrate.GetEnumerator();
            runEnumerator.MoveNext();
            string runId = runEnumerator.Current;
            yield return DoNetworkRequest((onSuccess, onFailure) =>
            {
                CoroutineController coroutine = CoroutineController.CurrentExecuting;
                int curRunIndex = numRunsToMigrate - runsToMigrate.Count + 1;
                Log.Verbose(LogGroups.RunHistory,
                    $"Run history migration: DownloadFullRunSummaries run {runId} {curRunIndex}/{numRunsToMigrate}");
                _runHistoryManager.GetGameRun(GetUserId(), runId, (runData) =>
                {
                    if (!coroutine.IsRunning())
                        return;
                    Log.Verbose(LogGroups.RunHistory,
                        "Run history migration: DownloadFullRunSummaries run " + runId + " success");
                    onSuccess.Invoke();
                }, (error) =>
                {
                    if (!coroutine.IsRunning())
                        return;
                    Log.Verbose(LogGroups.RunHistory,
                        "Run history migration: DownloadFullRunSummaries run " + runId + " failure");
                    onFailure.Invoke(error, ErrorCode.FailedToDownloadData);
                }, runAsync: true, forMigration: true);
            });

            // The pause after each run, whatever its result, spreads requests out over time.
            yield return new WaitForSeconds(DelayBetweenDownloadingRuns);
        }
    }

    IEnumerator TellServerDone()
    {
        Log.Verbose(LogGroups.RunHistory,
            "Run history migration: TellServerDone");
        bool stepSuccess = false;
        yield return DoNetworkRequest((onSuccess, onFailure) =>
        {
            CoroutineController coroutine = CoroutineController.CurrentExecuting;
            // The local state becomes MigrationDone only after the server has accepted the
            // request.
            HadesNetworkCaller.SetGameRunSyncComplete(GetUserId(), (data) =>
            {
                if (!coroutine.IsRunning())
                    return;
                Log.Verbose(LogGroups.RunHistory,
                    "Run history migration: TellServerDone success");
                _mainDb.GetUserDbEntry().migrationState = MigrationState.MigrationDone;
                if (!WriteUserDbEntry())
                {
                    onFailure.Invoke(default(NetworkErrorInformation), ErrorCode.FailedToWriteToDatabase);
                    return; // local failure, do not retry
                }
                stepSuccess = true;
                onSuccess.Invoke();
            }, (error) =>
            {
                if (!coroutine.IsRunning())
                    return;
                Log.Verbose(LogGroups.RunHistory,
                    "Run history migration: TellServerDone failure");
                onFailure.Invoke(error, ErrorCode.FailedToUploadData);
            }, suppressGlobalErrorResponse: true);
        });
        if (!stepSuccess)
            yield return AbortMigration();
    }

    /// <summary>
    /// The request is repeated only while it fails with a network error. Success, server-side
    /// errors and local write errors all end the loop, so callers must track success themselves.
    /// </summary>
    IEnumerator DoNetworkRequest(NetworkRequestDelegate networkRequest)
    {
        float retryWaitTime = DelayBeforeNetworkRetry;
        while (true)
        {
            bool requestDone = false;
            bool success = false;
            bool networkSuccess = false;
            networkRequest(() => // onSuccess
            {
                requestDone = true;
                success = true;
                networkSuccess = true;
            }, (_, errorCode) => // onFailure
            {
                requestDone = true;
                success = false;
                // For a non-network error, networkSuccess is true so the loop stops without
                // retrying.
                networkSuccess = !errorCode.IsNetworkError();
            });
            yield return new UnityEngine.WaitUntil(() => requestDone);
            if (success || networkSuccess)
                break;
            yield return new WaitForSeconds(retryWaitTime);
            retryWaitTime *= NetworkRetryBackoffFactor;
        }
    }

    /// <summary>
    /// Stop ends the coroutine controller that runs the migration. The saved state is kept, so the
    /// next Start resumes from it.
    /// </summary>
    IEnumerator AbortMigration()
    {
        Log.Warning(LogGroups.RunHistory,
            $"Run history migration: Quitting due to error ({RunHistory.LastError.lastError.loc})");
        Stop();
        yield break;
    }

    bool WriteUserDbEntry()
    {
        // SetDirty is called only after the write succeeds.
        if (!_mainDb.GetUserDbEntry().WriteToDb(_mainDb.GetDatabaseUri()))
            return false;
        _mainDb.SetDirty();
        return true;
    }

    HashSet<string> GetRunsToMigrate()
    {
        MigrationRunListDbEntry runListEntry = MigrationRunListDbEntry.ReadFromDb(
            _mainDb.GetDatabaseUri(), GetUserId());
        // The set is built from the stored entry and cached on that instance.
        return runListEntry?.runsToMigrate.RunIdsHashSet; // may return null if there's no migration entry
    }

    /// <returns>A value indicating whether the write to the database succeeded.</returns>
    bool SetRunsToMigrate(RunListData runsToMigrate)
    {
        MigrationRunListDbEntry entry = new MigrationRunListDbEntry(GetUserId(),
            AppManager.EnvironmentConfig.Environment, runsToMigrate);
        if (!entry.WriteToDb(_mainDb.GetDatabaseUri()))
            return false;
        _mainDb.SetDirty();
        return true;
    }
}

/// <summary>This class is just used for serializing a list of runs because Unity doesn't like serializing a
/// normal array as a root element.</summary>
[Serializable]
public sealed class RunListData
{
    /// <summary>
    /// This returns the live list, not a copy.
    /// </summary>
    public System.Collections.Generic.List<string> GetGameRunIds() { return gameRunIds; }

    [SerializeField]
    List<string> gameRunIds = new List<string>();

    [NonSerialized]
    HashSet<string> gameRunIdsHashSet;
    public HashSet<string> RunIdsHashSet
    {
        get {
            // The set is built once, on first access. It is not serialized, so it is rebuilt after
            // loading. Later changes to gameRunIds are not reflected in it.
            gameRunIdsHashSet = gameRunIdsHashSet ?? new HashSet<string>(gameRunIds);
            return gameRunIdsHashSet;
        }
    }
}
