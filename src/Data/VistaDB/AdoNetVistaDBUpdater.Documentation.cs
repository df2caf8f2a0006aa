using VistaDB.Provider;

using Zeta.EnterpriseLibrary.Data;
using Zeta.EnterpriseLibrary.Data.Common;
using Zeta.EnterpriseLibrary.Data.Base;

namespace WeldaZo.Data.VistaDB
{
	/// <summary>
	/// Provides strongly typed ado updater for VistaDB. <see cref="AdoNetBaseUpdater{TCommand, TConnection, TDataAdapter, TParameter}"/> for more information.
	/// </summary>
	public partial class AdoNetVistaDBUpdater
	{
	}
}
