// Stands in for Zeta.EnterpriseLibrary.Data.Base (Zeta.EnterpriseLibrary is served by no package registry).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;

using Zeta.EnterpriseLibrary.Data.Caching;
using Zeta.EnterpriseLibrary.Data.Common;
using Zeta.EnterpriseLibrary.Data.Sql;
using Zeta.EnterpriseLibrary.Logging;

namespace Zeta.EnterpriseLibrary.Data.Base
{
	/// <summary>
	/// A connection string, with the provider name of the App.config entry that holds it.
	/// </summary>
	public class SmartConnectionString
	{
		public SmartConnectionString(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; private set; }

		/// <summary>
		/// Null when no connectionStrings entry holds this string.
		/// </summary>
		public string ProviderName
		{
			get
			{
				foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
					if (settings.ConnectionString == ConnectionString)
						return settings.ProviderName;
				return null;
			}
		}
	}

	public interface IAdoNetQuerier
	{
		void Initialize(DataCacheManager cacheManager);
		DataCacheManager CacheManager { get; }
		SmartConnectionString ConnectionString { get; set; }
		IAdoNetUpdater CreateUpdater();
		IAdoNetTransactionScope CreateTransactionScope();
		IAdoNetParameterCollection CreateParameterCollection(params DbParameter[] parameters);
		DataTable ExecuteTable(SmartConnectionString connectionString, string sql);
		int ExecuteNonQuery(SmartConnectionString connectionString, string sql);
		string[] GetTableNames(SmartConnectionString connectionString);
		bool ContainsTableColumn(SmartConnectionString connectionString, string tableName, string columnName);
		bool ContainsIndex(SmartConnectionString connectionString, string tableName, string indexName);
		bool ContainsConstraint(SmartConnectionString connectionString, string tableName, string constraintName);
		void DropTableColumn(SmartConnectionString connectionString, string tableName, string columnName);
		void DropIndex(SmartConnectionString connectionString, string tableName, string indexName);
		void DropConstraint(SmartConnectionString connectionString, string tableName, string constraintName);
		void DropAllTableConstraints(SmartConnectionString connectionString, string tableName);
		string FormatDateAndTime(DateTime dateToFormat);
		string FormatDateOnly(DateTime dateToFormat);
		string FormatTimeOnly(DateTime dateToFormat);
	}

	public interface IAdoNetUpdater
	{
		void Open(string sql);
		void Open(string spName, IAdoNetParameterCollection spParameters);
		void Open(SmartConnectionString connectionString, string query);
		void Open(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);
		void Open(IAdoNetTransactionScope transactionScope, string query);
		void Open(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
		void Open(DataCacheInformation cacheInformation, string sql);
		void Open(DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters);
		void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string query);
		void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
		DataSet DataSet { get; }
		DataTable DataTable { get; }
		void Update();
	}

	/// <summary>
	/// A connection with a running transaction. Dispose rolls back what was not committed.
	/// </summary>
	public interface IAdoNetTransactionScope : IDisposable
	{
		DbConnection GetConnection();
		DbTransaction GetTransaction();
		void Commit();
	}

	public interface IAdoNetParameterCollection : IEnumerable<DbParameter>
	{
	}

