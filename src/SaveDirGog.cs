using System.IO;

/// <summary>
/// Saves, run history, preferences and metagame data go to the cloud-sync folder whatever the
/// environment; cache, backup and user id paths still use the environment folder.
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
	/// Ignores the environment, so test server saves share the sync folder with production.
	/// </summary>
	private string GetEnvOrSyncDirectory()
	{
		return GetSyncDirectory();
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
