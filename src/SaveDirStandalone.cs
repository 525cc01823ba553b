/*
 * Builds the folder paths for saves, run history, preferences, cache and user id files under
 * Unity's persistent data path, keyed by the network environment given at construction. Most
 * getters derive from GetEnvironmentDirectory, so a subclass that overrides it moves all of them
 * at once. The run history backup path nests under GetRunHistoryDirectory, so overriding that path
 * moves backups too. GetProductionSaveDir uses CopyForEnvironment to build the same concrete
 * layout for production.
 */
using System.IO;
using UnityEngine;

public class SaveDirStandalone : ISaveDir
{
	protected const string InnerSaveDir = "saves";

	protected const string RunHistoryDir = "run-history";

	protected const string RunHistoryBackupDir = "backup";

	protected const string FileCacheDir = "cache";

	protected readonly EnvironmentConfig.NetworkEnvironment environment;

	public SaveDirStandalone(EnvironmentConfig.NetworkEnvironment environment)
	{
		this.environment = environment;
	}

	/// <summary>
	/// Subclasses override this so GetProductionSaveDir keeps their layout rather than falling back
	/// to the base one.
	/// </summary>
	protected virtual ISaveDir CopyForEnvironment(EnvironmentConfig.NetworkEnvironment environment)
	{
		return new SaveDirStandalone(environment);
	}

	protected virtual string GetEnvironmentDirectory()
	{
		if (environment == EnvironmentConfig.NetworkEnvironment.Production)
		{
			return GetRootDirectory();
		}
		// The enum name is lowercased and suffixed, so a value named Dev would give root/dev-save.
		string path = environment.ToString().ToLower() + "-save";
		return Path.Combine(GetRootDirectory(), path);
	}

	public virtual string GetRootDirectory()
	{
		return Application.persistentDataPath;
	}

	public virtual string GetTempDirectory()
	{
		return Application.temporaryCachePath;
	}

	public virtual string GetGameSaveDirectory()
	{
		return Path.Combine(GetEnvironmentDirectory(), InnerSaveDir);
	}

	public virtual string GetRunHistoryDirectory()
	{
		return Path.Combine(GetEnvironmentDirectory(), RunHistoryDir);
	}

	public virtual string GetRunHistoryBackupDirectory()
	{
		return Path.Combine(GetRunHistoryDirectory(), RunHistoryBackupDir);
	}

	public virtual string GetPreferencesDirectory()
	{
		return GetEnvironmentDirectory();
	}

	public virtual string GetPreferencesLocalDirectory()
	{
		return GetEnvironmentDirectory();
	}

	public virtual string GetFileCacheDirectory()
	{
		return Path.Combine(GetEnvironmentDirectory(), FileCacheDir);
	}

	public virtual string GetMetagameSaveDirectory()
	{
		return GetEnvironmentDirectory();
	}

	public virtual string GetUserIdFileDirectory()
	{
		return GetEnvironmentDirectory();
	}

	public virtual ISaveDir GetProductionSaveDir()
	{
		return CopyForEnvironment(EnvironmentConfig.NetworkEnvironment.Production);
	}
}
