// Stands in for the VistaDB engine's ADO.NET provider (VistaDB.Provider), which no package registry
// serves. It hands the work to SQLite through Mono.Data.Sqlite, whose classes are sealed, so these
// wrap them, and maps what VistaDB reads that SQLite reads otherwise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
	public class VistaDBConnection : DbConnection
	{
		private readonly SqliteConnection _connection;

		/// <summary>
		/// SQLite expands |DataDirectory| from the application domain's DataDirectory.
		/// </summary>
		public VistaDBConnection(string connectionString)
		{
			_connection = new SqliteConnection(connectionString);
		}

		internal SqliteConnection SqliteConnection
		{
			get { return _connection; }
		}

		public override string ConnectionString
		{
			get { return _connection.ConnectionString; }
			set { _connection.ConnectionString = value; }
		}

		public override string Database
		{
			get { return _connection.Database; }
		}

		public override string DataSource
		{
			get { return _connection.DataSource; }
		}

		public override string ServerVersion
		{
			get { return _connection.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return _connection.State; }
		}

		public override void ChangeDatabase(string databaseName)
		{
			_connection.ChangeDatabase(databaseName);
		}

		public override void Open()
		{
			_connection.Open();
		}

		public override void Close()
		{
			_connection.Close();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return _connection.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new VistaDBCommand { Connection = this };
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_connection.Dispose();
			base.Dispose(disposing);
		}
	}

	public class VistaDBCommand : DbCommand
	{
		/// <summary>
		/// Removes a bracketed table prefix from DROP INDEX, so DROP INDEX [Orders].IX_Date reaches
		/// SQLite as DROP INDEX IX_Date; SQLite would read the prefix as a schema name, and a table
		/// name not in brackets is left as is.
		/// </summary>
		private static readonly Regex _dropIndexOnTable = new Regex(@"(DROP\s+INDEX\s+)\[(?:[^\]]|\]\])*\]\s*\.\s*", RegexOptions.IgnoreCase);

		/// <summary>
		/// VistaDB's system table, computed from SQLite's catalog: typeid 1 is a table, 2 an index.
		/// SQLite has no named constraints, so none are listed (options 16).
		/// </summary>
		private const string DatabaseSchema = "(SELECT name, CASE type WHEN 'table' THEN 1 ELSE 2 END AS typeid, 0 AS options " +
			"FROM sqlite_master WHERE type IN ('table', 'index') AND name NOT LIKE 'sqlite%')";

		private readonly SqliteCommand _command = new SqliteCommand();
		private readonly VistaDBParameterCollection _parameters = new VistaDBParameterCollection();
		private VistaDBConnection _connection;

		public VistaDBCommand()
		{
		}

		public VistaDBCommand(string commandText, VistaDBConnection connection)
		{
			CommandText = commandText;
			_connection = connection;
		}

		public override string CommandText { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		public override int CommandTimeout
		{
			get { return _command.CommandTimeout; }
			set { _command.CommandTimeout = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set { _connection = (VistaDBConnection)value; }
		}

		protected override DbTransaction DbTransaction { get; set; }

		protected override DbParameterCollection DbParameterCollection
		{
			get { return _parameters; }
		}

		protected override DbParameter CreateDbParameter()
		{
			return new VistaDBParameter();
		}

		public override int ExecuteNonQuery()
		{
			return prepareSqlite().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return prepareSqlite().ExecuteScalar();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return prepareSqlite().ExecuteReader(behavior);
		}

		public override void Prepare()
		{
			prepareSqlite().Prepare();
		}

		public override void Cancel()
		{
			_command.Cancel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_command.Dispose();
			base.Dispose(disposing);
		}

		private SqliteCommand prepareSqlite()
		{
			if (CommandType == CommandType.StoredProcedure)
				throw new NotSupportedException(string.Format(
					"Stored procedure '{0}' refused: the VistaDB stand-in runs on SQLite, which has no stored procedures.", CommandText));

			_command.Connection = _connection == null ? null : _connection.SqliteConnection;
			_command.Transaction = (SqliteTransaction)DbTransaction;
			// VistaDB reads [database schema] and @@IDENTITY itself. Here they become the
			// sqlite_master subquery and last_insert_rowid(), which is the last rowid inserted on
			// this connection. Any other VistaDB-only syntax reaches SQLite unchanged.
			_command.CommandText = _dropIndexOnTable.Replace(CommandText, "$1")
				.Replace("[database schema]", DatabaseSchema)
				.Replace("@@IDENTITY", "last_insert_rowid()");
			_command.Parameters.Clear();
			foreach (VistaDBParameter parameter in _parameters)
				_command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
			return _command;
		}
	}

	public class VistaDBParameter : DbParameter
	{
		private ParameterDirection _direction = ParameterDirection.Input;
		private DataRowVersion _sourceVersion = DataRowVersion.Current;

		public override DbType DbType { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }

		public override ParameterDirection Direction
		{
			get { return _direction; }
			set { _direction = value; }
		}

		public override DataRowVersion SourceVersion
		{
			get { return _sourceVersion; }
			set { _sourceVersion = value; }
		}

		public override void ResetDbType()
		{
			DbType = DbType.AnsiString;
		}
	}

	public class VistaDBParameterCollection : DbParameterCollection
	{
		private readonly List<VistaDBParameter> _items = new List<VistaDBParameter>();

		public override int Count
		{
			get { return _items.Count; }
		}

		public override object SyncRoot
		{
			get { return _items; }
		}

		public override int Add(object value)
		{
			_items.Add((VistaDBParameter)value);
			return _items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (var value in values)
				Add(value);
		}

		public override void Clear()
		{
			_items.Clear();
		}

		public override bool Contains(object value)
		{
			return IndexOf(value) >= 0;
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)_items).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return _items.IndexOf(value as VistaDBParameter);
		}

		public override int IndexOf(string parameterName)
		{
			return _items.FindIndex(parameter => parameter.ParameterName == parameterName);
		}

		public override void Insert(int index, object value)
		{
			_items.Insert(index, (VistaDBParameter)value);
		}

		public override void Remove(object value)
		{
			_items.Remove((VistaDBParameter)value);
		}

		public override void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index)
		{
			return _items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return _items[IndexOf(parameterName)];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			_items[index] = (VistaDBParameter)value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			SetParameter(IndexOf(parameterName), value);
		}
	}

	public class VistaDBRowUpdatingEventArgs : RowUpdatingEventArgs
	{
		public VistaDBRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}

	public class VistaDBRowUpdatedEventArgs : RowUpdatedEventArgs
	{
		public VistaDBRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}

	public class VistaDBDataAdapter : DbDataAdapter
	{
		public VistaDBDataAdapter(string selectCommandText, VistaDBConnection connection)
			: this(new VistaDBCommand(selectCommandText, connection))
		{
		}

		public VistaDBDataAdapter(VistaDBCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		public event EventHandler<VistaDBRowUpdatingEventArgs> RowUpdating;
		public event EventHandler<VistaDBRowUpdatedEventArgs> RowUpdated;

		/// <summary>
		/// The command builder's handler: it runs first, so RowUpdating sees the command it built.
		/// </summary>
		internal event EventHandler<VistaDBRowUpdatingEventArgs> BuilderRowUpdating;

		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new VistaDBRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new VistaDBRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			BuilderRowUpdating?.Invoke(this, (VistaDBRowUpdatingEventArgs)value);
			RowUpdating?.Invoke(this, (VistaDBRowUpdatingEventArgs)value);
		}

		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			RowUpdated?.Invoke(this, (VistaDBRowUpdatedEventArgs)value);
		}
	}

	public class VistaDBCommandBuilder : DbCommandBuilder
	{
		public VistaDBCommandBuilder(VistaDBDataAdapter adapter)
		{
			DataAdapter = adapter;
		}

		/// <summary>
		/// SQLite binds each parameter by its value's type, so no provider type is applied.
		/// </summary>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
		}

		protected override string GetParameterName(int parameterOrdinal)
		{
			return "@p" + parameterOrdinal;
		}

		protected override string GetParameterName(string parameterName)
		{
			return "@" + parameterName;
		}

		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			return GetParameterName(parameterOrdinal);
		}

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			if (adapter == DataAdapter)
				((VistaDBDataAdapter)adapter).BuilderRowUpdating -= handleRowUpdating;
			else
				((VistaDBDataAdapter)adapter).BuilderRowUpdating += handleRowUpdating;
		}

		private void handleRowUpdating(object sender, VistaDBRowUpdatingEventArgs e)
		{
			RowUpdatingHandler(e);
		}
	}
}
