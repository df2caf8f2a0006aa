using VistaDB.Provider;
using System.Runtime.InteropServices;

using Zeta.EnterpriseLibrary.Data.Base;

namespace WeldaZo.Data.VistaDB
{
	/// <summary>
	/// An object representing a transaction scope for VistaDB. Inherits from <see cref="AdoNetBaseTransactionScope{TAdoNetBaseConnection}"/>
	/// </summary>
	[ComVisible(false)]
	public sealed class AdoNetVistaDBTransactionScope : AdoNetBaseTransactionScope<VistaDBConnection>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="associatedQuerier">The associated querier, which handles this scope.</param>
		public AdoNetVistaDBTransactionScope
			(IAdoNetQuerier associatedQuerier)
			: base(associatedQuerier)
		{
		}
	}
}
