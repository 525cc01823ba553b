/// <summary>
/// Supplies a directory path for each kind of stored data: root, temp, game saves, run history and
/// its backups, preferences, file cache, metagame and user ID. It also returns a production
/// counterpart of itself.
/// </summary>
public interface ISaveDir
{
    string GetRootDirectory();
    string GetTempDirectory();
    string GetGameSaveDirectory();
    string GetRunHistoryDirectory();
    string GetRunHistoryBackupDirectory();
    string GetPreferencesDirectory();
    string GetPreferencesLocalDirectory();
    string GetFileCacheDirectory();
    string GetMetagameSaveDirectory();
    string GetUserIdFileDirectory();

    ISaveDir GetProductionSaveDir();
}
