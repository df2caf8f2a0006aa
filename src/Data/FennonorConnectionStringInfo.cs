/*
 * Picks the ADO.NET querier for a connection string. A missing provider name, or one that contains
 * "vistadb", gets the VistaDB querier; any other provider goes to the base class.
 */
using System;
using System.Data.Common;

using Zeta.EnterpriseLibrary.Data;
using Zeta.EnterpriseLibrary.Data.Common;
using Zeta.EnterpriseLibrary.Data.Sql;
using Zeta.EnterpriseLibrary.Data.Base;

using Zeta.EnterpriseLibrary.Logging;


namespace WeldaZo.Data
{
	public class FennonorConnectionStringInfo : ConnectionStringInfo
	{
		#region Constructors (1)
		public FennonorConnectionStringInfo( SmartConnectionString connectionString )
			: base( connectionString )
		{
		}
		#endregion

		#region Public Methods (1)
		public override IAdoNetQuerier CreateQuerierInstance()
		{
			// The provider test ignores case, so "System.Data.VistaDB" and "VISTADB" both match,
			// and an empty provider also falls to VistaDB.
			if( string.IsNullOrEmpty( base.ConnectionString.ProviderName ) == true || base.ConnectionString.ProviderName.ToLowerInvariant().Contains( "vistadb" ) == true )
			{
				return new WeldaZo.Data.VistaDB.AdoNetVistaDBQuerier();
			}			
			else
			{
				return base.CreateQuerierInstance();
			}
		}
		#endregion
	}
}
