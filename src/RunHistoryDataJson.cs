/*
 * Keeps a user's run history as one JSON file, holding at most 50 entries that each store a run's
 * id, score, save date, full flag, star flag and the run serialized to JSON. InitUserAsync loads
 * the file into this object, and the loaded entry list is what AddRun, the page query and the
 * full-run lookup read and change. AddRun reuses the entry with the same run id, or else adds one
 * or recycles the oldest unstarred entry. It then has StartSaving snapshot the whole object and
 * queue a background write. A null entry list means no user data, and adding and saving then do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using static LansaLix.Platform;
using UnityEngine;
using Log = LansaLix.Logging.Log;

[Serializable]
public sealed class RunHistoryDataJson : IRunHistoryData
{
    /// <summary>
    /// Once the list reaches this size, CreateOrRecycleEntry recycles an unstarred entry instead of
    /// growing the list.
    /// </summary>
    public const int MaxNumEntries = 50;

    public const string SaveFileName = "RunHistory.json";

    public const int Version = 1;
    
	[Serializable]
    public sealed class RunEntry
    {
        public bool starred;

        public string runId;
        public int score;
        public string saveDate;
        public bool isFull;
        public string runDataJson;

        public void SetRun(RunAggregateData runData)
        {
            runId = runData.GetID();
            score = runData.GetScore();
            saveDate = runData.GetSaveDateString();
            isFull = runData.IsFull();
            runDataJson = JsonUtility.ToJson(runData);
        }

        /// <summary>
        /// Each call creates a new ScriptableObject and fills it from runDataJson, so callers never
        /// share one instance.
        /// </summary>
        public RunAggregateData GetRun()
        {
            RunAggregateData runData = ScriptableObject.CreateInstance<RunAggregateData>();
            JsonUtility.FromJsonOverwrite(runDataJson, runData);
            return runData;
        }
    }

    #region SerializedFields

    [SerializeField]
    private int _version;

    [SerializeField]
    private string _userId;

    /// <summary>
    /// Null means no loaded user (HasData is false). An empty list means a user with no runs yet.
    /// </summary>
    [SerializeField]
    private List<RunEntry> _runEntries;

    #endregion

    public bool HasData()
    {
        return _runEntries != null;
    }

    public string GetUserId()
    {
        return _userId;
    }

    /// <summary>
    /// Always reports migration as done, so StartMigration has nothing to start.
    /// </summary>
    public RunHistoryMigrationHelper.MigrationState GetMigrationState()
    {
        return RunHistoryMigrationHelper.MigrationState.MigrationDone;
    }

    public void StartMigration(RunHistoryManager runHistoryManager)
    {
        // Not used
    }

    public void Backup()
    {
        // Not used
    }

    private string GetSaveFilePath()
    {
        return Path.Combine( SaveDir.GetRunHistoryDirectory(), SaveFileName);
    }

    /// <summary>
    /// When the file exists, its user id is replaced if it differs from userId, and a missing list
    /// becomes empty. When there is no file, the history starts empty. If anything throws, the list
    /// is left null, so the store reports no data.
    /// </summary>
    public async Task InitUserAsync(string userId)
    {
        try
        {
            string path = GetSaveFilePath();            
            if (await SaveDataIO.FileExists(path))
            {
                string json = await SaveDataIO.ReadAllText(path);
                // FromJsonOverwrite only sets the fields present in the JSON, and the other fields
                // keep their current values.
                JsonUtility.FromJsonOverwrite(json, this);
                if (_userId != userId )
                {
                    Log.Error(LogGroups.RunHistory, $"User ID loaded from json is {_userId}, expected user ID {userId}.  Setting User ID to {userId}");
                    _userId = userId;
                }
                if (_runEntries == null)
                {
                    Log.Error(LogGroups.RunHistory, $"Run entries loaded as null");
                    _runEntries = new List<RunEntry>();
                }
                _version = Version;
            }
            else
            {
                Init(userId, new List<RunEntry>());
            }
        }
        catch (Exception ex)
        {
            Init(userId, null);
            SaveManager.LogFileIOError(ex);
        }
    }
    
    public void SetToNoUser()
    {
        Init( string.Empty, null );
    }

    private void Init(string userId, List<RunEntry> runEntries)
    {
        _version = Version;
        _userId = userId;
        _runEntries = runEntries;
    }

    /// <summary>
    /// Returns true on every path, including when nothing is stored: when there is no data, when
    /// the run is partial and a full entry for it already exists, or when all slots are starred. A
    /// full run overwrites an entry of either kind. A partial run overwrites only a partial one.
    /// </summary>
    public bool AddRun(RunAggregateData runData)
    {
        if (!HasData())
        {
            return true;
        }

        RunEntry refRunEntry = FindRun(runData.GetID());

        if (runData.IsFull() == false && refRunEntry != null && refRunEntry.isFull == true)
        {
            // Already exists as a full entry; don't overwrite
            return true;
        }

        if (refRunEntry == null)
        {
            refRunEntry = CreateOrRecycleEntry();
        }        

        if (refRunEntry == null)
        {
            Log.Warning(LogGroups.RunHistory, $"Didn't add run {runData.GetID()} to run history because all the slots are starred.");
            return true;
        }

        refRunEntry.SetRun(runData);

        StartSaving();

        return true;        
    }

    /// <summary>
    /// Sorts a copy by saveDate (string comparison) or by score, ascending unless Desc, and any
    /// other field compares as equal. It then reads one 1-based page. Example: with 23 entries and
    /// 10 per page, there are 2 + min(3, 1) = 3 pages, and page 3 reads indices 20 to 22.
    /// </summary>
    public RunAggregateDatas GetGameRunsLocal(string altUserId, int page, int numPerPage,
        HadesNetworkCaller.SortFieldName sortFieldName, HadesNetworkCaller.SortDirection sortDirection)
    {
        // Copy list to sort it because the way JsonUtility is implemented the copied list is just a reference
        List<RunEntry> sortedRuns = new List<RunEntry>(_runEntries);
        
        sortedRuns.Sort((RunEntry entryA, RunEntry entryB) => {          
            int sortOrder = 0;
            if (sortFieldName == HadesNetworkCaller.SortFieldName.SaveDate)
            {
                sortOrder = entryA.saveDate.CompareTo(entryB.saveDate);
            }
            else if (sortFieldName == HadesNetworkCaller.SortFieldName.Score)
            {
                sortOrder = entryA.score.CompareTo(entryB.score);
            }
            if (sortDirection == HadesNetworkCaller.SortDirection.Desc)
            {
                sortOrder *= -1;
            }
            return sortOrder;
        });

        List<string> runsJson = new List<string>();
        List<RunAggregateData> runs = new List<RunAggregateData>();
        
        for (var i = (page-1)*numPerPage; i < sortedRuns.Count && runs.Count < numPerPage; ++i)
        {
            runsJson.Add(sortedRuns[i].runDataJson);
            runs.Add(sortedRuns[i].GetRun());
        }
        
        // This is Count divided by numPerPage, rounded up. Zero entries give zero pages.
        var numPages = sortedRuns.Count / numPerPage + Math.Min(sortedRuns.Count % numPerPage, 1);
        
        RunAggregateDatas retval = new RunAggregateDatas(runsJson.ToArray(), numPages, page);
        retval.SetRuns(runs.ToArray());
        return retval;
    }

    public RunAggregateData GetFullRunLocal(string runId)
    {
        RunEntry entry = FindRun(runId);
        
        return entry?.GetRun();
    }

    /// <summary>
    /// Returns the first entry with a matching id, skipping null entries, or null when none match.
    /// </summary>
    private RunEntry FindRun(string runId)
    {
        foreach (RunEntry entry in _runEntries)
        {
            if (entry?.runId == runId)
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Below the cap, it appends a new entry. At the cap, it picks the unstarred entry with the
    /// smallest saveDate string, and on equal dates the later entry wins. If every entry is
    /// starred, the null seed comes back.
    /// </summary>
    private RunEntry CreateOrRecycleEntry()
    {
        if (_runEntries.Count < MaxNumEntries)
        {
            RunEntry newEntry = new RunEntry();
            _runEntries.Add(newEntry);
            return newEntry;
        }
        
        // Return last oldest run that isn't starred
        return _runEntries.Where(r => r.starred == false).Aggregate(null, (RunEntry runOldest, RunEntry runNext) =>
        { 
            if (runOldest != null && runOldest.saveDate.CompareTo(runNext.saveDate) < 0)
            {
                return runOldest;
            }

            return runNext;
        });
    }

    /// <summary>
    /// The JSON is taken now, so later changes don't alter this write. File errors are only logged.
    /// </summary>
    private void StartSaving()
    {
        if (!HasData())
        {
            return;
        }

        Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartSaving: No player is signed in");

        string dataAsJson = JsonUtility.ToJson(this);

        SaveDataFileTaskBase.RestrictId restrict = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.RunHistory, null, SaveDataFileTaskBase.FileOp.Save);
        
        LoadingScreen.AddTask(new SaveDataFileTask((SaveDataFileTaskBase loadingTask) => SaveAsync(loadingTask, dataAsJson),
                LoadingScreen.DisplayStyle.Background, "RunHistoryJson", AppManager.PlatformServices.GetPlayerUniquePlatformID(), restrict, true,
                (Exception ex) => { SaveManager.LogFileIOError(ex); }));
    }

    /// <summary>
    /// Skips the write when the task reports no valid user or when RestrictFrequencyOfSaves returns
    /// true.
    /// </summary>
    private async Task SaveAsync(SaveDataFileTaskBase loadingTask, string dataAsJson)
    {
        if (loadingTask.IsValidUser(true, true) == false)
        {
            return;
        }

        if (await loadingTask?.RestrictFrequencyOfSaves())
        {
            return;
        }
        
        await SaveDataIO.WriteAllTextWithBackup( GetSaveFilePath(), dataAsJson);
    }
}
