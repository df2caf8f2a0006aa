/*
 * Runs the VistaDB querier and updater on a database file that each test instance creates in its
 * own temporary folder, which Dispose deletes. The constructor sets the querier up and creates an
 * Items table with one index and one seeded row. Every test checks its outcome through read, plain
 * SQL over the same querier, so it sees what reached the file.
 */
using System;
using System.Data;
using System.IO;
using VistaDB.Provider;
using WeldaZo.Data;
using Xunit;
using Zeta.EnterpriseLibrary.Data.Base;
using Zeta.EnterpriseLibrary.Data.Caching;

namespace BackupValidator.Tests
{
	/// <summary>
	/// The VistaDB querier and updater, set up as the program sets them up, on a fresh database file.
	/// </summary>
	public class DataTests : IDisposable
	{
		private readonly TempFolder _folder = new TempFolder();
		private readonly SmartConnectionString _connectionString;
		private readonly IAdoNetQuerier _querier;

		public DataTests()
		{
			_connectionString = new SmartConnectionString("Data Source=" + Path.Combine(_folder.Path, "test.db"));
			_querier = new FennonorConnectionStringInfo(_connectionString).CreateQuerierInstance();
			// Initialize runs before any statement does, and each later call still passes the
			// connection string explicitly.
			_querier.Initialize(new DataCacheManager());
			_querier.ConnectionString = _connectionString;
			// One batch builds the schema the tests need: Obsolete exists only to be dropped, the
			// index is there to be found and then dropped, and the seeded row leaves Obsolete null
			// and sets Created as text.
			_querier.ExecuteNonQuery(_connectionString, @"CREATE TABLE [Items] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] TEXT, [Obsolete] INTEGER, [Created] TEXT);
				CREATE INDEX [IX_Items_Name] ON [Items] ([Name]);
				INSERT INTO [Items] ([Name], [Created]) VALUES ('first', '2026-01-01 00:00:00')");
		}

		public void Dispose()
		{
			_folder.Dispose();
		}

		private DataTable read(string sql)
		{
			return _querier.ExecuteTable(_connectionString, sql);
		}

		[Fact]
		public void QuerierReadsAndChangesTheSchema()
		{
			Assert.Equal(new[] { "Items" }, _querier.GetTableNames(_connectionString));
			Assert.True(_querier.ContainsIndex(_connectionString, "Items", "[IX_Items_Name]"));
			Assert.False(_querier.ContainsIndex(_connectionString, "Items", "IX_Missing"));
			// The primary key is declared inline without a name, so no constraint called PK_Items
			// is expected.
			Assert.False(_querier.ContainsConstraint(_connectionString, "Items", "PK_Items"));

			_querier.DropIndex(_connectionString, "[Items]", "IX_Items_Name");
			_querier.DropTableColumn(_connectionString, "Items", "[Obsolete]");
			// Table and column names may come bracketed or bare, and dropping a column that does
			// not exist must not throw.
			_querier.DropTableColumn(_connectionString, "Items", "Missing");

			Assert.False(_querier.ContainsIndex(_connectionString, "Items", "IX_Items_Name"));
			Assert.False(_querier.ContainsTableColumn(_connectionString, "Items", "Obsolete"));
			Assert.True(_querier.ContainsTableColumn(_connectionString, "Items", "Name"));
			// FormatDateOnly yields a literal that is spliced straight into the SQL; the seeded
			// Created text sorts before it, so exactly one row matches.
			Assert.Single(read("SELECT * FROM [Items] WHERE [Created] < " + _querier.FormatDateOnly(new DateTime(2026, 6, 1))).Rows);
		}

		[Fact]
		public void UpdaterWritesChangedAndAddedRowsBackWithTheNewIdentity()
		{
			// A deleted row moves the identity past what the opened table would count on.
			_querier.ExecuteNonQuery(_connectionString, "INSERT INTO [Items] ([Name]) VALUES ('gone'); DELETE FROM [Items] WHERE [Name] = 'gone'");
			var updater = _querier.CreateUpdater();
			updater.Open(new DataCacheInformation("items"), "SELECT * FROM [Items]");
			updater.DataTable.Rows[0]["Name"] = "changed";
			// A null Id leaves the key to the database, and the columns after Name stay null.
			var added = updater.DataTable.Rows.Add(null, "added");
			updater.Update();

			var rows = read("SELECT [Id], [Name] FROM [Items] ORDER BY [Id]").Rows;
			Assert.Equal("changed", rows[0]["Name"]);
			Assert.Equal("added", rows[1]["Name"]);
			// The in-memory row must carry the identity the database assigned, not one counted
			// from the rows the table opened with.
			Assert.Equal(Convert.ToInt64(rows[1]["Id"]), Convert.ToInt64(added["Id"]));
		}

		[Fact]
		public void UpdaterWritesInATransactionScopeOnlyWhatIsCommitted()
		{
			// The first pass commits, and the second disposes its scope without Commit, which must
			// undo that pass's insert.
			foreach (var commit in new[] { true, false })
				using (var scope = _querier.CreateTransactionScope())
				{
					var updater = _querier.CreateUpdater();
					updater.Open(scope, "SELECT * FROM [Items]");
					updater.DataTable.Rows.Add(null, commit ? "committed" : "rolled back");
					updater.Update();
					if (commit)
						scope.Commit();
				}

			Assert.Single(read("SELECT * FROM [Items] WHERE [Name] = 'committed'").Rows);
			Assert.Empty(read("SELECT * FROM [Items] WHERE [Name] = 'rolled back'").Rows);
		}

		[Fact]
		public void UpdaterOpensSqlTextWithParametersAndRefusesStoredProcedures()
		{
			var updater = _querier.CreateUpdater();
			updater.Open("SELECT * FROM [Items] WHERE [Name] = @name",
				_querier.CreateParameterCollection(new VistaDBParameter { ParameterName = "@name", Value = "first" }));
			Assert.Equal("first", ((DataRow)Assert.Single(updater.DataTable.Rows))["Name"]);

			// A command text taken as a stored procedure is refused, and the message names it.
			var refusal = Assert.Throws<NotSupportedException>(() => _querier.CreateUpdater().Open("ListItems", _querier.CreateParameterCollection()));
			Assert.Contains("ListItems", refusal.Message);
		}
	}
}
