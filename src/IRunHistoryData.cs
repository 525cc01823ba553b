using JetBrains.Annotations;

using System.Threading.Tasks;

/// <summary>
/// Store of run history for one user, held in memory and persisted separately.
/// </summary>
public interface IRunHistoryData
{
    bool HasData();
    string GetUserId();

    RunHistoryMigrationHelper.MigrationState GetMigrationState();

    /// <summary>
    /// Initializes this data for the specified userId.  Creates necessary directories and loads any
    /// run history data into memory.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task InitUserAsync(string userId);

    /// <summary>
    /// Sets this instance into no user mode.
    /// </summary>
    void SetToNoUser();

    /// <summary>
    /// Start the migration process for this data.  This generally will do a background migration
    /// of the run history data into this new format.
    /// </summary>
    void StartMigration([NotNull] RunHistoryManager runHistoryManager);
    
    /// <summary>
    /// Adds a run to the local in memory data store.  Does not persist it to disk.
    /// </summary>
    /// <param name="run"></param>
    /// <returns></returns>
    bool AddRun(RunAggregateData run);

    /// <summary>
    /// Reads one page of runs from local data; page and numPerPage choose the slice, sorted by the
    /// given field and direction.
    /// </summary>
    RunAggregateDatas GetGameRunsLocal(string altUserId, int page, int numPerPage, HadesNetworkCaller.SortFieldName sortFieldName, HadesNetworkCaller.SortDirection sortDirection);

    /// <summary>
    /// runId must not be null.
    /// </summary>
    RunAggregateData GetFullRunLocal([NotNull] string runId);

    /// <summary>
    /// Creates a backup of the run history file being used.  Might no-op if no history file exists
    /// or the backup would be in any way redundant.
    /// </summary>
    void Backup();
}
