/*
 * A single-row record, always id 0, in databaseStatusTable that holds the schema version and the
 * dirty flag. Static methods check for the table, create it and migrate it. Instances are read
 * from and written to that one row.
 */
using Mono.Data.Sqlite;

namespace RunHistory
{
	public sealed class DbStatusDbEntry
	{
		public int version;

		public bool dirty;

		public const string TableName = "databaseStatusTable";

		public const string KeyId = "id";

		public const string KeyVersion = "version";

		public const string KeyDirty = "dirty";

		public DbStatusDbEntry(int version, bool dirty)
		{
			this.version = version;
			this.dirty = dirty;
		}

		public static bool HasTable(string database)
		{
			return SqlUtil.HasTable(database, "databaseStatusTable", ErrorFile.DbStatusDbEntry, 3);
		}

		public static bool CreateTable(string database)
		{
			string sqlQuery = "CREATE TABLE IF NOT EXISTS databaseStatusTable (id INTEGER PRIMARY KEY, version INTEGER, dirty INTEGER)";
			return SqlUtil.ExecuteNonQuery(database, sqlQuery, ErrorFile.DbStatusDbEntry, 0);
		}

		public static bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			if (toVersion == 1)
			{
				// Step 1 adds the version column with default 0 to older tables. A freshly created
				// table already has the column and starts at version 1, so this step never runs on
				// it.
				return SqlUtil.ExecuteNonQuery(connection, "ALTER TABLE databaseStatusTable ADD COLUMN version INTEGER DEFAULT 0", ErrorFile.DbStatusDbEntry, 3);
			}
			return true;
		}

		public static DbStatusDbEntry ReadFromDb(string database)
		{
			// Only row 0 is ever read.
			string sqlQuery = $"SELECT * FROM {"databaseStatusTable"} WHERE {"id"} = 0";
			return SqlUtil.ExecuteReader(database, sqlQuery, ErrorFile.DbStatusDbEntry, 1, delegate(SqliteDataReader reader)
			{
				int version = SqlUtil.ReadInt32(reader, "version", 0);
				bool boolean = reader.GetBoolean(reader.GetOrdinal("dirty"));
				return new DbStatusDbEntry(version, boolean);
			}, true);
		}

		public bool WriteToDb(SqlUtil.Connection connection)
		{
			int value = (dirty ? 1 : 0);
			// REPLACE inserts row 0 or overwrites it, so the table never holds more than one
			// status row.
			string sqlQuery = $"REPLACE INTO {"databaseStatusTable"} ({"id"}, {"version"}, {"dirty"}) VALUES (0, {version}, {value})";
			return SqlUtil.ExecuteNonQuery(connection, sqlQuery, ErrorFile.DbStatusDbEntry, 2);
		}
	}
}
