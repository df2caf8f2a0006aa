// Stands in for Zeta.EnterpriseLibrary.Data, .Data.Common, .Data.Sql and .Data.Caching
// (Zeta.EnterpriseLibrary is served by no package registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Zeta.EnterpriseLibrary.Data.Base;

namespace Zeta.EnterpriseLibrary.Data
{
	/// <summary>
	/// Creates the querier for a connection string. This replacement carries no provider of its
	/// own, so the base refuses every provider; a derived class supplies the one it knows.
	/// </summary>
	public class ConnectionStringInfo
	{
		public ConnectionStringInfo(SmartConnectionString connectionString)
		{
			ConnectionString = connectionString;
		}

		public SmartConnectionString ConnectionString { get; private set; }

		public virtual IAdoNetQuerier CreateQuerierInstance()
		{
			throw new NotSupportedException(string.Format(
				"The provider '{0}' is not supported: this replacement of Zeta.EnterpriseLibrary carries no provider but VistaDB.",
				ConnectionString.ProviderName));
		}
	}
}

namespace Zeta.EnterpriseLibrary.Data.Common
{
	/// <summary>
	/// Settings an updater hands on to its command builder.
	/// </summary>
	public class AdoNetUpdaterInformation
	{
		public AdoNetUpdaterInformation(bool setAllValues)
		{
			SetAllValues = setAllValues;
		}

		/// <summary>
		/// Goes to DbCommandBuilder.SetAllValues: an UPDATE sets every column, not just the changed ones.
		/// </summary>
		public bool SetAllValues { get; private set; }
	}
}

namespace Zeta.EnterpriseLibrary.Data.Sql
{
	/// <summary>
	/// Hands out the SQL dialect settings of a connection.
	/// </summary>
	public class ConnectionSettingsManager
	{
		private readonly ConnectionSettings _settings = new ConnectionSettings();

		public ConnectionSettings CheckGet(SmartConnectionString connectionString)
		{
			if (connectionString == null)
				throw new ArgumentNullException("connectionString");
			// Every connection this replacement serves (VistaDB) writes booleans as bits.
			return _settings;
		}
	}

	/// <summary>
	/// The SQL dialect of a connection.
	/// </summary>
	public class ConnectionSettings
	{
		private static readonly Regex _booleanWords = new Regex(
			@"'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""[^""]*""|\b(true|false)\b", RegexOptions.IgnoreCase);

		/// <summary>
		/// Replaces the words true and false outside quoted text and names by 1 and 0.
		/// </summary>
		public string ReplaceQueryBoolean(string sql)
		{
			return sql == null ? null : _booleanWords.Replace(sql, m => !m.Groups[1].Success ? m.Value :
				string.Equals(m.Value, "true", StringComparison.OrdinalIgnoreCase) ? "1" : "0");
		}
	}
}

namespace Zeta.EnterpriseLibrary.Data.Caching
{
	/// <summary>
	/// Names the cache area that data read by an updater is kept under.
	/// </summary>
	public class DataCacheInformation
	{
		public DataCacheInformation(string cacheArea)
		{
			CacheArea = cacheArea;
		}

		public string CacheArea { get; private set; }
	}

	/// <summary>
	/// Keeps data by cache area; a timed scavenger drops what is too old, and the oldest entries
	/// when there are too many.
	/// </summary>
	public class DataCacheManager
	{
		private readonly Dictionary<string, KeyValuePair<DateTime, object>> _items = new Dictionary<string, KeyValuePair<DateTime, object>>();
		private int _maxLifetimeSeconds;
		private int _scavengerIntervalSeconds;
		private int _maxObjects;
		private int _objectsToRemove;
		private Timer _scavenger;

		public void Initialize(int objectInCacheMaxLifetimeSeconds, int backgroundScavengerIntervalSeconds,
			int maximumObjectsInCacheBeforeScavenging, int objectsToRemoveWhenScavenging)
		{
			_maxLifetimeSeconds = objectInCacheMaxLifetimeSeconds;
			_scavengerIntervalSeconds = backgroundScavengerIntervalSeconds;
			_maxObjects = maximumObjectsInCacheBeforeScavenging;
			_objectsToRemove = objectsToRemoveWhenScavenging;
		}

		public void StartScavenge()
		{
			var interval = TimeSpan.FromSeconds(_scavengerIntervalSeconds);
			_scavenger = new Timer(state => scavenge(), null, interval, interval);
		}

		internal void Add(DataCacheInformation cacheInformation, object value)
		{
			lock (_items)
				_items[cacheInformation.CacheArea] = new KeyValuePair<DateTime, object>(DateTime.Now, value);
		}

		private void scavenge()
		{
			lock (_items)
			{
				var oldestFirst = _items.OrderBy(item => item.Value.Key).ToList();
				var expired = oldestFirst.TakeWhile(item => (DateTime.Now - item.Value.Key).TotalSeconds > _maxLifetimeSeconds).Count();
				if (oldestFirst.Count - expired > _maxObjects)
					expired += _objectsToRemove;
				foreach (var item in oldestFirst.Take(expired))
					_items.Remove(item.Key);
			}
		}
	}
}
