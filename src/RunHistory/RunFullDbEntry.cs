/*
 * Keeps the full data of each run as compressed UTF-8 JSON in a BLOB column keyed by run id.
 * WriteToDb serializes RunAggregateData with JsonUtility, compresses it with
 * CoreUtil.CompressBytes and binds the bytes as a command parameter. ReadFromDb reverses these
 * steps and also returns the decoded JSON text through its out parameter.
 */
using Mono.Data.Sqlite;
using LansaLix;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using UnityEngine;

namespace RunHistory
{
	public sealed class RunFullDbEntry
	{
		public RunAggregateData runAggregateData;

		public const string TableName = "runDataTable";
		public const string KeyRunId = "runId";
		public const string KeyData = "data";

		public RunFullDbEntry(RunAggregateData runAggregateData)
		{
			this.runAggregateData = runAggregateData;
		}

		public static bool HasTable(string database)
		{
			return SqlUtil.HasTable(
				database, TableName,
				ErrorFile.RunFullDbEntry, errorId: 4);
		}

		public static bool CreateTable(string database)
		{
			var commandText = $"CREATE TABLE IF NOT EXISTS '{TableName}' (" +
				KeyRunId + " TEXT PRIMARY KEY, " +
				KeyData + " BLOB" +
				")";

			return SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.RunFullDbEntry, errorId: 0);
		}

		public static bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			// Nothing yet
			return true;
		}

		public static RunFullDbEntry ReadFromDb(string database, string runId, out string dataJson)
		{
			var commandText = $"SELECT {KeyData} FROM '{TableName}' WHERE {KeyRunId} = '{SqlUtil.EscapeText(runId)}'";
			// The reader lambda fills this captured variable, so it stays empty if the read fails
			// before decoding.
			var dataJsonRead = string.Empty;

			var runFullDbEntry = SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunFullDbEntry, errorId: 1,
				reader =>
				{
					var dataJsonBytes = (byte[])reader[KeyData];
					dataJsonRead = Encoding.UTF8.GetString(
						CoreUtil.DecompressBytes(dataJsonBytes));
					// FromJsonOverwrite only fills an existing object, so a fresh instance is
					// created first.
					var runAggregateData = ScriptableObject.CreateInstance<RunAggregateData>();
					JsonUtility.FromJsonOverwrite(dataJsonRead, runAggregateData);
					return new RunFullDbEntry(runAggregateData);
				});

			dataJson = dataJsonRead;
			return runFullDbEntry;
		}

		public bool WriteToDb(string database)
		{
			var dataJson = JsonUtility.ToJson(runAggregateData);
			var dataJsonBytes = CoreUtil.CompressBytes(Encoding.UTF8.GetBytes(dataJson));
			var commandText = $"REPLACE INTO '{TableName}' ({KeyRunId}, {KeyData}) " +
				$"VALUES ('{SqlUtil.EscapeText(runAggregateData.GetID())}', @dataJson)";
			var success = SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.RunFullDbEntry, errorId: 2, cmd =>
				{
					cmd.Parameters.Add("@dataJson", DbType.Binary).Value = dataJsonBytes;
				});
			return success;
		}

		public static int GetNumRunsForAllUsers(string database)
		{
			// This counts every row in the table, with no filter on user or environment.
			var commandText = $"SELECT COUNT({KeyRunId}) FROM '{TableName}'";
			int numRuns = SqlUtil.ExecuteScalarInt32(database, commandText, ErrorFile.RunFullDbEntry, errorId: 3);
			return numRuns;
		}
	}
}
