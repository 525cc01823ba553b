/*
 * Keeps one summary row per run in runHistoryTable. Besides runId, the columns are env, dataDb
 * (the file holding the run's RunFullDbEntry) and one column per public field of
 * RunAggregateData.MinimalData, found by reflection. CreateTable, ReadFromDb and WriteToDb all
 * walk GetFields, so the table layout follows that type. String fields map to TEXT and all others
 * to INTEGER. The userId column used in the queries therefore comes from a MinimalData field.
 * Lookups by user filter on the current AppManager environment. GetSortedPage collects the
 * matching run ids in sorted order, then loads each summary to build one page.
 */
using Mono.Data.Sqlite;
using LansaLix;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace RunHistory
{
	public sealed class RunMinDbEntry
	{
		public EnvironmentConfig.NetworkEnvironment env;
		public RunAggregateData.MinimalData minimalRunData;
		public string dataDbFileName; // To get the RunFullDbEntry

		public const string TableName = "runHistoryTable";
		public const string KeyEnvironment = "env";
		public const string KeyDataDb = "dataDb";
		public const string KeyRunId = "runId";
		public const string KeyUserId = "userId";
		public const string KeyScore = "score";
		public const string KeySaveDate = "saveDate";
		public const string KeySpChallengeId = "spChallengeId";

		public RunMinDbEntry(EnvironmentConfig.NetworkEnvironment env, RunAggregateData.MinimalData minimalRunData, string dataDbFileName)
		{
			this.env = env;
			this.minimalRunData = minimalRunData;
			this.dataDbFileName = dataDbFileName;
		}

		public static bool HasTable(string database)
		{
			return SqlUtil.HasTable(
				database, TableName,
				ErrorFile.RunMinDbEntry, errorId: 12);
		}

		public static bool CreateTable(string database)
		{
			var sb = new StringBuilder();
			sb.Append("CREATE TABLE IF NOT EXISTS '" + TableName + "' ");
			sb.Append("(");

			// runId is declared here as the primary key and skipped in the loop, so MinimalData is
			// expected to have a field named runId.
			sb.Append(KeyRunId + " TEXT PRIMARY KEY, ");
			sb.Append(KeyEnvironment + " INTEGER, ");
			foreach (var field in typeof(RunAggregateData.MinimalData).GetFields())
			{
				if (field.Name == KeyRunId)
				{
					continue;
				}
				sb.Append(field.Name);
				if (field.FieldType == typeof(string))
				{
					sb.Append(" TEXT, ");
				}
				else
				{
					// bool fields also get INTEGER; WriteToDb stores them as 1/0 and ReadFromDb
					// reads them back with GetBoolean.
					sb.Append(" INTEGER, ");
				}
			}
			sb.Append(KeyDataDb + " TEXT");
			sb.Append(") ");

			var commandText = sb.ToString();
			return SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.RunMinDbEntry, errorId: 0);
		}

		public static bool UpdateSchema(SqlUtil.Connection connection, int toVersion)
		{
			// Only toVersion 1 changes anything: it adds spChallengeId as TEXT with default ''.
			// Any other version returns true with no change.
			if (toVersion == 1)
			{
				var commandText = $"ALTER TABLE {TableName} ADD COLUMN {KeySpChallengeId} TEXT DEFAULT ''";
				return SqlUtil.ExecuteNonQuery(connection, commandText, ErrorFile.RunMinDbEntry, errorId: 12);
			}
			return true;
		}

		public static RunMinDbEntry ReadFromDb(string database, string runId)
		{
			var commandText = $"SELECT * FROM '{TableName}' WHERE {KeyRunId} = '{SqlUtil.EscapeText(runId)}'";

			// With the default exactlyOneRead, a missing runId is raised as an error and the
			// caller gets the fallback, which is null.
			return SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 1,
				reader =>
				{
					var env = SqlUtil.ReadEnumFromByte<EnvironmentConfig.NetworkEnvironment>(
						reader, KeyEnvironment, ErrorFile.RunMinDbEntry, errorId: 2);

					var minimalRunData = new RunAggregateData.MinimalData();
					// Every field is looked up by column name, so each MinimalData field needs a
					// matching column. Fields of types other than string, int and bool keep their
					// default value.
					foreach (var field in typeof(RunAggregateData.MinimalData).GetFields())
					{
						var colIndex = reader.GetOrdinal(field.Name);
						if (field.FieldType == typeof(string))
						{
							field.SetValue(minimalRunData, reader.GetString(colIndex));
						}
						else if (field.FieldType == typeof(int))
						{
							field.SetValue(minimalRunData, reader.GetInt32(colIndex));
						}
						else if (field.FieldType == typeof(bool))
						{
							field.SetValue(minimalRunData, reader.GetBoolean(colIndex));
						}
					}

					var dataDb = reader.GetString(reader.GetOrdinal(KeyDataDb));
					return new RunMinDbEntry(env, minimalRunData, dataDb);
				});
		}

		public bool WriteToDb(string database)
		{
			var sb = new StringBuilder();
			sb.Append("REPLACE INTO '" + TableName + "' ");

			sb.Append("(");
			sb.Append(KeyEnvironment).Append(", ");
			// The field columns are listed in GetFields order, and the VALUES loop below walks the
			// same order, so names and values line up.
			foreach (var field in typeof(RunAggregateData.MinimalData).GetFields())
			{
				sb.Append(field.Name).Append(", ");
			}
			sb.Append(KeyDataDb);
			sb.Append(") ");

			sb.Append("VALUES (");
			// env is written as an int and read back as a byte by ReadEnumFromByte.
			sb.Append((int)env).Append(", ");
			foreach (var field in typeof(RunAggregateData.MinimalData).GetFields())
			{
				var value = field.GetValue(minimalRunData);
				if (field.FieldType == typeof(string))
				{
					var valueString = (string)value;
					// A null string field is stored as '' rather than NULL.
					valueString = valueString ?? string.Empty;
					sb.Append("'" + SqlUtil.EscapeText(valueString) + "'");
				}
				else if (field.FieldType == typeof(int))
				{
					var valueInt = (int)value;
					sb.Append(valueInt);
				}
				else if (field.FieldType == typeof(bool))
				{
					var valueBool = (bool)value;
					sb.Append(valueBool ? 1 : 0);
				}
				sb.Append(", ");
			}
			sb.Append("'" + SqlUtil.EscapeText(dataDbFileName) + "'");
			sb.Append(")");

			var commandText = sb.ToString();
			var success = SqlUtil.ExecuteNonQuery(database, commandText,
				ErrorFile.RunMinDbEntry, errorId: 2);
			return success;
		}

		public static RunAggregateDatas GetSortedPage(
			string database, 
			string userId,
			string altUserId, 
			int page, 
			int numPerPage, 
			HadesNetworkCaller.SortFieldName sortFieldName, 
			HadesNetworkCaller.SortDirection sortDirection)
		{
			// A null altUserId becomes '', so the OR clause then matches only rows whose userId is
			// empty.
			altUserId = altUserId ?? string.Empty;

			var environment = (int)AppManager.EnvironmentConfig.Environment;
			// The enum member names of sortFieldName and sortDirection are pasted in as the ORDER
			// BY column and direction.
			var commandText = $"SELECT {KeyRunId} FROM '{TableName}' " +
				$"WHERE ({KeyUserId} = '{SqlUtil.EscapeText(userId)}' OR {KeyUserId} = '{SqlUtil.EscapeText(altUserId)}') " +
				$"AND {KeyEnvironment} = {environment} " +
				$"ORDER BY {sortFieldName} {sortDirection}";

			// Get the runIds in order
			var runIds = new List<string>();
			bool success = SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 3,
				reader =>
				{
					while (reader.Read())
					{
						var runId = reader.GetString(0);
						runIds.Add(runId);
					}
					return true;
				}, exactlyOneRead: false);

			if (!success)
			{
				// success is false when the id query reports an error, and then no page is built.
				return null;
			}

			// Next pull data from these to find the right runs
			var runMinDatas = new List<string>();
			var runs = new List<RunAggregateData>();
			// Pages are 1-based: page 2 with 10 per page starts at index 10. Ids whose summary
			// cannot be read are skipped, and the loop moves on to later ids to fill the page.
			for(int entryIdx = (page - 1) * numPerPage; entryIdx < runIds.Count && runs.Count < numPerPage;
				++entryIdx)
			{
				var runId = runIds[entryIdx];
				var runMinDbEntry = ReadFromDb(database, runId);
				if (runMinDbEntry != null)
				{
					var minimalRunData = runMinDbEntry.minimalRunData;
					var aggregateRunData = minimalRunData.CreateRunAggregateData();
					var minimalDataJson = JsonUtility.ToJson(aggregateRunData);
					runMinDatas.Add(minimalDataJson);
					runs.Add(aggregateRunData);
				}
			}

			// Ceiling division: 25 ids at 10 per page gives 2 + min(5,1) = 3 pages, while 20 ids
			// gives 2 + 0 = 2.
			var numPages = runIds.Count / numPerPage +
				Math.Min(runIds.Count % numPerPage, 1);

			// The page carries both the JSON of each run and the run objects themselves.
			var runPage = new RunAggregateDatas(runMinDatas.ToArray(), numPages, page);
			runPage.SetRuns(runs.ToArray());
			return runPage;
		}

		public static string FindDataDbThatHasRun(string database, string runId)
		{
			var commandText = $"SELECT {KeyDataDb} FROM '{TableName}' " +
				$"WHERE {KeyRunId} = '{SqlUtil.EscapeText(runId)}'";

			return SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 4,
				reader =>
				{
					// exactlyOneRead is false, so an unknown runId returns null here instead of
					// being reported as an error.
					if (!reader.Read())
					{
						return null;
					}
					var ret = reader.GetString(0);
					return ret;
				}, exactlyOneRead: false);
		}

		public static HashSet<string> GetAtLeastMinimalRunSummaryIds(
			string database, string userId)
		{
			var environment = (int)AppManager.EnvironmentConfig.Environment;
			var commandText = $"SELECT {KeyRunId} FROM '{TableName}' " +
				$"WHERE {KeyUserId} = '{SqlUtil.EscapeText(userId)}' " +
				$"AND {KeyEnvironment} = {environment}";

			var set = SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 5,
				reader =>
				{
					var runIds = new HashSet<string>();
					while (reader.Read())
					{
						var runId = reader.GetString(0);
						runIds.Add(runId);
					}
					return runIds;
				}, exactlyOneRead: false);

			return set;
		}
		public static HashSet<string> GetFullRunSummaryIds(
			string database, string userId)
		{
			var environment = (int)AppManager.EnvironmentConfig.Environment;
			// Only rows with a non-empty dataDb count, so this gives the runs whose full data
			// lives in a data database. GetAtLeastMinimalRunSummaryIds also includes summary-only
			// runs.
			var commandText = $"SELECT {KeyRunId} FROM '{TableName}' " +
				$"WHERE (NOT ({KeyDataDb} IS NULL OR {KeyDataDb} = '')) " +
				$"AND {KeyUserId} = '{SqlUtil.EscapeText(userId)}' " +
				$"AND {KeyEnvironment} = {environment}";

			var set = SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 6,
				reader =>
				{
					var runIds = new HashSet<string>();
					while (reader.Read())
					{
						var runId = reader.GetString(0);
						runIds.Add(runId);
					}
					return runIds;
				}, exactlyOneRead: false);

			return set;
		}

		public static bool HasEntry(string database, string runId)
		{
			var commandText = $"SELECT {KeyRunId} FROM '{TableName}' WHERE {KeyRunId} = '{SqlUtil.EscapeText(runId)}'";

			return SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 7,
				reader =>
				{
					return reader.Read();
				}, exactlyOneRead: false);
		}

		public static int GetNumRunsForAllUsers(string database)
		{
			var commandText = $"SELECT COUNT({KeyRunId}) FROM '{TableName}'";
			int numRuns = SqlUtil.ExecuteScalarInt32(database, commandText, ErrorFile.RunMinDbEntry, errorId: 9);
			return numRuns;
		}

		public static List<string> GetAllDataDbs(string database)
		{
			// Empty dataDb values are filtered out below. The ?? gives an empty list when the
			// query fails.
			var commandText = $"SELECT DISTINCT\t{KeyDataDb} FROM '{TableName}'";

			return SqlUtil.ExecuteReader(
				database, commandText, ErrorFile.RunMinDbEntry, errorId: 11,
				reader =>
				{
					var runsWithData = new List<string>();
					while (reader.Read())
					{
						var runWithData = reader.GetString(0);
						if (!string.IsNullOrEmpty(runWithData))
						{
							runsWithData.Add(runWithData);
						}
					}
					return runsWithData;
				}, exactlyOneRead: false) ?? new List<string>();
		}
	}
}
