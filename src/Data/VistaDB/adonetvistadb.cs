/*
 * Adapts the library's generic ADO.NET querier to VistaDB by supplying bracket quoting, the
 * identity query, date formatting and VistaDB-typed parameter collections, updaters and
 * transaction scopes. Schema questions are answered by querying the [database schema] table,
 * filtered by typeid and options values. The drop methods first check for existence there, then
 * run bracket-escaped DDL through ExecuteNonQuery.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VistaDB.Provider;
using System.Data;

using Zeta.EnterpriseLibrary.Data.Base;

namespace WeldaZo.Data.VistaDB
{
	/// <summary>
	/// Provides a strongly typed <see cref="AdoNetBaseParameterCollection{TAdoNetBaseParameter}"/> for VistaDB
	/// </summary>
	[ComVisible(false)]
	public class AdoNetVistaDBParameterCollection : AdoNetBaseParameterCollection<VistaDBParameter>
	{
		#region public Constructors
		/// <summary>
		/// Default Constructur.
		/// </summary>
		public AdoNetVistaDBParameterCollection()
		{
		}

		/// <summary>
		/// Constructor with ado.net parameters.
		/// </summary>
		/// <param name="parameters"></param>
		public AdoNetVistaDBParameterCollection(params DbParameter[] parameters)
			: base(parameters)
		{
		}
		#endregion
	}

	/// <summary>
	/// Provides a Database Querier for running queries and providing information about VistaDB databases
	/// </summary>
	/// <remarks>
	/// Provides a Database Querier for running queries and providing information about VistaDB databases
	/// </remarks>
	[ComVisible(false)]
	public sealed class AdoNetVistaDBQuerier
		: AdoNetBaseQuerier<
			VistaDBCommand,
			VistaDBConnection,
			VistaDBDataAdapter,
			VistaDBParameter>
	{
		public AdoNetVistaDBQuerier()
			: base()
		{
			// Gives every instance its own lock object, which is exposed through the LockObject
			// override.
			LockObject = new object();
		}

		public override IAdoNetUpdater CreateUpdater()
		{
			return new AdoNetVistaDBUpdater(this);
		}

		public override string QuotePrefix
		{
			get { return "["; }
		}

		public override string QuoteSuffix
		{
			get { return "]"; }
		}

		protected override string GetIdentitySelectSql(DbConnection connection, string tableName)
		{
			// Both arguments are unused, so the same SQL text serves every table.
			return @"SELECT @@IDENTITY";
		}

		/// <summary>
		/// Gets the table names.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public override string[] GetTableNames(SmartConnectionString connectionString)
		{
			// Each row's name column is trimmed. An empty result or a null table gives null rather
			// than an empty array, so callers must check for null.
			var dt = ExecuteTable(connectionString, "select * from [database schema] where typeid = 1");
			if (dt == null)
				return null;

			var result = new List<string>();

			foreach (DataRow row in dt.Rows)
			{
				string tableName;
				DBHelper.ReadField(out tableName, row["name"]);
				result.Add(tableName.Trim());
			}

			return result.Count > 0 ? result.ToArray() : null;
		}

		/// <summary>
		/// Drops a table column.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="tableName"></param>
		/// <param name="columnName"></param>
		public override void DropTableColumn(SmartConnectionString connectionString, string tableName, string columnName)
		{
			// Quotes are removed first, and any ']' is doubled before the name is wrapped in
			// brackets, so a column named a]b becomes [a]]b]. The ALTER runs only if the column
			// exists, so dropping a missing column does nothing.
			tableName = TrimQuotes(tableName);
			columnName = TrimQuotes(columnName);

			if (ContainsTableColumn(connectionString, tableName, columnName))
			{
				ExecuteNonQuery(connectionString, string.Format(@"ALTER TABLE [{0}]
						DROP COLUMN [{1}]", tableName.Replace("]", "]]"), columnName.Replace("]", "]]")));
			}
		}

		/// <summary>
		/// Drops an index on a table.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="tableName"></param>
		/// <param name="indexName"></param>
		public override void DropIndex(SmartConnectionString connectionString, string tableName, string indexName)
		{
			tableName = TrimQuotes(tableName);
			indexName = TrimQuotes(indexName);

			// Uses the same escaping as DropTableColumn, giving DROP INDEX [table].[index].
			// Nothing runs when the index name is not found.
			if (ContainsIndex(connectionString, tableName, indexName))
			{
				ExecuteNonQuery(connectionString, string.Format(@"DROP INDEX [{0}].[{1}]", tableName.Replace("]", "]]"), indexName.Replace("]", "]]")));
			}
		}

		private string[] getConstraintNames(SmartConnectionString connectionString)
		{
			// Follows the same read, trim and collect pattern as GetTableNames, restricted to rows
			// with typeid 2 and options 16, and returns null when nothing matches.
			var dt = ExecuteTable(connectionString, "select * from [database schema] where typeid = 2 and options = 16");
			if (dt == null)
				return null;

			var result = new List<string>();

			foreach (DataRow row in dt.Rows)
			{
				string constraintName;
				DBHelper.ReadField(out constraintName, row["name"]);
				result.Add(constraintName.Trim());
			}

			return result.Count > 0 ? result.ToArray() : null;
		}

		private string[] getIndexNames(SmartConnectionString connectionString)
		{
			// Differs from getConstraintNames only in the options values it accepts (0 or 4) for
			// the same typeid.
			var dt = ExecuteTable(connectionString, "select * from [database schema] where typeid = 2 and (options = 0 or options = 4)");
			if (dt == null)
				return null;

			var result = new List<string>();

			foreach (DataRow row in dt.Rows)
			{
				string indexName;
				DBHelper.ReadField(out indexName, row["name"]);
				result.Add(indexName.Trim());
			}

			return result.Count > 0 ? result.ToArray() : null;
		}

		public override void DropAllTableConstraints(SmartConnectionString connectionString, string tableName)
		{
		}

		/// <summary>
		/// Checks whether a constraint with the given name exists.
		/// </summary>
		/// <returns>True if the constraint exists.</returns>
		public override bool ContainsConstraint(SmartConnectionString connectionString, string tableName, string constraintName)
		{
			// tableName is not used. The name is compared, ignoring case, with every matching name
			// in the whole database, so a same-named constraint on another table also yields true.
			constraintName = TrimQuotes(constraintName);

			var cn = getConstraintNames(connectionString);
			if (cn == null || cn.Length <= 0)
				return false;

			foreach (var item in cn)
			{
				if (string.Compare(item, constraintName, true) == 0)
					return true;
			}

			return false;
		}

		public override bool ContainsIndex(SmartConnectionString connectionString, string tableName, string indexName)
		{
			// As in ContainsConstraint, the table name is ignored and the comparison is
			// case-insensitive. Each call re-reads the schema table.
			indexName = TrimQuotes(indexName);

			var dbNames = getIndexNames(connectionString);
			if (dbNames == null || dbNames.Length <= 0)
				return false;

			foreach (var item in dbNames)
			{
				if (string.Compare(item, indexName, true) == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Drops a constrain in a given table.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="tableName"></param>
		/// <param name="constraintName"></param>
		public override void DropConstraint(SmartConnectionString connectionString, string tableName, string constraintName)
		{
			tableName = TrimQuotes(tableName);
			constraintName = TrimQuotes(constraintName);

			// Existence is checked by name across the whole database, then the ALTER is issued
			// against the given table with both names bracket-escaped.
			if (ContainsConstraint(connectionString, tableName, constraintName))
			{
				ExecuteNonQuery(connectionString, string.Format(@"ALTER TABLE [{0}] DROP CONSTRAINT [{1}]", tableName.Replace("]", "]]"), constraintName.Replace("]", "]]")));
			}
		}

		public override IAdoNetTransactionScope CreateTransactionScope()
		{
			return new AdoNetVistaDBTransactionScope(this);
		}

		/// <summary>
		/// Creates a VistaDBParameterCollection containing parmeters
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns>VistaDBParameterCollection</returns>
		public override IAdoNetParameterCollection CreateParameterCollection(params DbParameter[] parameters)
		{
			// Wraps the given ADO.NET parameters in the VistaDB-typed collection through its base
			// constructor.
			return new AdoNetVistaDBParameterCollection(parameters);
		}

		public override string FormatDateAndTime(DateTime dateToFormat)
		{
			// Date text comes from the SQL Server formatting helpers, which all three format
			// methods share.
			return DBHelper.FormatSqlServerDateAndTime(dateToFormat);
		}

		public override string FormatDateOnly(DateTime dateToFormat)
		{
			return DBHelper.FormatSqlServerDateOnly(dateToFormat);
		}

		public override string FormatTimeOnly(DateTime dateToFormat)
		{
			return DBHelper.FormatSqlServerTimeOnly(dateToFormat);
		}

		private object _lockObject;
		/// <summary>
		/// Backed by a plain field, so the constructor's assignment is kept and callers may replace
		/// it.
		/// </summary>
		public override object LockObject { get => _lockObject; set => _lockObject = value; }
	}
}
