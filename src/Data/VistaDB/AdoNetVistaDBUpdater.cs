using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

using VistaDB.Provider;

using Zeta.EnterpriseLibrary.Data;
using Zeta.EnterpriseLibrary.Data.Base;
using Zeta.EnterpriseLibrary.Data.Caching;
using Zeta.EnterpriseLibrary.Data.Common;

// ReSharper disable SuggestUseVarKeywordEvident
// ReSharper disable JoinDeclarationAndInitializer
namespace WeldaZo.Data.VistaDB
{
    /// <summary>
    /// AdoNetUpdater for VistaDB
    /// <para />
    /// Fill: 
    /// - Open
    /// - dataupdater.DataTable.Rows.Add(row);
    /// - dataupdater.Update
    /// <para />
    /// Don't CommandBuilder.GetInsertCommand!
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed partial class AdoNetVistaDBUpdater :
        AdoNetBaseUpdater<VistaDBCommand, VistaDBConnection, VistaDBDataAdapter, VistaDBParameter>
    {
        /// <summary>
        /// Replaceable through the LockObject setter, so it is not readonly.
        /// </summary>
        object _lockObject = new object();

        /// <summary>
        /// Every cached overload calls Initialize before Open, so the cache settings are in place
        /// before the first fill; keep that order.
        /// </summary>
        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation)
            : base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation,
                                string query)
            : base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation,
                                SmartConnectionString connectionString,
                                string query)
            : base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation,
                                string spName,
                                IAdoNetParameterCollection spParameters)
            : base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(spName, spParameters);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation,
                                SmartConnectionString connectionString,
                                string spName,
                                IAdoNetParameterCollection spParameters)
            : base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, spName, spParameters);
        }


        /// <summary>
        /// These overloads never call Initialize, so no cache manager or cache information is set.
        /// </summary>
        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier, string query)
            : base(associatedQuerier)
        {
            Open(query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string query)
            : base(associatedQuerier)
        {
            Open(connectionString, query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
            string spName,
            IAdoNetParameterCollection spParameters)
            : base(associatedQuerier)
        {
            Open(spName, spParameters);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                SmartConnectionString connectionString,
                                string spName,
                                IAdoNetParameterCollection spParameters)
            : base(associatedQuerier)
        {
            Open(connectionString, spName, spParameters);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
            DataCacheManager cacheManager,
            DataCacheInformation cacheInformation,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation,
                                string query,
                                AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
            DataCacheManager cacheManager, DataCacheInformation cacheInformation,
                                SmartConnectionString connectionString,
                                string query,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                DataCacheManager cacheManager,
                                DataCacheInformation cacheInformation,
                                string spName,
                                IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(spName, spParameters);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation,
                                SmartConnectionString connectionString,
                                string spName,
                                IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, spName, spParameters);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier, string query, AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Open(query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString,
                                string query,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Open(connectionString, query);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
          string spName,
          IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Open(spName, spParameters);
        }

        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier,
                                SmartConnectionString connectionString,
                                string spName,
                                IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Open(connectionString, spName, spParameters);
        }


        /// <summary>
        /// Creates a not-initialized updater
        /// </summary>
        /// <param name="associatedQuerier">The associated querier</param>
        public AdoNetVistaDBUpdater(IAdoNetQuerier associatedQuerier)
            : base(associatedQuerier)
        {
        }

        #region IAdoNetUpdater Members

        
        /// <summary>
        /// Opens the AdoNetUpdater to do work on the given Query/connection expecting a cached dataset
        /// </summary>
        /// <param name="cacheInformation">the cacheraeas and subareas this query should be assigned towards</param>
        /// <param name="sql">the query to work on</param>
        public override void Open(DataCacheInformation cacheInformation, string sql)
        {
            // Null means no transaction scope; the plain query overload then opens the connection
            // itself.
            Initialize(cacheInformation, null);
            base.Open(sql);
        }



        /// <summary>
        /// Opens the AdoNetUpdater to do work on the given Stored Procedure and given parameters - expecting cached data
        /// </summary>
        /// <param name="cacheInformation">the cache configuration to use (cache area and subarea)</param>
        /// <param name="spName">the name of the Stored Procedure</param>
        /// <param name="spParameters">The parameter collection to execute the StoredProcedure with</param>
        public override void Open(DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters)
        {
            Initialize(cacheInformation, null);
            base.Open(spName, spParameters);
        }


        /// <summary>
        /// Opens the AdoNetUpdater to do updates on the given Stored Procedure and given parameters using a given transaction and expecting cached Data
        /// </summary>
        /// <param name="cacheInformation">the cache configuration to use (cache area and subarea)</param>
        /// <param name="transactionScope">A transaction scope to open the connection within</param>
        /// <param name="spName">the name of the Stored Procedure</param>
        /// <param name="spParameters">The parameter collection to execute the StoredProcedure with</param>
        public override void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters)
        {
            Initialize(cacheInformation, transactionScope);
            // Forwards to the transaction overload, which associates the scope and uses the
            // scope's connection.
            Open(transactionScope, spName, spParameters);
        }



        /// <summary>
        /// Opens the AdoNetUpdater to do updates on the given Query using a given transaction and expecting cached Data
        /// </summary>
        /// <param name="cacheInformation">The cache configuration to use (cache area and subarea)</param>
        /// <param name="transactionScope">Transaction Scope to use</param>
        /// <param name="query">the query to work on</param>
        public override void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string query)
        {
            Initialize(cacheInformation, transactionScope);
            Open(transactionScope, query);
        }



        /// <summary>
        /// Opens the AdoNetUpdater to do modifications on the given StoredProcedure and given parameters using a given transaction
        /// </summary>
        /// <param name="transactionScope">Transaction Scope to use</param>
        /// <param name="spName">the name of the Stored Procedure</param>
        /// <param name="spParameters">The parameter collection to execute the StoredProcedure with</param>
        public override void Open(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters)
        {
            AssociateWithTransactionScope(transactionScope);
            // The scope must not be null because its connection is read here; it is associated
            // first so the updater takes part in that scope's work.
            Open(transactionScope.GetConnection(), spName, spParameters);
        }



        /// <summary>
        /// Opens the AdoNetUpdater to do updates on the given Query using a given connection transaction
        /// </summary>
        /// <param name="transactionScope">Transaction Scope to use</param>
        /// <param name="query">the query to work on</param>
        public override void Open(IAdoNetTransactionScope transactionScope, string query)
        {
            AssociateWithTransactionScope(transactionScope);
            Open(transactionScope.GetConnection(), query);
        }


        /// <summary>
        /// Opens the AdoNetUpdater to work on the given Query using a new Connection
        /// </summary>
        /// <param name="connectionString">the connectionstring to use</param>
        /// <param name="query">the query to work on</param>
        public override void Open(SmartConnectionString connectionString, string query)
        {
            // A new connection is created on every call and kept in Connection; it is not opened
            // here.
            Open(new VistaDBConnection(connectionString.ConnectionString), query);
        }

        /// <summary>
        /// Executes a query using a given connection
        /// </summary>
        /// <param name="connection">connection to use</param>
        /// <param name="query">the query to execute</param>
        public void Open(DbConnection connection, string query)
        {
            // Taken from the connection before anything else because the boolean rewrite below
            // looks up its settings by this string.
            ConnectionString = new SmartConnectionString(connection.ConnectionString);
            // Holds the query as passed in, before the boolean rewrite.
            _query = query;

            AdoNetVistaDBQuerier.TraceSql(query, true, GetTableFromDataSet(DataSet));
            try
            {
                // From here on, query is the rewritten text, so the adapter and the error and
                // completion traces use it, while the first trace used the text as passed in.
                query = AdoNetVistaDBQuerier.CSManager.CheckGet(ConnectionString).ReplaceQueryBoolean(query);
                Connection = connection;
                // The connection must be a VistaDBConnection; any other DbConnection fails this
                // cast.
                DataAdapter = new VistaDBDataAdapter(query, (VistaDBConnection)Connection);
                ((VistaDBDataAdapter)DataAdapter).RowUpdating += dataAdapter_RowUpdating;
                ((VistaDBDataAdapter)DataAdapter).RowUpdated += dataAdapter_RowUpdated;
                
                // The builder derives insert, update and delete commands from the adapter's select
                // text, which is why the class summary says not to call GetInsertCommand directly.
                CommandBuilder = new VistaDBCommandBuilder((VistaDBDataAdapter)DataAdapter);
                // Runs after CommandBuilder is assigned so the settings reach this builder.
                ApplySettingsToCommandBuilder();


                // Each Open starts a fresh DataSet, so rows from an earlier Open are dropped.
                DataSet = new DataSet();
                // The connection is never opened explicitly on this path; Fill opens a closed
                // connection and closes it again afterwards.
                DataAdapter.Fill(DataSet);
            }
            catch (Exception exc)
            {
                // The failure is traced and then rethrown with "throw;", which keeps the original
                // stack trace.
                AdoNetVistaDBQuerier.TraceSqlError(query, exc);
                throw;
            }

            // Reached only when the fill succeeded.
            AdoNetVistaDBQuerier.TraceSql(query, false, GetTableFromDataSet(DataSet));
        }

        /// <summary>
        /// Opens the AdoNetUpdater to work on the given StoredProcedure and parameters using a new Connection
        /// </summary>
        /// <param name="connectionString">the connectionstring to use</param>
        /// <param name="spName">the name of the Stored Procedure</param>
        /// <param name="spParameters">The parameter collection to execute the StoredProcedure with</param>
        public override void Open(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters)
        {
            Open(new VistaDBConnection(connectionString.ConnectionString), spName, spParameters);
        }

        /// <summary>
        /// Executes a query using a given connection
        /// </summary>
        /// <param name="connection">connection to use</param>
        /// <param name="spName">the name of the StoredProcedure to issue</param>
        /// <param name="spParameters">Parameters to attach to the command issued</param>
        public void Open(DbConnection connection, string spName, IAdoNetParameterCollection spParameters)
        {
            // Unlike the query overload, command setup and Connection.Open are outside the try, so
            // failures there are not traced.
            ConnectionString = new SmartConnectionString(connection.ConnectionString);
            Connection = connection;

            // The boolean rewrite also runs on the name because it may be plain SQL text;
            // DetectCommandType then decides between text and stored procedure.
            spName = AdoNetVistaDBQuerier.CSManager.CheckGet(ConnectionString).ReplaceQueryBoolean(spName);

            _command = new VistaDBCommand(spName, (VistaDBConnection)Connection)
            {
                CommandType = AdoNetVistaDBQuerier.DetectCommandType(spName)
            };

            // A null collection means the command runs with no parameters.
            if (spParameters != null)
            {
                // Each element is cast to VistaDBParameter; an element of another type throws
                // here.
                foreach (VistaDBParameter parm in spParameters)
                {
                    _command.Parameters.Add(parm);
                }
            }

            // Opened explicitly, so Fill leaves it open afterwards, unlike the query path.
            Connection.Open();
            DataAdapter = new VistaDBDataAdapter(_command);
            ((VistaDBDataAdapter)DataAdapter).RowUpdating += dataAdapter_RowUpdating;
            ((VistaDBDataAdapter)DataAdapter).RowUpdated += dataAdapter_RowUpdated;

            CommandBuilder = new VistaDBCommandBuilder((VistaDBDataAdapter)DataAdapter);
            ApplySettingsToCommandBuilder();


            DataSet = new DataSet();
            // The DataSet is still empty here, so the start trace shows no table contents.
            AdoNetVistaDBQuerier.TraceSql(_command, true, GetTableFromDataSet(DataSet));

            try
            {
                DataAdapter.Fill(DataSet);
            }
            catch (Exception exc)
            {
                // Traced, the connection opened above closed again, and rethrown with "throw;",
                // keeping the original stack.
                AdoNetVistaDBQuerier.TraceSqlError(_command, exc);
                Connection.Close();
                throw;
            }

            AdoNetVistaDBQuerier.TraceSql(_command, false, GetTableFromDataSet(DataSet));
        }

        protected override string GetIdentitySelectSql(DbConnection connection, string tableName)
        {
            // The table name is ignored; @@IDENTITY returns the last identity value generated on
            // the connection, so it only gives the new key when run on the same connection right
            // after the insert.
            return "SELECT @@IDENTITY";
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Forwards the typed VistaDB event to the provider-neutral handling in the base class.
        /// </summary>
        private void dataAdapter_RowUpdating(object sender, VistaDBRowUpdatingEventArgs e)
        {
            HandleRowUpdating(e);
        }

        /// <summary>
        /// Forwards the typed VistaDB event to the provider-neutral handling in the base class.
        /// </summary>
        private void dataAdapter_RowUpdated(object sender, VistaDBRowUpdatedEventArgs e)
        {
            HandleRowUpdated(e);
        }

        #endregion

        //ReSharper disable SuggestBaseTypeForParameter
        public override string QuotePrefix
        {
            // Identifiers are quoted in square brackets, e.g. "[Order]".
            get { return "["; }
        }

        public override string QuoteSuffix
        {
            get { return "]"; }
        }
        //ReSharper restore SuggestBaseTypeForParameter

        public override object LockObject
        {
            get
            {
                Debug.Assert(this != null, "No auto-property.");
                return _lockObject;
            }
            // Replacing the lock object means code still locking on the old object no longer
            // excludes code that locks on the new one.
            set { _lockObject = value; }
        }
    }
}
