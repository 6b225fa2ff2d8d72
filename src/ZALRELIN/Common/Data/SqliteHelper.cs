/*
 * Wraps one SQLite connection and runs queries, scalar reads, batched statements and transactions
 * on it, opening it lazily inside PrepareCommand or just before use. The first constructor checks
 * the file header to decide whether a password is applied, retrying once on failure. Row-level
 * saves go through a per-table cache of adapter, table and DataSerializer that is built on first
 * use and reused until Dispose. Locked methods serialize on the instance, while the adapter-based
 * update methods and ExecuteQuery run without the lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Common.Data;

public sealed class SqliteHelper : IDisposable
{
	/// <summary>
	/// Holds a table's adapter, its working DataTable and the serializer bound to that table;
	/// Release disposes the table and adapter but not the serializer.
	/// </summary>
	private class CacheEntry
	{
		public DataTable Table;

		public SQLiteDataAdapter Adapter;

		public DataSerializer Serializer;

		public void Release()
		{
			Table.Dispose();
			Table = null;
			Adapter.Dispose();
			Adapter = null;
		}
	}

	private SQLiteConnection _connection;

	/// <summary>
	/// Set by the header check in the password constructor, and set to true without checking in the
	/// date-format constructor.
	/// </summary>
	private bool _exists;

	private Dictionary<string, CacheEntry> _cache = new Dictionary<string, CacheEntry>();

	/// <summary>
	/// Parses DataSource back out of the current connection string and checks the disk; any
	/// failure, including a released connection, yields false.
	/// </summary>
	public bool DataBaseExists
	{
		get
		{
			try
			{
				var connectionStringBuilder = new SQLiteConnectionStringBuilder(_connection.ConnectionString);
				return File.Exists(connectionStringBuilder.DataSource);
			}
			catch
			{
			}
			return false;
		}
	}

	public bool Exists => _exists;

	public SQLiteConnection Connection => _connection;

	public SqliteHelper(string src, string password, bool pooling)
	{
		// Two passes at most: a non-SQLite exception on the first pass waits 200 ms and retries,
		// and the same on the second pass is rethrown.
		for (int i = 0; i < 2; i++)
		{
			try
			{
				// IsEncryptedDB also reports whether the file exists. A plain or missing file
				// clears the password, so a password is applied to the connection string only for
				// an existing file whose header does not match the plain format.
				var isEncrypted = IsEncryptedDB(src, out _exists);
				if (!isEncrypted || !_exists)
				{
					password = string.Empty;
				}
				var connectionStringBuilder = new SQLiteConnectionStringBuilder();
				connectionStringBuilder.DataSource = src;
				if (!string.IsNullOrEmpty(password))
				{
					connectionStringBuilder.Password = password;
				}
				connectionStringBuilder.Pooling = pooling;
				_connection = new SQLiteConnection(connectionStringBuilder.ToString());
				if (_exists && !isEncrypted && !string.IsNullOrEmpty(password))
				{
					_connection.Close();
					_connection = OpenAndChangePassword(src, password, pooling);
				}
			}
			catch (SQLiteException ex)
			{
				// NotADb with a password means the header check and the real file state
				// disagree, so the file is opened with the password and re-keyed, and the loop
				// retries once more. Every other SQLite error is rethrown at once.
				if (ex.ResultCode == SQLiteErrorCode.NotADb && !string.IsNullOrEmpty(password))
				{
					_connection = OpenAndChangePassword(src, password, pooling);
					continue;
				}
				throw;
			}
			catch (Exception)
			{
				if (i >= 2 - 1)
				{
					throw;
				}
				Thread.Sleep(200);
				continue;
			}
			// Leaves the loop after a pass with no exception.
			break;
		}
	}

	public SqliteHelper(string src)
		: this(src, string.Empty, false)
	{
	}

	public SqliteHelper(string src, SQLiteDateFormats dateTimeFormat, DateTimeKind dateTimeKind)
		: this(src, dateTimeFormat, dateTimeKind, SQLiteJournalModeEnum.Default)
	{
	}

	/// <summary>
	/// Skips the header check; FailIfMissing makes Open throw when the file is absent, and pooling
	/// is always off here.
	/// </summary>
	public SqliteHelper(string src, SQLiteDateFormats dateTimeFormat, DateTimeKind dateTimeKind, SQLiteJournalModeEnum journalMode)
	{
		_exists = true;
		var connectionStringBuilder = new SQLiteConnectionStringBuilder();
		connectionStringBuilder.DataSource = src;
		connectionStringBuilder.Pooling = false;
		connectionStringBuilder.FailIfMissing = true;
		connectionStringBuilder.DateTimeFormat = dateTimeFormat;
		connectionStringBuilder.DateTimeKind = dateTimeKind;
		connectionStringBuilder.JournalMode = journalMode;
		_connection = new SQLiteConnection(connectionStringBuilder.ToString());
	}

	~SqliteHelper()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Close()
	{
		Dispose();
	}

	/// <summary>
	/// Only the explicit Dispose path releases anything; the finalizer path does nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (_cache != null)
			{
				foreach (KeyValuePair<string, CacheEntry> item in _cache)
				{
					item.Value.Release();
				}
				// Setting the cache to null and the connection to null makes later PrepareCommand
				// calls throw DataException.
				_cache = null;
			}
			SQLiteConnection connection = _connection;
			if (connection != null)
			{
				connection.Close();
				connection.Dispose();
				_connection = null;
			}
		}
	}

	/// <summary>
	/// Reads the first characters of the file as UTF-8 and compares them with the plain SQLite
	/// header; a match means not encrypted. Files no longer than the header, missing files and read
	/// errors all return false.
	/// </summary>
	public static bool IsEncryptedDB(string path, out bool exists)
	{
		if (exists = File.Exists(path))
		{
			try
			{
				using var fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				if (fileStream.Length > SQLite.SQLITE_DB_FORMAT.Length)
				{
					var binaryReader = new BinaryReader(fileStream, System.Text.Encoding.UTF8);
					var value = binaryReader.ReadChars(SQLite.SQLITE_DB_FORMAT.Length);
					var strA = new string(value);
					return !string.Equals(strA, SQLite.SQLITE_DB_FORMAT);
				}
			}
			catch (Exception)
			{
			}
		}
		return false;
	}

	private static SQLiteConnection OpenAndChangePassword(string src, string password, bool pooling)
	{
		var connectionStringBuilder = new SQLiteConnectionStringBuilder();
		connectionStringBuilder.DataSource = src;
		if (!string.IsNullOrEmpty(password))
		{
			connectionStringBuilder.Password = password;
		}
		connectionStringBuilder.Pooling = pooling;
		var connection = new SQLiteConnection(connectionStringBuilder.ToString());
		connection.Open();
		// Re-keys the opened file with the same password and returns the connection still open.
		connection.ChangePassword(password);
		return connection;
	}

	/// <summary>
	/// Parameters are cleared first so a reused command, as in ExecuteTransaction, does not keep
	/// the previous statement's values. Timeout is 30 seconds.
	/// </summary>
	private void PrepareCommand(SQLiteCommand command, string cmdText, params SQLiteParameter[] parameters)
	{
		if (_connection != null)
		{
			command.Parameters.Clear();
			command.Connection = _connection;
			command.CommandText = cmdText;
			command.CommandTimeout = 30;
			if (parameters != null)
			{
				command.Parameters.AddRange(parameters);
			}
			if (_connection.State != ConnectionState.Open)
			{
				_connection.Open();
			}
			return;
		}
		throw new DataException("数据库未打开！");
	}

	/// <summary>
	/// Holds the lock for the whole fill so no other locked call uses the shared connection
	/// meanwhile.
	/// </summary>
	public DataTable ExecuteDataTable(string cmdText, params SQLiteParameter[] p)
	{
		lock (this)
		{
			using var command = new SQLiteCommand();
			PrepareCommand(command, cmdText, p);
			var adapter = new SQLiteDataAdapter(command);
			var dataTable = new DataTable();
			adapter.Fill(dataTable);
			return dataTable;
		}
	}

	public DataTable ExecuteDataTable(string cmdText)
	{
		return ExecuteDataTable(cmdText, null);
	}

	/// <summary>
	/// The filled table is disposed once DataSerializer has produced the list.
	/// </summary>
	public List<T> ExecuteDataList<T>(string cmdText, params SQLiteParameter[] p)
	{
		using var dataTable = ExecuteDataTable(cmdText, p);
		if (dataTable == null)
		{
			return null;
		}
		var dataSerializer = new DataSerializer(typeof(T), dataTable);
		return dataSerializer.Deserialize<T>();
	}

	public List<T> ExecuteDataList<T>(string cmdText)
	{
		return ExecuteDataList<T>(cmdText, null);
	}

	/// <summary>
	/// Returns the first mapped row, or default(T) when the query yields none.
	/// </summary>
	public T ExecuteDataItem<T>(string cmdText, params SQLiteParameter[] p)
	{
		var list = ExecuteDataList<T>(cmdText, p);
		if (list != null && list.Count > 0)
		{
			return list[0];
		}
		return default(T);
	}

	public T ExecuteDataItem<T>(string cmdText)
	{
		return ExecuteDataItem<T>(cmdText, null);
	}

	/// <summary>
	/// Casts the first column of each row straight to T; an unboxing cast does no conversion, so T
	/// must match the boxed column type exactly.
	/// </summary>
	public List<T> ExecuteList<T>(string cmdText, params SQLiteParameter[] p)
	{
		var list = new List<T>();
		using (var dataTable = ExecuteDataTable(cmdText, p))
		{
			if (dataTable != null)
			{
				foreach (DataRow row in dataTable.Rows)
				{
					list.Add((T)row[0]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Text not starting with "SELECT " is taken as a table name and quoted, so my"tab becomes
	/// SELECT * FROM "my""tab".
	/// </summary>
	private SQLiteDataAdapter CreateAdapter(string tableOrQuery)
	{
		var text = tableOrQuery;
		if (!text.StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase))
		{
			text = $"SELECT * FROM \"{tableOrQuery.Replace("\"", "\"\"")}\"";
		}
		var command = new SQLiteCommand(text, _connection);
		var adapter = new SQLiteDataAdapter(command);
		var commandBuilder = new SQLiteCommandBuilder(adapter);
		// OverwriteChanges matches rows by key only, and SetAllValues false makes UPDATE write
		// only changed columns.
		commandBuilder.ConflictOption = ConflictOption.OverwriteChanges;
		commandBuilder.SetAllValues = false;
		adapter.InsertCommand = commandBuilder.GetInsertCommand(true);
		// Delete and update commands need key information from the query; if the builder cannot
		// make them, the error is logged and only inserts are available.
		try
		{
			adapter.DeleteCommand = commandBuilder.GetDeleteCommand(true);
			adapter.UpdateCommand = commandBuilder.GetUpdateCommand(true);
		}
		catch (Exception ex)
		{
			Loger.WriteLine("Not Support Primary Key of Insert/Delete/Update：", ex);
		}
		return adapter;
	}

	private SQLiteDataAdapter GetAdapter(string tableName, Type type)
	{
		var entry = GetCacheEntry(tableName, type);
		return entry.Adapter;
	}

	/// <summary>
	/// Entries are keyed by table name alone, so the serializer keeps the type of the first call
	/// for that name. A cached table is cleared before reuse, while a new one is filled with the
	/// current rows.
	/// </summary>
	private CacheEntry GetCacheEntry(string tableName, Type type)
	{
		if (_cache.TryGetValue(tableName, out var value))
		{
			value.Table.Clear();
		}
		else
		{
			value = new CacheEntry();
			value.Adapter = CreateAdapter(tableName);
			value.Table = new DataTable();
			value.Adapter.Fill(value.Table);
			value.Serializer = new DataSerializer(type, value.Table);
			_cache.Add(tableName, value);
		}
		return value;
	}

	/// <summary>
	/// Saves the caller's table through the cached adapter. Errors are logged and return 0, the
	/// same result as no changed rows.
	/// </summary>
	public int UpdateDataTable(string tableName, DataTable table)
	{
		var adapter = GetAdapter(tableName, null);
		if (_connection.State != ConnectionState.Open)
		{
			_connection.Open();
		}
		try
		{
			return adapter.Update(table);
		}
		catch (Exception ex)
		{
			Loger.Write("更新表出现错误", ex);
			return 0;
		}
	}

	public int UpdateDataTable(string tableName, DataRow[] rows)
	{
		var adapter = GetAdapter(tableName, null);
		if (_connection.State != ConnectionState.Open)
		{
			_connection.Open();
		}
		try
		{
			return adapter.Update(rows);
		}
		catch (Exception ex)
		{
			Loger.Write("更新表出现错误", ex);
			return 0;
		}
	}

	public int UpdateDataTable(string tableName, DataRow row)
	{
		return UpdateDataTable(tableName, new DataRow[1] { row });
	}

	public int UpdateTableByDataItem(string tableName, DataItemState itemState, object currentData)
	{
		return UpdateTableByDataItem(tableName, itemState, null, currentData);
	}

	/// <summary>
	/// The type comes from originalData first, then currentData, and stays null when both are null.
	/// </summary>
	public int UpdateTableByDataItem(string tableName, DataItemState itemState, object originalData, object currentData)
	{
		Type type = null;
		if (originalData != null)
		{
			type = originalData.GetType();
		}
		else if (currentData != null)
		{
			type = currentData.GetType();
		}
		var entry = GetCacheEntry(tableName, type);
		// The serializer writes the item into the cached table with the given state, and the whole
		// table is then pushed through the adapter.
		entry.Serializer.Serialize(originalData, currentData, itemState);
		if (_connection.State != ConnectionState.Open)
		{
			_connection.Open();
		}
		try
		{
			return entry.Adapter.Update(entry.Table);
		}
		catch (Exception ex)
		{
			Loger.Write("更新表出现错误", ex);
			return 0;
		}
	}

	public int UpdateDataList<T>(string tableName, IList<T> dataList)
	{
		var entry = GetCacheEntry(tableName, typeof(T));
		// The serialized rows are saved through the same cached adapter.
		var table = entry.Serializer.Serialize(dataList);
		if (_connection.State != ConnectionState.Open)
		{
			_connection.Open();
		}
		try
		{
			return entry.Adapter.Update(table);
		}
		catch (Exception ex)
		{
			Loger.Write("更新表出现错误", ex);
			return 0;
		}
	}

	public int ExecuteNonQuery(string cmdText, params SQLiteParameter[] p)
	{
		lock (this)
		{
			using var command = new SQLiteCommand();
			PrepareCommand(command, cmdText, p);
			return command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Every statement receives the same parameter array. Any failure rolls all of them back and
	/// returns -1; otherwise the sum of affected rows.
	/// </summary>
	public int ExecuteNonQuery(string[] cmdTexts, params SQLiteParameter[] p)
	{
		lock (this)
		{
			var rowCount = 0;
			if (_connection.State != ConnectionState.Open)
			{
				_connection.Open();
			}
			using var transaction = _connection.BeginTransaction();
			try
			{
				foreach (string cmdText in cmdTexts)
				{
					using var command = new SQLiteCommand();
					command.Transaction = transaction;
					PrepareCommand(command, cmdText, p);
					rowCount += command.ExecuteNonQuery();
				}
				transaction.Commit();
			}
			catch (Exception ex)
			{
				Loger.Write(ex);
				transaction.Rollback();
				rowCount = -1;
			}
			finally
			{
				transaction.Dispose();
			}
			return rowCount;
		}
	}

	/// <summary>
	/// Uses no lock and swallows errors after logging, so a failure returns an empty or partly
	/// filled table instead of throwing.
	/// </summary>
	public DataTable ExecuteQuery(string sql)
	{
		SQLiteDataAdapter adapter = null;
		var dataTable = new DataTable();
		try
		{
			using (_connection.CreateCommand())
			{
				if (_connection.State != ConnectionState.Open)
				{
					_connection.Open();
				}
				adapter = new SQLiteDataAdapter(sql, _connection);
				adapter.Fill(dataTable);
			}
		}
		catch (Exception ex)
		{
			Loger.Write(ex);
		}
		finally
		{
			adapter?.Dispose();
		}
		return dataTable;
	}

	/// <summary>
	/// last_insert_rowid is per connection, so this reflects inserts made through this helper's
	/// single connection.
	/// </summary>
	public long GetLastInsertRowId()
	{
		return ExecuteInt64Scalar("SELECT last_insert_rowid()");
	}

	public int ExecuteNonQuery(string cmdText)
	{
		return ExecuteNonQuery(cmdText, null);
	}

	public SQLiteDataReader ExecuteReader(string cmdText, params SQLiteParameter[] p)
	{
		lock (this)
		{
			using var command = new SQLiteCommand();
			PrepareCommand(command, cmdText, p);
			// CloseConnection means closing the returned reader also closes the shared connection;
			// the next PrepareCommand reopens it.
			return command.ExecuteReader(CommandBehavior.CloseConnection);
		}
	}

	public object ExecuteScalar(string cmdText, params SQLiteParameter[] p)
	{
		lock (this)
		{
			using var command = new SQLiteCommand();
			PrepareCommand(command, cmdText, p);
			var obj = command.ExecuteScalar();
			// DBNull is turned into null, so callers never see DBNull from here.
			if (obj is DBNull)
			{
				return null;
			}
			return obj;
		}
	}

	public object ExecuteScalar(string cmdText)
	{
		return ExecuteScalar(cmdText, null);
	}

	public int ExecuteIntScalar(string cmdText, params SQLiteParameter[] p)
	{
		var obj = ExecuteScalar(cmdText, p);
		if (obj is DBNull)
		{
			return 0;
		}
		// A null result becomes 0 through Convert.ToInt32.
		return Convert.ToInt32(obj);
	}

	public long ExecuteInt64Scalar(string cmdText)
	{
		var obj = ExecuteScalar(cmdText, null);
		if (obj is DBNull)
		{
			return 0L;
		}
		return Convert.ToInt64(obj);
	}

	public string ExecuteStringScalar(string cmdText)
	{
		var obj = ExecuteScalar(cmdText, null);
		if (obj is DBNull)
		{
			return string.Empty;
		}
		// A null result becomes an empty string through Convert.ToString.
		return Convert.ToString(obj);
	}

	public bool TableExists(string tableName)
	{
		// Counts rows in sqlite_master with the name bound as a parameter; 1 means the table
		// exists.
		return Convert.ToInt32(ExecuteScalar("select count(*) from sqlite_master where type='table' and name=@name", new SQLiteParameter("@name", tableName))) > 0;
	}

	public bool ExecuteTransaction(string[] cmdArray)
	{
		return ExecuteTransaction(cmdArray, null);
	}

	/// <summary>
	/// ps is indexed in step with cmdArray, so ps[i] belongs to cmdArray[i]. A failing statement
	/// rolls back all earlier ones and returns false without rethrowing.
	/// </summary>
	public bool ExecuteTransaction(string[] cmdArray, SQLiteParameter[][] ps)
	{
		if (cmdArray == null)
		{
			return false;
		}
		lock (this)
		{
			using var command = _connection.CreateCommand();
			if (_connection.State != ConnectionState.Open)
			{
				_connection.Open();
			}
			var transaction = _connection.BeginTransaction();
			command.Transaction = transaction;
			try
			{
				for (var i = 0; i < cmdArray.Length; i++)
				{
					if (ps == null)
					{
						PrepareCommand(command, cmdArray[i], null);
					}
					else
					{
						PrepareCommand(command, cmdArray[i], ps[i]);
					}
					command.ExecuteNonQuery();
				}
				transaction.Commit();
				return true;
			}
			catch
			{
				transaction.Rollback();
				return false;
			}
			finally
			{
				transaction.Dispose();
			}
		}
	}

	/// <summary>
	/// Runs the statements but leaves the transaction open and returns it; the caller must commit
	/// or roll back and dispose it. On failure it rolls back, disposes and rethrows.
	/// </summary>
	public SQLiteTransaction Execute(string[] cmdArray, SQLiteParameter[][] ps)
	{
		if (cmdArray == null)
		{
			return null;
		}
		lock (this)
		{
			using var command = _connection.CreateCommand();
			if (_connection.State != ConnectionState.Open)
			{
				_connection.Open();
			}
			var transaction = _connection.BeginTransaction();
			command.Transaction = transaction;
			try
			{
				for (var i = 0; i < cmdArray.Length; i++)
				{
					if (ps == null)
					{
						PrepareCommand(command, cmdArray[i], null);
					}
					else
					{
						PrepareCommand(command, cmdArray[i], ps[i]);
					}
					command.ExecuteNonQuery();
				}
			}
			catch
			{
				transaction.Rollback();
				transaction.Dispose();
				throw;
			}
			return transaction;
		}
	}
}
