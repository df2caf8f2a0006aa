/*
 * Runs a console backup check. It logs the start, points DataDirectory at the executable's folder,
 * builds a shared cache and database querier exposed through static properties, then resolves a
 * configuration file path from the first argument or the configurationFilePath app setting. The
 * file is loaded into ValidationManager.Current, every configured directory is validated, and the
 * results go to the analyzer. Any exception is only logged, both inside Main and through the
 * AppDomain handler, and a finished message is logged in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using System.Configuration;

using Zeta.EnterpriseLibrary.Common;
using Zeta.EnterpriseLibrary.Data;
using Zeta.EnterpriseLibrary.Data.Base;
using Zeta.EnterpriseLibrary.Data.Common;
using Zeta.EnterpriseLibrary.Data.Caching;
using Zeta.EnterpriseLibrary.Logging;

namespace WeldaZo.AppHost
{
	/// <summary>
	/// The main program class.
	/// </summary>
	static class Program
	{
		private static IAdoNetQuerier _querier;
		private static AdoNetUpdaterInformation _appUpdaterInfo;
		private static DataCacheManager _dataCacheManager;

		/// <summary>
		/// Process entry point
		/// </summary>
		/// <param name="args"></param>
		static void Main(string[] args)
		{
			// Registered before anything else, so exceptions raised outside the try block, for
			// example on other threads, reach the same logging as those caught below.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);

			try
			{
				// first write "program started" message...
				LogCentral.Current.LogInfo(string.Format("Backup Validator application version {0} started.",
				                                         typeof (Program).Assembly.GetName().Version));

				// Runs before database setup because it sets the AppDomain DataDirectory value,
				// which ADO.NET substitutes for |DataDirectory| in connection strings.
				applyDataDirectory();
				initializeDatabaseStuff();

				string configurationFile;
				// With no arguments the path comes from configuration and is not checked for
				// existence here; a missing file is then reported by ValidationManager.Load. With
				// arguments, only args[0] is the path, and that file must exist.
				if (args.Length == 0)
				{
					configurationFile = LogCentral.ExpandFilePathMacros(ConfigurationManager.AppSettings["configurationFilePath"]);
					if (string.IsNullOrEmpty(configurationFile))
					{
						throw new Exception("No argument was given.");
					}
				}
				else
				{
					configurationFile = LogCentral.ExpandFilePathMacros(args[0]);
					if (!File.Exists(configurationFile))
					{
						throw new IOException("File not found!");
					}
				}

				// Load stores the deserialized configuration in the static Current, which is why
				// validation reads Current rather than validationManager.
				var validationManager = new WeldaZo.Engine.Validators.ValidationManager()
				{
					ConfigurationFile = configurationFile
				};
				validationManager.Load();

				var results = WeldaZo.Engine.Validators.Validation.Validate(WeldaZo.Engine.Validators.ValidationManager.Current);
				WeldaZo.Engine.Analyzer.Analyze(results);

				// Scans every argument, including args[0], so a call such as "cfg.xml wait" pauses
				// before the process exits.
				if (new List<string>(args).Contains("wait"))
				{
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey();
				}
			}
			catch(Exception x)
			{
				// Errors are only logged, so Main returns normally instead of ending the process
				// with an exception.
				handleException(x);
			}
			finally
			{
				LogCentral.Current.LogInfo(string.Format("Backup Validator application version {0} finished.",
				                                         typeof (Program).Assembly.GetName().Version));
			}
		}

		public static IAdoNetQuerier DataQuerier
		{
			get { return _querier; }
			private set { _querier = value; }
		}

		public static AdoNetUpdaterInformation DataUpdaterInfo
		{
			get { return _appUpdaterInfo; }
			private set { _appUpdaterInfo = value; }
		}

		public static DataCacheManager CacheManager
		{
			get { return _dataCacheManager; }
			private set { _dataCacheManager = value; }
		}
		#region Internal helpers

		/// <summary>
		/// Builds a new wrapper from the "main" connection string on each read, so the two uses in
		/// initializeDatabaseStuff get separate instances.
		/// </summary>
		private static SmartConnectionString connectionString
		{
			get
			{
				return new SmartConnectionString(ConfigurationManager.ConnectionStrings["main"].ConnectionString);
			}
		}

		private static void initializeDatabaseStuff()
		{
			CacheManager = new DataCacheManager();
			// Each setting falls back to the second argument, so a missing object lifetime gives
			// 300 seconds and a missing scavenger interval gives 60.
			CacheManager.Initialize(ConvertHelper.ToInt32(ConfigurationManager.AppSettings["dataCache.ObjectInCacheMaxLivetimeSeconds"], 300),
			                               ConvertHelper.ToInt32(ConfigurationManager.AppSettings["dataCache.BackgroundScavengerIntervalSeconds"], 60),
			                               ConvertHelper.ToInt32(ConfigurationManager.AppSettings["dataCache.MaximumObjectsInCacheBeforeScavening"], 1000),
			                               ConvertHelper.ToInt32(ConfigurationManager.AppSettings["dataCache.ObjectsToRemoveWhenScavening"], 100));

			var connectionStringInfo = new Data.FennonorConnectionStringInfo(connectionString);
			DataQuerier = connectionStringInfo.CreateQuerierInstance();
			// The querier is bound to the cache before its connection string is set, and
			// scavenging starts only after the querier and updater info exist.
			DataQuerier.Initialize(CacheManager);
			DataQuerier.ConnectionString = connectionString;

			DataUpdaterInfo = new AdoNetUpdaterInformation(false);

			CacheManager.StartScavenge();

		}

		private static void applyDataDirectory()
		{
			var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
			var applicationDirectory = Path.GetDirectoryName(entryAssembly.Location);
			AppDomain.CurrentDomain.SetData("DataDirectory", applicationDirectory);
		}

		private static void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			handleException((Exception)e.ExceptionObject);
		}

		static void handleException(Exception x)
		{
			LogCentral.Current.LogError("Application error occurred.", x);
		}
		#endregion
	}
}
