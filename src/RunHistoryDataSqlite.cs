/*
 * Keeps run history in SQLite. A main database holds a minimal entry per run and a global entry
 * naming the current data database. Numbered data databases hold the full runs. Each minimal entry
 * records which data database has the run's full copy, so lookups go from the main database to the
 * map of opened data databases. Migration state is read from the main database, and a migration
 * helper runs only while that state is not done.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using RunHistory;
using LansaLix;
using LansaLix.Logging;
using static LansaLix.Platform;
using Log = LansaLix.Logging.Log;

public sealed class RunHistoryDataSqlite : IRunHistoryData
{
    public const string MainDbFileName = "runHistory.db";
    /// <summary>
    /// {0:D2} pads the index to two digits, so index 3 gives runHistoryData03.db.
    /// </summary>
    public const string DataDbFileNameFormat = "runHistoryData{0:D2}.db";
    public const string BackupDir = "backup";
    public const string BackupFileExt = ".backup";
    public const int SchemaVersion = 1;
    public const int MaxNumFullRunsPerDb = 50;
    
    private MainDb _mainDb;
    /// <summary>
    /// Keyed by the file names stored in the main database's run entries.
    /// </summary>
    private Dictionary<string, DataDb> _dataDbs;
    private DataDb _curDataDb;
    private RunHistoryMigrationHelper _migrationHelper;
    
    public bool HasData()
    {
        return HasMainDatabase() && HasDataDatabase();
    }

    private bool HasMainDatabase()
    {
        return _mainDb != null && _mainDb.HasDatabase();
    }
    
    private bool HasDataDatabase()
    {
        return _curDataDb != null && _curDataDb.HasDatabase();
    }

    public string GetUserId()
    {
        return _mainDb.GetUserId();
    }
    
    private bool IsMigrationDone()
    {
        return GetMigrationState() == RunHistoryMigrationHelper.MigrationState.MigrationDone;
    }

    public RunHistoryMigrationHelper.MigrationState GetMigrationState()
    {
        return _mainDb.GetMigrationState();
    }
    
    /// <summary>
    /// The main database must be open before the data database names and the global entry can be
    /// read. When the global entry names no opened database, a new one becomes current. Any earlier
    /// migration helper is stopped and dropped, and StartMigration creates the next one.
    /// </summary>
    public async Task InitUserAsync(string userId)
    {
        // Create directory for backups
        await CreateBackupDirAsync();
        
     	// Main database
        _mainDb = new MainDb(MainDbFileName);
        _mainDb.Initialize();

        // Open list of match databases in main database
        _dataDbs = new Dictionary<string, DataDb>();
        _curDataDb = null;
        var dataDbFileNames = RunMinDbEntry.GetAllDataDbs(_mainDb.GetDatabaseUri());
        var globalDbEntry = GlobalDbEntry.ReadFromDb(_mainDb.GetDatabaseUri());
        var curDataDbFileName = globalDbEntry?.curDataDb;
        foreach (var dataDbFileName in dataDbFileNames)
        {
            var dataDb = new DataDb(dataDbFileName);
            dataDb.Initialize();
            _dataDbs.Add(dataDbFileName, dataDb);
            if (dataDbFileName == curDataDbFileName)
            {
                _curDataDb = dataDb;
            }
        }

        // If no match databases were found, create a new one
        if (_curDataDb == null)
        {
            CreateNewDataDb();
        }

        _mainDb.SetUser(userId);

        Log.Verbose(LogGroups.RunHistory, $"Run history migration state: {GetMigrationState()}");
        
        _migrationHelper?.Stop();
        _migrationHelper = null;
    }

    /// <summary>
    /// Dropping the databases makes HasData false, and GetUserId and GetMigrationState then need
    /// InitUserAsync again.
    /// </summary>
    public void SetToNoUser()
    {
        _migrationHelper?.Stop();

        _mainDb = null;
        _dataDbs = null;
        _curDataDb = null;
        _migrationHelper = null;
    }
    
    public void StartMigration(RunHistoryManager runHistoryManager)
    {
        if (!IsMigrationDone())
        {
            _migrationHelper = new RunHistoryMigrationHelper(runHistoryManager, _mainDb);
            _migrationHelper.Start();
        }
    }
    
    /// <summary>
    /// Tries runHistoryData00.db, 01 and so on until it finds a name not already opened. It opens
    /// that file, records it as current in the global entry and switches to it. It does nothing
    /// without a main database.
    /// </summary>
    private void CreateNewDataDb()
    {
        if (!HasMainDatabase())
        {
            return;
        }
        
        // Generate a unique filename
        var dataDbFileName = string.Empty;
        int i = 0;
        do
        {
            dataDbFileName = string.Format(DataDbFileNameFormat, i++);
        }
        while (_dataDbs.ContainsKey(dataDbFileName));
        
        var dataDb = new DataDb(dataDbFileName);
        dataDb.Initialize();
        _dataDbs.Add(dataDbFileName, dataDb);
        var globalDbEntry = GlobalDbEntry.ReadFromDb(_mainDb.GetDatabaseUri());
        Log.Assert(globalDbEntry != null, LogGroups.RunHistory, "globalDbEntry != null");

        if (globalDbEntry != null)
        {
            globalDbEntry.curDataDb = dataDbFileName;
            globalDbEntry.WriteToDb(_mainDb.GetDatabaseUri());
        }

        _mainDb.SetDirty();
        
        _curDataDb = dataDb;
    }
    
    /// <summary>
    /// A partial run writes only a minimal entry to the main database, keeping the name of any data
    /// database that already holds its full copy. A full run goes to its existing data database, or
    /// else to the current one after rolling over when that one reports full. The full entry is
    /// written only after the minimal one succeeds.
    /// </summary>
    public bool AddRun(RunAggregateData run)
    {
        var success = false;

        if (!run.IsFull())
        {
            // Run is not full, which means it's only a view of the score from the online score table, so we just
            // write it to the main database
            var dataDbFileName = FindDataDb(run.GetID())?.GetFileName() ?? string.Empty;

            success = new RunMinDbEntry(AppManager.EnvironmentConfig.Environment,
                new RunAggregateData.MinimalData(run), dataDbFileName)
                .WriteToDb(_mainDb.GetDatabaseUri());
            _mainDb.SetDirty();
        }
        else
        {
            // Run is full, we need to save it to a match database
            var dataDb = FindDataDb(run.GetID());
            if (dataDb == null)
            {
                // Maybe we need a new data database
                if (_curDataDb.IsFull())
                {
                    CreateNewDataDb();
                }

                dataDb = _curDataDb;
            }

            success = new RunMinDbEntry(AppManager.EnvironmentConfig.Environment,
                    new RunAggregateData.MinimalData(run), dataDb.GetFileName())
                .WriteToDb(_mainDb.GetDatabaseUri());
            _mainDb.SetDirty();
            if (success)
            {
                success = new RunFullDbEntry(run)
                    .WriteToDb(dataDb.GetDatabaseUri());
                dataDb.SetDirty();
            }
        }

        return success;
    }

    public RunAggregateDatas GetGameRunsLocal(string altUserId, int page, int numPerPage,
        HadesNetworkCaller.SortFieldName sortFieldName, HadesNetworkCaller.SortDirection sortDirection)
    {
        return RunMinDbEntry.GetSortedPage(_mainDb.GetDatabaseUri(), GetUserId(), altUserId, page, numPerPage,
            sortFieldName, sortDirection);
    }

    /// <summary>
    /// Returns null when no data database holds the run, or when the stored run is not full. The
    /// second case also logs a warning.
    /// </summary>
    public RunAggregateData GetFullRunLocal(string runId)
    {
        var dataDb = FindDataDb(runId);
        if (dataDb == null)
        {
            return null;
        }
        
        var runFullDbEntry = RunFullDbEntry.ReadFromDb(dataDb.GetDatabaseUri(), runId, out var runJsonString);
        if (runFullDbEntry == null || !runFullDbEntry.runAggregateData.IsFull())
        {
            if (runFullDbEntry != null && !runFullDbEntry.runAggregateData.IsFull())
            {
                Log.Warning(LogGroups.RunHistory, "Local database run is expected to be a full entry but it's not: userId " + GetUserId() + ", runId " + runId );
            }
            
            return null;
        }
        
        return runFullDbEntry.runAggregateData;
    }

    /// <summary>
    /// Null when the main database names no data database for the run, or names one that is not in
    /// _dataDbs.
    /// </summary>
    private DataDb FindDataDb(string runId)
    {
        var dataDbFileName = RunMinDbEntry.FindDataDbThatHasRun(_mainDb.GetDatabaseUri(), runId);
        if (string.IsNullOrEmpty(dataDbFileName))
        {
            return null;
        }

        if (!_dataDbs.TryGetValue(dataDbFileName, out DataDb dataDb))
        {
            return null;
        }

        return dataDb;
    }

    private static async Task CreateBackupDirAsync()
    {
        if (!await SaveDataIO.DirectoryExists(SaveDir.GetRunHistoryBackupDirectory()))
        {
            await SaveDataIO.DirectoryCreate(SaveDir.GetRunHistoryBackupDirectory());
        }
    }

    /// <summary>
    /// Expects InitUserAsync to have completed, since it uses _mainDb and _dataDbs directly.
    /// </summary>
    public void Backup()
    {
        _mainDb.Backup();
        foreach( DataDb dataDb in _dataDbs.Values)
        {
            dataDb.Backup();
        }
    }
}
