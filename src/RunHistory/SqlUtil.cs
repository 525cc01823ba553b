/*
 * Wraps Mono.Data.Sqlite so that each call opens or reuses a connection and runs one command. Any
 * exception is turned into a LastError.ReturnError call carrying the file, the caller's errorId
 * and an inner id, and a fallback value is returned instead of throwing. The inner id is taken
 * from a RunHistorySqlException when there is one, and is otherwise 0. Callers read results
 * through a useReader callback, or attach parameters through addToCommand. Connection holds either
 * an open SqliteConnection or a URI to open for a single call.
 */
using Mono.Data.Sqlite;
using LansaLix;
using LansaLix.Logging;
using System;
using System.Data;
using System.IO;
using UnityEngine;

namespace RunHistory
{
	public static class SqlUtil
	{
		public sealed class Connection
		{
			public readonly SqliteConnection sqliteConnection;
			public readonly string databaseUri;

			/// <summary>
			/// Reuses a connection that is already open.
			/// </summary>
			public Connection(SqliteConnection sqliteConnection)
			{
				this.sqliteConnection = sqliteConnection;
			}

			/// <summary>
			/// Opens a connection just for the call that uses it.
			/// </summary>
			public Connection(string databaseUri)
			{
				this.databaseUri = databaseUri;
			}
		}

		/// <param name="errorId">Has to be unique within the file.</param>
		public static bool ExecuteNonQuery(
			Connection connection,
			string commandText,
			ErrorFile errorFile,
			int errorId,
			Action<SqliteCommand> addToCommand = null)
		{
			try
			{
				// Only one field is set, depending on the constructor. An existing connection is
				// used as is and left open, while a URI gets a new connection that is disposed
				// after the command.
				if (connection.sqliteConnection != null)
				{
					ExecuteNonQuery(connection.sqliteConnection, commandText, addToCommand);
				}
				else
				{
					using (var sqliteConnection = new SqliteConnection(connection.databaseUri))
					{
						sqliteConnection.Open();
						ExecuteNonQuery(sqliteConnection, commandText, addToCommand);
					}
				}
				return true;
			}
			catch (Exception exception)
			{
				var sqlError = exception as RunHistorySqlException;
				// The inner id is 2 for a missing row or null scalar and 0 for enum read failures
				// or any other exception.
				var innerErrorId = sqlError?.ErrorLoc.id2 ?? 0;
				var errorQuery = new ErrorQuery(connection, commandText);
				return LastError.ReturnError(errorQuery,
					errorFile, errorId, innerErrorId, exception,
					false);
			}
		}

		static void ExecuteNonQuery(
			SqliteConnection sqliteConnection,
			string commandText,
			Action<SqliteCommand> addToCommand)
		{
			using (var sqliteCommand = sqliteConnection.CreateCommand())
			{
				sqliteCommand.CommandText = commandText;
				addToCommand?.Invoke(sqliteCommand);
				sqliteCommand.ExecuteNonQuery();
			}
		}

		/// <param name="errorId">Has to be unique within the file.</param>
		public static bool ExecuteNonQuery(
			string databaseUri,
			string commandText,
			ErrorFile errorFile,
			int errorId,
			Action<SqliteCommand> addToCommand = null)
		{
			return ExecuteNonQuery(
				new Connection(databaseUri), commandText,
				errorFile, errorId, addToCommand);
		}

		/// <param name="errorId">Has to be unique within the file.</param>
		public static T ExecuteReader<T>(
			string databaseUri,
			string commandText,
			ErrorFile errorFile,
			int errorId,
			Func<SqliteDataReader, T> useReader,
			bool exactlyOneRead = true)
		{
			try
			{
				using (var sqliteConnection = new SqliteConnection(databaseUri))
				{
					sqliteConnection.Open();
					using (var sqliteCommand = sqliteConnection.CreateCommand())
					{
						sqliteCommand.CommandText = commandText;
						using (var reader = sqliteCommand.ExecuteReader())
						{
							// When exactlyOneRead is true, the reader is already on the first row
							// before useReader runs, and no row is an error with inner id 2. When
							// it is false, useReader must call Read itself.
							if (exactlyOneRead)
							{
								if (!reader.Read())
								{
									throw RunHistorySqlException.Create(
										new ErrorLoc(errorFile, errorId, 2));
								}
							}
							// Exceptions thrown inside useReader, such as those from the enum
							// readers, are caught by this same handler.
							return useReader(reader);
						}
					}
				}
			}
			catch (Exception exception)
			{
				var sqlError = exception as RunHistorySqlException;
				var innerErrorId = sqlError?.ErrorLoc.id2 ?? 0;
				var errorQuery = new ErrorQuery(databaseUri, commandText);
				return LastError.ReturnError(errorQuery,
					errorFile, errorId, innerErrorId, exception,
					default(T));
			}
		}