	public abstract class AdoNetBaseParameterCollection<TParameter> : IAdoNetParameterCollection
		where TParameter : DbParameter
	{
		private readonly List<DbParameter> _parameters = new List<DbParameter>();

		protected AdoNetBaseParameterCollection()
		{
		}

		protected AdoNetBaseParameterCollection(params DbParameter[] parameters)
		{
			_parameters.AddRange(parameters);
		}

		public IEnumerator<DbParameter> GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public abstract class AdoNetBaseTransactionScope<TConnection> : IAdoNetTransactionScope
		where TConnection : DbConnection
	{
		private readonly TConnection _connection;
		private readonly DbTransaction _transaction;
		private bool _committed;

		protected AdoNetBaseTransactionScope(IAdoNetQuerier associatedQuerier)
		{
			_connection = (TConnection)Activator.CreateInstance(typeof(TConnection), associatedQuerier.ConnectionString.ConnectionString);
			_connection.Open();
			_transaction = _connection.BeginTransaction();
		}

		public DbConnection GetConnection()
		{
			return _connection;
		}

		public DbTransaction GetTransaction()
		{
			return _transaction;
		}

		public void Commit()
		{
			_transaction.Commit();
			_committed = true;
		}

		public void Dispose()
		{
			if (!_committed)
				_transaction.Rollback();
			_transaction.Dispose();
			_connection.Dispose();
		}
	}

	public static class DBHelper
	{
		public static void ReadField(out string value, object field)
		{
			value = field == null || field == DBNull.Value ? null : Convert.ToString(field, CultureInfo.InvariantCulture);
		}

		public static string FormatSqlServerDateAndTime(DateTime dateToFormat)
		{
			return dateToFormat.ToString(@"\'yyyy-MM-dd HH:mm:ss\'", CultureInfo.InvariantCulture);
		}

		public static string FormatSqlServerDateOnly(DateTime dateToFormat)
		{
			return dateToFormat.ToString(@"\'yyyy-MM-dd\'", CultureInfo.InvariantCulture);
		}

		public static string FormatSqlServerTimeOnly(DateTime dateToFormat)
		{
			return dateToFormat.ToString(@"\'HH:mm:ss\'", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Runs queries and reads the schema for one provider; the provider's class supplies the
	/// dialect through the abstract members.
	/// </summary>
	public abstract class AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter> : IAdoNetQuerier
		where TCommand : DbCommand, new()
		where TConnection : DbConnection
		where TDataAdapter : DbDataAdapter
		where TParameter : DbParameter
	{
		private static readonly ConnectionSettingsManager _csManager = new ConnectionSettingsManager();

		public static ConnectionSettingsManager CSManager
		{
			get { return _csManager; }
		}

		public DataCacheManager CacheManager { get; private set; }

		public SmartConnectionString ConnectionString { get; set; }

		public abstract object LockObject { get; set; }
		public abstract string QuotePrefix { get; }
		public abstract string QuoteSuffix { get; }

		public void Initialize(DataCacheManager cacheManager)
		{
			CacheManager = cacheManager;
		}

		public abstract IAdoNetUpdater CreateUpdater();
		public abstract IAdoNetTransactionScope CreateTransactionScope();
		public abstract IAdoNetParameterCollection CreateParameterCollection(params DbParameter[] parameters);
		protected abstract string GetIdentitySelectSql(DbConnection connection, string tableName);
		public abstract string[] GetTableNames(SmartConnectionString connectionString);
		public abstract bool ContainsIndex(SmartConnectionString connectionString, string tableName, string indexName);
		public abstract bool ContainsConstraint(SmartConnectionString connectionString, string tableName, string constraintName);
		public abstract void DropTableColumn(SmartConnectionString connectionString, string tableName, string columnName);
		public abstract void DropIndex(SmartConnectionString connectionString, string tableName, string indexName);
		public abstract void DropConstraint(SmartConnectionString connectionString, string tableName, string constraintName);
		public abstract void DropAllTableConstraints(SmartConnectionString connectionString, string tableName);
		public abstract string FormatDateAndTime(DateTime dateToFormat);
		public abstract string FormatDateOnly(DateTime dateToFormat);
		public abstract string FormatTimeOnly(DateTime dateToFormat);

		public DataTable ExecuteTable(SmartConnectionString connectionString, string sql)
		{
			var table = new DataTable();
			execute(connectionString, sql, command =>
			{
				using (var adapter = (TDataAdapter)Activator.CreateInstance(typeof(TDataAdapter), command))
					adapter.Fill(table);
				return table;
			});
			return table;
		}

		public int ExecuteNonQuery(SmartConnectionString connectionString, string sql)
		{
			var count = 0;
			execute(connectionString, sql, command => { count = command.ExecuteNonQuery(); return null; });
			return count;
		}

		public bool ContainsTableColumn(SmartConnectionString connectionString, string tableName, string columnName)
		{
			var table = ExecuteTable(connectionString, string.Format("SELECT * FROM {0}{1}{2} WHERE 1 = 0", QuotePrefix,
				TrimQuotes(tableName).Replace(QuoteSuffix, QuoteSuffix + QuoteSuffix), QuoteSuffix));
			return table.Columns.Contains(TrimQuotes(columnName));
		}

		/// <summary>
		/// Strips the quote prefix and suffix around a name, e.g. "[a]]b]" gives "a]b".
		/// </summary>
		protected string TrimQuotes(string name)
		{
			if (name == null || name.Length < QuotePrefix.Length + QuoteSuffix.Length || !name.StartsWith(QuotePrefix) || !name.EndsWith(QuoteSuffix))
				return name;
			return name.Substring(QuotePrefix.Length, name.Length - QuotePrefix.Length - QuoteSuffix.Length)
				.Replace(QuoteSuffix + QuoteSuffix, QuoteSuffix);
		}

		/// <summary>
		/// One bare name is a stored procedure, anything else SQL text.
		/// </summary>
		public static CommandType DetectCommandType(string text)
		{
			return Regex.IsMatch(text ?? string.Empty, @"^\s*[\w\.\[\]]+\s*$") ? CommandType.StoredProcedure : CommandType.Text;
		}

		public static void TraceSql(string sql, bool starting, DataTable table)
		{
			LogCentral.Current.LogInfo(string.Format("SQL {0}{1}: {2}", starting ? "starting" : "finished",
				!starting && table != null ? string.Format(" ({0} rows)", table.Rows.Count) : string.Empty, sql));
		}

		public static void TraceSql(DbCommand command, bool starting, DataTable table)
		{
			TraceSql(command.CommandText, starting, table);
		}

		public static void TraceSqlError(string sql, Exception exception)
		{
			LogCentral.Current.LogError(string.Format("SQL failed: {0}", sql), exception);
		}

		public static void TraceSqlError(DbCommand command, Exception exception)
		{
			TraceSqlError(command.CommandText, exception);
		}

		private void execute(SmartConnectionString connectionString, string sql, Func<DbCommand, DataTable> run)
		{
			sql = CSManager.CheckGet(connectionString).ReplaceQueryBoolean(sql);
			TraceSql(sql, true, null);
			DataTable table;
			try
			{
				lock (LockObject)
					using (var connection = (TConnection)Activator.CreateInstance(typeof(TConnection), connectionString.ConnectionString))
					using (var command = new TCommand { Connection = connection, CommandText = sql })
					{
						connection.Open();
						table = run(command);
					}
			}
			catch (Exception exception)
			{
				TraceSqlError(sql, exception);
				throw;
			}
			TraceSql(sql, false, table);
		}
	}

	/// <summary>
	/// Opens a query into a DataSet and writes the changed rows back. The provider's class opens
	/// the adapter and command builder; this base applies the settings and reads identities back.
	/// </summary>
	public abstract class AdoNetBaseUpdater<TCommand, TConnection, TDataAdapter, TParameter> : IAdoNetUpdater
		where TCommand : DbCommand
		where TConnection : DbConnection
		where TDataAdapter : DbDataAdapter
		where TParameter : DbParameter
	{
		private readonly IAdoNetQuerier _querier;
		private readonly AdoNetUpdaterInformation _updaterInformation;
		private DataCacheManager _cacheManager;
		private DataCacheInformation _cacheInformation;
		private IAdoNetTransactionScope _transactionScope;
		private DbDataAdapter _dataAdapter;
		private DataSet _dataSet;
		protected string _query;
		protected TCommand _command;

		protected AdoNetBaseUpdater(IAdoNetQuerier associatedQuerier)
		{
			_querier = associatedQuerier;
		}

		protected AdoNetBaseUpdater(IAdoNetQuerier associatedQuerier, AdoNetUpdaterInformation updaterInformation)
			: this(associatedQuerier)
		{
			_updaterInformation = updaterInformation;
		}

		public abstract object LockObject { get; set; }
		public abstract string QuotePrefix { get; }
		public abstract string QuoteSuffix { get; }

		public SmartConnectionString ConnectionString { get; protected set; }
		public DbConnection Connection { get; protected set; }
		public DbCommandBuilder CommandBuilder { get; protected set; }

		public DbDataAdapter DataAdapter
		{
			get { return _dataAdapter; }
			protected set
			{
				_dataAdapter = value;
				// The keys are read with the data, so that a new row's identity can be written back.
				_dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
			}
		}

		/// <summary>
		/// With cache information, the opened data is kept in the cache under its area.
		/// </summary>
		public DataSet DataSet
		{
			get { return _dataSet; }
			protected set
			{
				_dataSet = value;
				var cacheManager = _cacheManager ?? _querier.CacheManager;
				if (value != null && _cacheInformation != null && cacheManager != null)
					cacheManager.Add(_cacheInformation, value);
			}
		}

		public DataTable DataTable
		{
			get { return GetTableFromDataSet(DataSet); }
		}

		public void Initialize(DataCacheManager cacheManager, DataCacheInformation cacheInformation)
		{
			_cacheManager = cacheManager;
			_cacheInformation = cacheInformation;
		}

		public void Initialize(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope)
		{
			_cacheInformation = cacheInformation;
			_transactionScope = transactionScope;
		}

		public void AssociateWithTransactionScope(IAdoNetTransactionScope transactionScope)
		{
			_transactionScope = transactionScope;
		}

		public void Open(string sql)
		{
			Open(_querier.ConnectionString, sql);
		}

		public void Open(string spName, IAdoNetParameterCollection spParameters)
		{
			Open(_querier.ConnectionString, spName, spParameters);
		}

		public abstract void Open(SmartConnectionString connectionString, string query);
		public abstract void Open(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);
		public abstract void Open(IAdoNetTransactionScope transactionScope, string query);
		public abstract void Open(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
		public abstract void Open(DataCacheInformation cacheInformation, string sql);
		public abstract void Open(DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters);
		public abstract void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string query);
		public abstract void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
		protected abstract string GetIdentitySelectSql(DbConnection connection, string tableName);

		/// <summary>
		/// Writes the changed rows of the opened table back.
		/// </summary>
		public void Update()
		{
			lock (LockObject)
				DataAdapter.Update(DataTable);
		}

		protected void ApplySettingsToCommandBuilder()
		{
			CommandBuilder.QuotePrefix = QuotePrefix;
			CommandBuilder.QuoteSuffix = QuoteSuffix;
			if (_updaterInformation != null)
				CommandBuilder.SetAllValues = _updaterInformation.SetAllValues;
		}

		protected static DataTable GetTableFromDataSet(DataSet dataSet)
		{
			return dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
		}

		/// <summary>
		/// Runs each write in the associated transaction, when there is one.
		/// </summary>
		protected void HandleRowUpdating(RowUpdatingEventArgs e)
		{
			if (_transactionScope != null && e.Command != null)
				e.Command.Transaction = _transactionScope.GetTransaction();
		}

		/// <summary>
		/// After an insert, reads the new identity on the same connection into the row's key.
		/// </summary>
		protected void HandleRowUpdated(RowUpdatedEventArgs e)
		{
			var key = e.Row.Table.PrimaryKey;
			if (e.StatementType != StatementType.Insert || e.Status != UpdateStatus.Continue || key.Length != 1)
				return;

			var connection = (DbConnection)e.Command.Connection;
			using (var command = connection.CreateCommand())
			{
				command.Transaction = (DbTransaction)e.Command.Transaction;
				command.CommandText = GetIdentitySelectSql(connection, e.Row.Table.TableName);
				var identity = command.ExecuteScalar();
				if (identity != null && identity != DBNull.Value)
					e.Row[key[0]] = Convert.ChangeType(identity, key[0].DataType, CultureInfo.InvariantCulture);
			}
		}
	}
}
