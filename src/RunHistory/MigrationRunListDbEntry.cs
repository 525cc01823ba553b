/*
 * Stores, per user and environment, the list of runs still to migrate. Each row is keyed by
 * "userId-envByte" and holds the list as JsonUtility JSON text. WriteToDb uses REPLACE, so writing
 * again for the same user and environment overwrites the earlier list. ReadFromDb always looks up
 * the current AppManager environment.
 */
using Mono.Data.Sqlite;
using LansaLix;
using UnityEngine;

namespace RunHistory
{
	public sealed class MigrationRunListDbEntry
	{
		public string userId;
		public EnvironmentConfig.NetworkEnvironment env;
		public RunListData runsToMigrate;

		public const string TableName = "migrationRunListTable";
		public const string KeyId = "id";
		public const string KeyUserId = "userId";
		public const string KeyEnvironment = "env";
		public const string KeyRunsToMigrate = "runsToMigrate";

		public MigrationRunListDbEntry(string userId, EnvironmentConfig.NetworkEnvironment env, RunListData runsToMigrate)
		{
			this.userId = userId;
			this.env = env;
			this.runsToMigrate = runsToMigrate;
		}

		public static bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			// Nothing yet
			return true;
		}

		static string GetId(string userId, EnvironmentConfig.NetworkEnvironment env)
		{
			// The environment goes in as its numeric byte value, so user "abc" with an environment
			// value of 2 gives "abc-2".
			return $"{userId}-{(byte)env}";
		}

		public static bool HasTable(string database)
		{
			return SqlUtil.HasTable(
				database, TableName,
				ErrorFile.MigrationRunListDbEntry, errorId: 3);
		}

		public static bool CreateTable(string database)
		{
			var commandText = "CREATE TABLE IF NOT EXISTS " + TableName + " (" +
				KeyId + " TEXT PRIMARY KEY, " +
				KeyUserId + " TEXT, " +
				KeyEnvironment + " INTEGER, " +
				KeyRunsToMigrate + " TEXT" +
				")";

			return SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.MigrationRunListDbEntry, errorId: 0);
		}

		public static MigrationRunListDbEntry ReadFromDb(string database, string userId)
		{
			var id = GetId(userId, AppManager.EnvironmentConfig.Environment);
			var commandText = "SELECT * FROM " + TableName + " WHERE " + KeyId + " = '" + SqlUtil.EscapeText(id) + "'";

			// The default exactlyOneRead means a missing row is raised as an error inside
			// ExecuteReader, which passes a null fallback to LastError.ReturnError.
			return SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.MigrationRunListDbEntry, errorId: 1,
				reader =>
				{
					var runsJson = reader.GetString(reader.GetOrdinal(KeyRunsToMigrate));
					var runsToMigrate = new RunListData();
					JsonUtility.FromJsonOverwrite(runsJson, runsToMigrate);
					// User and environment come from the argument and the current environment, not
					// from the stored userId and env columns.
					return new MigrationRunListDbEntry(userId, AppManager.EnvironmentConfig.Environment, runsToMigrate);
				});
		}

		public bool WriteToDb(string database)
		{
			var id = GetId(userId, env);
			var runsToMigrateJson = JsonUtility.ToJson(runsToMigrate);
			// REPLACE drops any row with the same id primary key before inserting, which keeps one
			// row per user and environment.
			var commandText = $"REPLACE INTO {TableName} ({KeyId}, {KeyUserId}, {KeyEnvironment}, {KeyRunsToMigrate}) " +
				$"VALUES ('{SqlUtil.EscapeText(id)}', '{SqlUtil.EscapeText(userId)}', {(byte)env}, '{SqlUtil.EscapeText(runsToMigrateJson)}')";

			return SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.MigrationRunListDbEntry, errorId: 2);
		}
	}
}
