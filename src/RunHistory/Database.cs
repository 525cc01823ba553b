/*
 * Wraps one SQLite file in the run-history directory, with an optional copy under the same name
 * plus ".backup" in the backup directory. Initialize must run before anything else. It lets the
 * subclass create its tables, opens the file, steps the schema forward, and may restore the
 * backup. Then it caches the single status row, whose dirty flag marks changes not yet backed up.
 * SetDirty raises that flag, and Backup copies the file and clears it. A file counts as valid
 * unless it holds fewer runs than its backup.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using LansaLix;
using LansaLix.Logging;
using static LansaLix.Platform;

namespace RunHistory
{
	public abstract class Database
	{
		private string _fileName;

		private string _filePath;

		/// <summary>
		/// This is the ADO.NET connection string "URI=file:" plus the full path, used for every
		/// connection to the live file.
		/// </summary>
		private string _fileNameUri;

		/// <summary>
		/// Cached status row read at the end of Initialize. It stays null when the file could not
		/// be opened, and IsDirty then reports false.
		/// </summary>
		private DbStatusDbEntry _statusDbEntry;

		/// <summary>
		/// Makes Backup log its invalid-database warning only once for each instance.
		/// </summary>
		private bool _hasLoggedBackupError;

		/// <summary>
		/// SetDirty ignores every call until Initialize has finished.
		/// </summary>
		private bool _initialized;

		private bool _hasDatabase;

		public bool HasDatabase()
		{
			return _hasDatabase;
		}

		public string GetFileName()
		{
			return _fileName;
		}

		public string GetDatabaseUri()
		{
			return _fileNameUri;
		}

		private string GetDbPath()
		{
			return _filePath;
		}

		private bool IsDirty()
		{
			if (_statusDbEntry != null)
			{
				return _statusDbEntry.dirty;
			}
			return false;
		}

		public Database(string fileName)
		{
			_fileName = fileName;
			_filePath = Path.Combine(SaveDir.GetRunHistoryDirectory(), fileName);
			_fileNameUri = GetFileUri(_filePath);
		}

		public void Initialize()
		{
			CreateDatabase();
			_hasDatabase = TryToOpenDatabase(_fileNameUri);
			bool schemaUpdated = UpdateSchema();
			// The backup replaces the live file only when backups are supported, a backup exists,
			// and the live file has fewer runs than it.
			if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.BackupFiles) && TaskUtil.WaitForResult(SaveDataIO.FileExists(GetBackupDbPath())) && !IsDatabaseValid(logWarning: true))
			{
				Log.Warning(LogGroups.RunHistory, "RunHistory: Database.InitDatabase: We believe database is invalid, so we're replacing it with the backup.");
				SaveDataIO.FileCopy(GetBackupDbPath(), GetDbPath(), true).Wait();
			}
			// The status row is read after any restore, so the cached row matches the file
			// actually in use.
			_statusDbEntry = (HasDatabase() ? DbStatusDbEntry.ReadFromDb(_fileNameUri) : null);
			_initialized = true;
			// SetDirty does nothing until _initialized is set, so this call has to come after the
			// line above.
			if (schemaUpdated)
			{
				SetDirty();
			}
		}

		protected bool CreateDatabaseFile()
		{
			return TryToOpenDatabase(_fileNameUri);
		}

		/// <summary>
		/// Opens and disposes a throwaway connection only to test the file. It logs and returns
		/// false on any exception.
		/// </summary>
		private static bool TryToOpenDatabase(string databaseUri)
		{
			Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Engine, "Accessing file system before player ID is set");
			using (SqliteConnection sqliteConnection = new SqliteConnection(databaseUri))
			{
				try
				{
					sqliteConnection.Open();
				}
				catch (Exception ex)
				{
					Log.Error(LogGroups.RunHistory, $"Failed to open run history database: {databaseUri}, {ex}\n{ex.StackTrace}");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Steps the schema forward one version at a time, each step in its own transaction, until
		/// the stored version reaches 1. For example, a stored version 0 gives nextVersion 1: the
		/// subclass runs step 1, the row is rewritten with version 1, the transaction commits, and
		/// the next pass reads 1 and stops. It returns true only if some step committed.
		/// </summary>
		private bool UpdateSchema()
		{
			if (!HasDatabase())
			{
				return false;
			}
			bool anyStepCommitted = false;
			while (true)
			{
				DbStatusDbEntry dbStatusDbEntry = DbStatusDbEntry.ReadFromDb(GetDatabaseUri());
				if (dbStatusDbEntry == null)
				{
					Log.Error(LogGroups.RunHistory, "Database.UpdateDatabaseSchema: Failed to get status entry");
					break;
				}
				if (dbStatusDbEntry.version >= 1)
				{
					break;
				}
				int nextVersion = dbStatusDbEntry.version + 1;
				bool stepSucceeded = false;
				try
				{
					using (SqliteConnection sqliteConnection = new SqliteConnection(GetDatabaseUri()))
					{
						sqliteConnection.Open();
						using (SqliteTransaction sqliteTransaction = sqliteConnection.BeginTransaction())
						{
							try
							{
								SqlUtil.Connection connection = new SqlUtil.Connection(sqliteConnection);
								if (stepSucceeded = UpdateSchema(connection, nextVersion))
								{
									dbStatusDbEntry.version = nextVersion;
									stepSucceeded = dbStatusDbEntry.WriteToDb(connection);
								}
							}
							catch (Exception error)
							{
								stepSucceeded = false;
								LastError.ReturnError<bool>(ErrorFile.Database, 1, 0, error, false);
							}
							// Without Commit, disposing the transaction rolls back both the schema
							// change and the version write.
							if (stepSucceeded)
							{
								sqliteTransaction.Commit();
							}
						}
					}
				}
				catch (Exception connectionError)
				{
					stepSucceeded = false;
					LastError.ReturnError<bool>(ErrorFile.Database, 1, 0, connectionError, false);
				}
				if (!stepSucceeded)
				{
					// The row is read again so the log shows the version still stored after the
					// rollback.
					dbStatusDbEntry = DbStatusDbEntry.ReadFromDb(GetDatabaseUri());
					Log.Error(LogGroups.RunHistory, $"Database.UpdateDatabaseSchema: Failed to update database schema from {dbStatusDbEntry.version} to {nextVersion}");
					break;
				}
				anyStepCommitted = true;
			}
			return anyStepCommitted;
		}

		private string GetBackupDbPath()
		{
			return Path.Combine(SaveDir.GetRunHistoryBackupDirectory(), _fileName) + ".backup";
		}

		private static string GetFileUri(string filePath)
		{
			return "URI=file:" + filePath;
		}

		/// <summary>
		/// The row is written only when the flag goes from false to true, so repeated calls cost
		/// nothing.
		/// </summary>
		public void SetDirty()
		{
			if (_initialized)
			{
				if (!HasDatabase() || _statusDbEntry == null)
				{
					Log.Warning(LogGroups.RunHistory, "Failed to mark run history for backing up");
				}
				else if (!_statusDbEntry.dirty)
				{
					_statusDbEntry.dirty = true;
					_statusDbEntry.WriteToDb(new SqlUtil.Connection(_fileNameUri));
				}
			}
		}

		public void Backup()
		{
			if (!HasDatabase() || !ShouldBackup())
			{
				return;
			}
			// A warning is requested from IsDatabaseValid only until one has been logged.
			if (!IsDatabaseValid(!_hasLoggedBackupError))
			{
				if (!_hasLoggedBackupError)
				{
					Log.Warning(LogGroups.RunHistory, "RunHistoryManager.Backup: We believe database is invalid, so we're not backing it up.");
					_hasLoggedBackupError = true;
				}
				return;
			}
			Log.Verbose(LogGroups.RunHistory, "Backing up run history: " + _fileName);
			SaveDataIO.FileCopy(GetDbPath(), GetBackupDbPath(), true).Wait();
			if (_statusDbEntry != null)
			{
				// The flag is cleared in the live file only after the copy has finished.
				_statusDbEntry.dirty = false;
				_statusDbEntry.WriteToDb(new SqlUtil.Connection(_fileNameUri));
			}
		}

		private bool ShouldBackup()
		{
			if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.BackupFiles))
			{
				return false;
			}
			if (!IsDirty())
			{
				// A clean file is still backed up when no backup exists yet.
				return !TaskUtil.WaitForResult(SaveDataIO.FileExists(GetBackupDbPath()));
			}
			return true;
		}

		private bool IsDatabaseValid(bool logWarning = false)
		{
			if (!HasDatabase())
			{
				return false;
			}
			int numRunsForAllUsers = GetNumRunsForAllUsers(_fileNameUri);
			int backupNumRunsForAllUsers = GetBackupNumRunsForAllUsers();
			// For example, 3 runs in the live file against 5 in the backup makes the live file
			// invalid.
			if (numRunsForAllUsers < backupNumRunsForAllUsers)
			{
				if (logWarning)
				{
					Log.Warning(LogGroups.RunHistory, $"RunHistoryManager.IsDatabaseValid: Fewer runs in database ({numRunsForAllUsers}) than in backup ({backupNumRunsForAllUsers}).  We believe the database is invalid.");
				}
				return false;
			}
			return true;
		}

		private int GetBackupNumRunsForAllUsers()
		{
			if (!TaskUtil.WaitForResult(SaveDataIO.FileExists(GetBackupDbPath())))
			{
				// With no backup the count is 0, so any live file passes the check.
				return 0;
			}
			return GetNumRunsForAllUsers(GetFileUri(GetBackupDbPath()));
		}

		protected abstract void CreateDatabase();

		protected abstract bool UpdateSchema(SqlUtil.Connection connection, int toVersion);

		protected abstract int GetNumRunsForAllUsers(string database);
	}
}
