using System.IO;

/// <summary>
/// In production, saves, run history, preferences and metagame data go to the cloud-sync folder;
/// other environments keep them in their environment folder. Cache and user id paths always use
/// the environment folder; run history backups stay inside run history.
/// </summary>
public sealed class SaveDirGog : SaveDirStandalone
{
	private const string SyncDir = "sync";

	public SaveDirGog(EnvironmentConfig.NetworkEnvironment environment) : base(environment)
	{
	}

	protected override ISaveDir CopyForEnvironment(EnvironmentConfig.NetworkEnvironment environment)
	{
		return new SaveDirGog(environment);
	}

	private string GetSyncDirectory()
	{
		return Path.Combine(GetRootDirectory(), SyncDir);
	}

	/// <summary>
	/// Only production uses the sync folder, so test server saves never mix with the player's.
	/// </summary>
	private string GetEnvOrSyncDirectory()
	{
		return environment == EnvironmentConfig.NetworkEnvironment.Production ? GetSyncDirectory() : GetEnvironmentDirectory();
	}

	public override string GetGameSaveDirectory()
	{
		return Path.Combine(GetEnvOrSyncDirectory(), InnerSaveDir);
	}

	public override string GetRunHistoryDirectory()
	{
		return Path.Combine(GetEnvOrSyncDirectory(), RunHistoryDir);
	}

	public override string GetPreferencesDirectory()
	{
		return GetEnvOrSyncDirectory();
	}

	public override string GetMetagameSaveDirectory()
	{
		return GetEnvOrSyncDirectory();
	}
}
