/*
 * Creates and opens the main run-history SQLite database and tracks the current user's migration
 * record. CreateDatabase checks each of five tables on its own and creates only the missing ones:
 * status, global, user, migration run list and minimal run summaries. Only the status and global
 * tables get a seed row. Schema upgrades and run counting are passed to the entry types. SetUser
 * loads the user row for the current environment and caches it in _userDbEntry, which the getters
 * read. Until that succeeds, the getters fall back to an empty id and MigrationState.None.
 */
using Mono.Data.Sqlite;
using LansaLix;
using LansaLix.Logging;

namespace RunHistory
{
	public class MainDb : Database
	{
		UserDbEntry _userDbEntry;

		public string GetUserId()
		{
			return _userDbEntry?.userId ?? string.Empty;
		}

		public RunHistoryMigrationHelper.MigrationState GetMigrationState()
		{
			return _userDbEntry?.migrationState ?? RunHistoryMigrationHelper.MigrationState.None;
		}

		public UserDbEntry GetUserDbEntry() => _userDbEntry;

		public MainDb(string fileName) : base(fileName)
		{
		}

		protected override void CreateDatabase()
		{
			CreateDatabaseFile();

			// A seed row is written only when its table is created here, so existing tables keep
			// their rows while missing ones are added.
			if (!DbStatusDbEntry.HasTable(GetDatabaseUri()))
			{
				DbStatusDbEntry.CreateTable(GetDatabaseUri());
				var dbStatus = new DbStatusDbEntry(1, false);
				dbStatus.WriteToDb(new SqlUtil.Connection(GetDatabaseUri()));
				SetDirty();
			}

			if (!GlobalDbEntry.HasTable(GetDatabaseUri()))
			{
				GlobalDbEntry.CreateTable(GetDatabaseUri());
				var globalEntry = new GlobalDbEntry(2, "");
				globalEntry.WriteToDb(GetDatabaseUri());
				SetDirty();
			}

			if (!UserDbEntry.HasTable(GetDatabaseUri()))
			{
				UserDbEntry.CreateTable(GetDatabaseUri());
				SetDirty();
			}

			if (!MigrationRunListDbEntry.HasTable(GetDatabaseUri()))
			{
				MigrationRunListDbEntry.CreateTable(GetDatabaseUri());
				SetDirty();
			}

			if (!RunMinDbEntry.HasTable(GetDatabaseUri()))
			{
				RunMinDbEntry.CreateTable(GetDatabaseUri());
				SetDirty();
			}
		}

		protected override bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			bool success = true;
			// The non-short-circuiting &= makes every entry type's UpdateSchema run even after an
			// earlier one fails; the result is false if any of them failed.
			success &= DbStatusDbEntry.UpdateSchema(connection, toVersion);
			success &= GlobalDbEntry.UpdateSchema(connection, toVersion);
			success &= UserDbEntry.UpdateSchema(connection, toVersion);
			success &= MigrationRunListDbEntry.UpdateSchema(connection, toVersion);
			success &= RunMinDbEntry.UpdateSchema(connection, toVersion);
			return success;
		}

		protected override int GetNumRunsForAllUsers(string database)
		{
			return RunMinDbEntry.GetNumRunsForAllUsers(database);
		}

		public void SetUser(string userId)
		{
			// Without a database the cached entry is left as it was, possibly null, so the getters
			// keep their fallbacks.
			if (!HasDatabase())
			{
				return;
			}

			const int currentMigrationVersion = 1;

			// This is null when the user has no row for the current environment and also when the
			// read fails; both cases lead to a new row.
			_userDbEntry = UserDbEntry.ReadFromDb(GetDatabaseUri(), userId);
			if (_userDbEntry == null)
			{
				// A first-seen user gets a row at the current migration version plus an empty
				// migration run list keyed the same way.
				_userDbEntry = new UserDbEntry(userId, AppManager.EnvironmentConfig.Environment, currentMigrationVersion, RunHistoryMigrationHelper.MigrationState.DbCreated);
				_userDbEntry.WriteToDb(GetDatabaseUri());
				var migrationRunList = new MigrationRunListDbEntry(userId, AppManager.EnvironmentConfig.Environment, new RunListData());
				migrationRunList.WriteToDb(GetDatabaseUri());
				SetDirty();
			}

			// Example: a stored version 0 with current 1 sets the version to 1, resets the state
			// to DbCreated and rewrites the row. A row created just above already has version 1
			// and skips this.
			if (_userDbEntry.migrationVersion < currentMigrationVersion)
			{
				Log.Verbose(LogGroups.RunHistory, $"Run history migration: Migration version {_userDbEntry.migrationVersion} is older than current version {currentMigrationVersion}.  Migration will be restarted.");
				_userDbEntry.migrationVersion = currentMigrationVersion;
				_userDbEntry.migrationState = RunHistoryMigrationHelper.MigrationState.DbCreated;
				_userDbEntry.WriteToDb(GetDatabaseUri());
				SetDirty();
			}
		}
	}
}
