/*
 * A single-row record, always id 0, in globalTable that stores a version number and the name of
 * the current data database. Its static methods check for and create the table. Schema updates do
 * nothing and always succeed.
 */
using Mono.Data.Sqlite;

namespace RunHistory
{
	public sealed class GlobalDbEntry
	{
		public int version;

		public string curDataDb;

		public const string TableName = "globalTable";

		public const string KeyId = "id";

		public const string KeyVersion = "version";

		public const string KeyCurDataDb = "curDataDb";

		public GlobalDbEntry(int version, string curDataDb)
		{
			this.version = version;
			this.curDataDb = curDataDb;
		}

		public static bool HasTable(string database)
		{
			return SqlUtil.HasTable(database, "globalTable", ErrorFile.GlobalDbEntry, 3);
		}

		public static bool CreateTable(string database)
		{
			string sqlQuery = "CREATE TABLE IF NOT EXISTS globalTable (id INTEGER PRIMARY KEY, version INTEGER, curDataDb TEXT)";
			return SqlUtil.ExecuteNonQuery(database, sqlQuery, ErrorFile.GlobalDbEntry, 0);
		}

		public static bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			return true;
		}

		public static GlobalDbEntry ReadFromDb(string database)
		{
			string sqlQuery = $"SELECT * FROM {"globalTable"} WHERE {"id"} = 0";
			return SqlUtil.ExecuteReader(database, sqlQuery, ErrorFile.GlobalDbEntry, 1, delegate(SqliteDataReader reader)
			{
				// Unlike the status entry, version is read directly with no default, and curDataDb
				// is read as a string.
				int @int = reader.GetInt32(reader.GetOrdinal("version"));
				string @string = reader.GetString(reader.GetOrdinal("curDataDb"));
				return new GlobalDbEntry(@int, @string);
			}, true);
		}

		public bool WriteToDb(string database)
		{
			// The version is an int written into the SQL text, while curDataDb is bound as a
			// parameter. A null curDataDb is stored as an empty string.
			string sqlQuery = $"REPLACE INTO {"globalTable"} ({"id"}, {"version"}, {"curDataDb"}) VALUES (0, {version}, @curDataDb)";
			string curDataDbValue = curDataDb ?? string.Empty;
			return SqlUtil.ExecuteNonQuery(database, sqlQuery, ErrorFile.GlobalDbEntry, 2, delegate(SqliteCommand command)
			{
				command.Parameters.AddWithValue("@curDataDb", curDataDbValue);
			});
		}
	}
}
