/*
 * Stores one row per user and environment in userTable, keyed by "userId-envByte". Each row holds
 * the migration version and the migration state, with the state stored as its enum name.
 * ReadFromDb looks up the current AppManager environment and returns null itself when there is no
 * row, so a missing user is not logged as an error. WriteToDb uses REPLACE, so each write
 * overwrites that user's row.
 */
using Mono.Data.Sqlite;
using LansaLix;

namespace RunHistory
{
	public sealed class UserDbEntry
	{
		public string userId;
		public EnvironmentConfig.NetworkEnvironment env;
		public int migrationVersion;
		public RunHistoryMigrationHelper.MigrationState migrationState;

		public const string TableName = "userTable";
		public const string KeyId = "id";
		public const string KeyUserId = "userId";
		public const string KeyEnvironment = "env";
		public const string KeyMigrationVersion = "migrationVersion";
		public const string KeyMigrationState = "migrationState";

		public UserDbEntry(string userId, EnvironmentConfig.NetworkEnvironment env, int migrationVersion, RunHistoryMigrationHelper.MigrationState migrationState)
		{
			this.userId = userId;
			this.env = env;
			this.migrationVersion = migrationVersion;
			this.migrationState = migrationState;
		}

		static string GetId(string userId, EnvironmentConfig.NetworkEnvironment env)
		{
			// Same key scheme as MigrationRunListDbEntry: user "abc" with an environment byte of 2
			// gives "abc-2".
			return $"{userId}-{(byte)env}";
		}

		public static bool HasTable(string database)
		{
			return SqlUtil.HasTable(
				database, TableName,
				ErrorFile.UserDbEntry, errorId: 4);
		}

		public static bool CreateTable(string database)
		{
			var commandText = "CREATE TABLE IF NOT EXISTS " + TableName + " (" +
				KeyId + " TEXT PRIMARY KEY, " +
				KeyUserId + " TEXT, " +
				KeyEnvironment + " INTEGER, " +
				KeyMigrationVersion + " INTEGER, " +
				KeyMigrationState + " TEXT" +
				")";

			return SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.UserDbEntry, errorId: 0);
		}

		public static bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			// Nothing yet
			return true;
		}

		public static UserDbEntry ReadFromDb(string database, string userId)
		{
			var id = GetId(userId, AppManager.EnvironmentConfig.Environment);
			var commandText = "SELECT * FROM " + TableName + " WHERE " + KeyId + " = '" + SqlUtil.EscapeText(id) + "'";

			return SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.UserDbEntry, errorId: 1,
				reader =>
				{
					// exactlyOneRead is false, so the lambda checks for a row itself, and a
					// missing user is an ordinary null result.
					if (!reader.Read())
					{
						return null;
					}
					var migrationVersion = reader.GetInt32(reader.GetOrdinal(KeyMigrationVersion));
					// A state text that is not an enum name throws here, and ExecuteReader reports
					// it with inner id 0.
					var migrationState = SqlUtil.ReadEnumFromText<RunHistoryMigrationHelper.MigrationState>(
						reader, KeyMigrationState, ErrorFile.UserDbEntry, errorId: 2);
					// The stored userId and env columns are not read back; the argument and
					// current environment are used instead.
					return new UserDbEntry(userId, AppManager.EnvironmentConfig.Environment, migrationVersion, migrationState);
				}, exactlyOneRead: false);
		}

		public bool WriteToDb(string database)
		{
			var id = GetId(userId, env);
			var commandText = $"REPLACE INTO {TableName} ({KeyId}, {KeyUserId}, {KeyEnvironment}, {KeyMigrationVersion}, {KeyMigrationState}) " +
				$"VALUES ('{SqlUtil.EscapeText(id)}', '{SqlUtil.EscapeText(userId)}', {(byte)env}, {migrationVersion}, '{migrationState}')";

			return SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.UserDbEntry, errorId: 3);
		}
	}
}
