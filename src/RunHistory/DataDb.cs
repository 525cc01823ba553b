/*
 * A database file holding a status table and a table of full runs. It creates either table when it
 * is missing, runs the schema steps for both, and counts as full once its run count reaches the
 * shared per-file limit.
 */
namespace RunHistory
{
	public sealed class DataDb : Database
	{
		public DataDb(string fileName)
			: base(fileName)
		{
		}

		protected override void CreateDatabase()
		{
			CreateDatabaseFile();
			if (!DbStatusDbEntry.HasTable(GetDatabaseUri()))
			{
				DbStatusDbEntry.CreateTable(GetDatabaseUri());
				// A new file gets a status row already at version 1, the highest version the base
				// class steps to, so the schema loop has nothing to run for it.
				new DbStatusDbEntry(1, dirty: false).WriteToDb(new SqlUtil.Connection(GetDatabaseUri()));
				SetDirty();
			}
			if (!RunFullDbEntry.HasTable(GetDatabaseUri()))
			{
				RunFullDbEntry.CreateTable(GetDatabaseUri());
				SetDirty();
			}
		}

		protected override bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			bool success = true;
			// The non-short-circuit & makes both tables' steps run even when the first one fails.
			return success & DbStatusDbEntry.UpdateSchema(connection, toVersion) & RunFullDbEntry.UpdateSchema(connection, toVersion);
		}

		protected override int GetNumRunsForAllUsers(string database)
		{
			return RunFullDbEntry.GetNumRunsForAllUsers(database);
		}

		public bool IsFull()
		{
			return GetNumRunsForAllUsers(GetDatabaseUri()) >= RunHistoryDataSqlite.MaxNumFullRunsPerDb;
		}
	}
}
