using System.Data.SqlServerCe;
using Brimeto.SSM.Contracts;

namespace Brimeto.SSM.Persistence
{
	/// <summary>
	/// Used to create instances of the operational entity graph store.  This code will cause instantiation
	/// of an SQL CE database on disk.
	/// </summary>
	public static class StorageEngineFactory
	{
		/// <summary>
		/// Open an existing store.
		/// </summary>
		/// <param name="dbPath">An ADO connection string specifying the database location</param>
		/// <returns>A new store instance</returns>
		public static IProjectStorage Open(string dbPath)
		{
			// dbPath is passed through as a connection string, not just a file path.
			return ProjectSQLStorage.Open(dbPath);
		}

		/// <summary>
		/// Create a new store. Unlike Open(), this call will overwrite any existing PDB.
		/// </summary>
		/// <param name="dbPath">An ADO connection string specifying the database location</param>
		/// <returns>A new store instance</returns>
		public static IProjectStorage Create(string dbPath)
		{
			// Returns a new store instance for dbPath.
			return ProjectSQLStorage.Create(dbPath);
		}
	}
}