		/// <param name="errorId">Has to be unique within the file.</param>
		public static object ExecuteScalar(
			string databaseUri,
			string commandText,
			ErrorFile errorFile,
			int errorId)
		{
			try
			{
				using (var sqliteConnection = new SqliteConnection(databaseUri))
				{
					sqliteConnection.Open();
					using (var sqliteCommand = sqliteConnection.CreateCommand())
					{
						sqliteCommand.CommandText = commandText;
						var ret = sqliteCommand.ExecuteScalar();
						// A null scalar, as from a query that returns no rows, is reported as an
						// error with inner id 2.
						if(ret == null)
						{
							throw RunHistorySqlException.Create(
								new ErrorLoc(errorFile, errorId, 2));
						}
						return ret;
					}
				}
			}
			catch (Exception exception)
			{
				var sqlError = exception as RunHistorySqlException;
				var innerErrorId = sqlError?.ErrorLoc.id2 ?? 0;
				var errorQuery = new ErrorQuery(databaseUri, commandText);
				return LastError.ReturnError(errorQuery,
					errorFile, errorId, innerErrorId, exception,
					default(object));
			}
		}

		/// <param name="errorId">Has to be unique within the file.</param>
		public static int ExecuteScalarInt32(
			string databaseUri,
			string commandText,
			ErrorFile errorFile,
			int errorId)
		{
			var retObj = ExecuteScalar(databaseUri, commandText, errorFile, errorId);
			// A null result, whether from a failed query or an empty result, becomes 0. A value
			// that Convert.ToInt32 rejects is reported with inner id 3.
			if(retObj == null)
			{
				return 0;
			}
			try
			{
				return Convert.ToInt32(retObj);
			}
			catch (Exception exception)
			{
				var errorQuery = new ErrorQuery(databaseUri, commandText);
				return LastError.ReturnError(errorQuery,
					errorFile, errorId, 3, exception,
					default(int));
			}
		}

		public static T ReadEnumFromText<T>(
			SqliteDataReader reader,
			string key, ErrorFile errorFile, int errorId)
			where T : struct
		{
			var entryText = reader.GetString(reader.GetOrdinal(key));
			// The column holds the enum member name as written by its ToString, and text that does
			// not parse throws with inner id 0.
			var success = Enum.TryParse<T>(entryText, out var value);
			if(!success)
			{
				throw RunHistorySqlException.Create(
					new ErrorLoc(errorFile, errorId, 0));
			}
			return value;
		}

		public static T ReadEnumFromByte<T>(
			SqliteDataReader reader,
			string key, ErrorFile errorFile, int errorId)
			where T : struct
		{
			var valueIndex = reader.GetByte(reader.GetOrdinal(key));
			// Values that are not defined members of T throw with inner id 0 instead of being cast
			// blindly.
			if (!Enum.IsDefined(typeof(T), valueIndex))
			{
				throw RunHistorySqlException.Create(
					new ErrorLoc(errorFile, errorId, 0));
			}
			return (T)(object)valueIndex;
		}

		public static int ReadInt32(
			SqliteDataReader reader,
			string key, int defaultColValue)
		{
			try
			{
				// A missing column or unreadable value falls back to defaultColValue instead of
				// throwing.
				return reader.GetInt32(reader.GetOrdinal(key));
			}
			catch (Exception)
			{
				return defaultColValue;
			}
		}

		/// <summary>
		/// Returns false on error (DB file doesn't exist, error executing).
		/// </summary>
		public static bool HasTable(
			string database, string tableName,
			ErrorFile errorFile, int errorId)
		{
			var commandText = $"SELECT name FROM sqlite_master WHERE type = 'table' AND name = '{tableName}'";
			return ExecuteReader(
				database, commandText, errorFile, errorId,
				reader =>
				{
					// Returns true when sqlite_master lists a table with this name.
					return reader.Read();
				}, exactlyOneRead: false);
		}

		/// <summary>
		/// Doubles single quotes so the text can sit inside a quoted SQL literal.
		/// </summary>
		internal static string EscapeText(string text)
		{
			// Null stays null; inside an interpolated string it then becomes an empty literal ''.
			return text?.Replace("'", "''");
		}
	}
}
