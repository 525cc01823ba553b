// Stand-in for Mono.Data.Sqlite: a thin layer over Microsoft.Data.Sqlite that accepts Mono's connection
// strings ("URI=file:path", "Data Source=path;Version=3", ...) and, as Mono does, lets commands take part
// in the connection's open transaction without being given it.
using System;
using System.Data;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
	public sealed class SqliteConnection : IDisposable
	{
		internal readonly Ms.SqliteConnection inner;
		private readonly string _dataSource;
		internal SqliteTransaction currentTransaction;

		public SqliteConnection(string connectionString)
		{
			_dataSource = string.Empty;
			inner = new Ms.SqliteConnection(Translate(connectionString, out _dataSource));
		}

		/// <summary>The database file (or ":memory:") the connection string names.</summary>
		public string DataSource
		{
			get { return _dataSource; }
		}

		/// <summary>Mono's keys become Microsoft.Data.Sqlite's: URI=file:x and Data Source=x give the file,
		/// Read Only and FailIfMissing give the open mode; Version, New, UTF8Encoding, Pooling and the like are
		/// dropped. Like Mono, connections are not pooled, so a closed connection leaves the file free.</summary>
		private static string Translate(string connectionString, out string dataSource)
		{
			dataSource = string.Empty;
			bool readOnly = false;
			bool failIfMissing = false;
			foreach (string part in (connectionString ?? string.Empty).Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq <= 0)
				{
					continue;
				}
				string key = part.Substring(0, eq).Replace(" ", string.Empty).Trim().ToLowerInvariant();
				string value = part.Substring(eq + 1).Trim();
				switch (key)
				{
					case "uri":
						dataSource = StripFileScheme(value);
						break;
					case "datasource":
						dataSource = StripFileScheme(value);
						break;
					case "readonly":
						readOnly = IsTrue(value);
						break;
					case "failifmissing":
						failIfMissing = IsTrue(value);
						break;
				}
			}
			Ms.SqliteConnectionStringBuilder builder = new Ms.SqliteConnectionStringBuilder();
			builder.DataSource = dataSource;
			builder.Mode = readOnly ? Ms.SqliteOpenMode.ReadOnly : (failIfMissing ? Ms.SqliteOpenMode.ReadWrite : Ms.SqliteOpenMode.ReadWriteCreate);
			builder.Pooling = false;
			return builder.ToString();
		}

		private static string StripFileScheme(string value)
		{
			if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return value.Substring("file://".Length);
			}
			if (value.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				return value.Substring("file:".Length);
			}
			return value;
		}

		private static bool IsTrue(string value)
		{
			return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1" || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Opens the database, creating the file when it does not exist (unless FailIfMissing or Read Only).</summary>
		public void Open()
		{
			inner.Open();
		}

		public void Close()
		{
			currentTransaction = null;
			inner.Close();
		}

		public SqliteTransaction BeginTransaction()
		{
			currentTransaction = new SqliteTransaction(this, inner.BeginTransaction());
			return currentTransaction;
		}

		public SqliteCommand CreateCommand()
		{
			return new SqliteCommand(this);
		}

		public void Dispose()
		{
			currentTransaction = null;
			inner.Dispose();
		}

		/// <summary>The transaction still open on this connection, if any.</summary>
		internal Ms.SqliteTransaction ActiveTransaction
		{
			get { return currentTransaction != null && currentTransaction.IsOpen ? currentTransaction.inner : null; }
		}
	}

	public sealed class SqliteTransaction : IDisposable
	{
		internal readonly Ms.SqliteTransaction inner;
		private readonly SqliteConnection _connection;
		private bool _done;

		internal SqliteTransaction(SqliteConnection connection, Ms.SqliteTransaction inner)
		{
			_connection = connection;
			this.inner = inner;
		}

		internal bool IsOpen
		{
			get { return !_done; }
		}

		public void Commit()
		{
			inner.Commit();
			Finish();
		}

		public void Rollback()
		{
			inner.Rollback();
			Finish();
		}

		/// <summary>A transaction disposed without Commit is rolled back.</summary>
		public void Dispose()
		{
			inner.Dispose();
			Finish();
		}

		private void Finish()
		{
			_done = true;
			if (_connection.currentTransaction == this)
			{
				_connection.currentTransaction = null;
			}
		}
	}

	public sealed class SqliteCommand : IDisposable
	{
		private readonly SqliteConnection _connection;
		private readonly Ms.SqliteCommand _inner;
		private readonly SqliteParameterCollection _parameters;

		internal SqliteCommand(SqliteConnection connection)
		{
			_connection = connection;
			_inner = connection.inner.CreateCommand();
			_parameters = new SqliteParameterCollection(_inner.Parameters);
		}

		public string CommandText
		{
			get { return _inner.CommandText; }
			set { _inner.CommandText = value; }
		}

		public SqliteParameterCollection Parameters
		{
			get { return _parameters; }
		}

		private void JoinTransaction()
		{
			_inner.Transaction = _connection.ActiveTransaction;
		}

		public int ExecuteNonQuery()
		{
			JoinTransaction();
			return _inner.ExecuteNonQuery();
		}

		public SqliteDataReader ExecuteReader()
		{
			JoinTransaction();
			return new SqliteDataReader(_inner.ExecuteReader());
		}

		/// <summary>The first column of the first row; null when there is no row.</summary>
		public object ExecuteScalar()
		{
			JoinTransaction();
			return _inner.ExecuteScalar();
		}

		public void Dispose()
		{
			_inner.Dispose();
		}
	}

	public sealed class SqliteParameterCollection
	{
		private readonly Ms.SqliteParameterCollection _inner;

		internal SqliteParameterCollection(Ms.SqliteParameterCollection inner)
		{
			_inner = inner;
		}

		public SqliteParameter Add(string parameterName, DbType parameterType)
		{
			Ms.SqliteParameter parameter = new Ms.SqliteParameter();
			parameter.ParameterName = parameterName;
			parameter.DbType = parameterType;
			_inner.Add(parameter);
			return new SqliteParameter(parameter);
		}

		public SqliteParameter AddWithValue(string parameterName, object value)
		{
			return new SqliteParameter(_inner.AddWithValue(parameterName, value ?? DBNull.Value));
		}
	}

	public sealed class SqliteParameter
	{
		private readonly Ms.SqliteParameter _inner;

		internal SqliteParameter(Ms.SqliteParameter inner)
		{
			_inner = inner;
		}

		public object Value
		{
			get { return _inner.Value; }
			set { _inner.Value = value ?? DBNull.Value; }
		}
	}

	public sealed class SqliteDataReader : IDisposable
	{
		private readonly Ms.SqliteDataReader _inner;

		internal SqliteDataReader(Ms.SqliteDataReader inner)
		{
			_inner = inner;
		}

		public bool Read()
		{
			return _inner.Read();
		}

		public int GetOrdinal(string name)
		{
			return _inner.GetOrdinal(name);
		}

		public string GetString(int i)
		{
			return _inner.GetString(i);
		}

		public int GetInt32(int i)
		{
			return _inner.GetInt32(i);
		}

		public byte GetByte(int i)
		{
			return _inner.GetByte(i);
		}

		/// <summary>Integers are true when not zero.</summary>
		public bool GetBoolean(int i)
		{
			return _inner.GetBoolean(i);
		}

		/// <summary>The column's value (a byte[] for a BLOB, long for an INTEGER...), DBNull for NULL.</summary>
		public object this[string name]
		{
			get { return _inner[name]; }
		}

		public void Dispose()
		{
			_inner.Dispose();
		}
	}
}
