/*
 * Builds a new SQL CE database for the store. Create makes the database file from the connection
 * string, opens one connection and passes it to a private instance. DefineTables then runs every
 * CREATE statement and fills the lookup tables. The schema has a tag-to-integer property table,
 * two dictionary tables keyed by small integers, an Entities table that references both, a
 * per-publisher native id map and an entity edge table. Every step uses that single open
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Security.Principal;
using System.Data.SqlServerCe;
using Brimeto.SSM.Contracts;


namespace Brimeto.SSM.Persistence
{
	class SQLDBFactory
	{
		/// <summary>
		/// The connection opened here lives only for this using block, so the factory instance
		/// built on it must not be used after Create returns.
		/// </summary>
		public static void Create(string connectionString)
		{
			// Create the db file
			CreateDbFile(connectionString);

			// Create the tables
			using (SqlCeConnection tempConnection = new SqlCeConnection(connectionString))
			{
				// It's a bit of a pain to propagate the passed connection string into factory that was
				// constructed fresh from .Net land, so we use close coupling here instead (i.e. we are essentially
				// a friend class with ProjectSQLStorage)
				tempConnection.Open();

				// So we can turn around and call DB file level operations
				SQLDBFactory dbFactory = new SQLDBFactory(tempConnection);

				dbFactory.DefineTables();
			}
		}

		/// <summary>
		/// Only Create builds instances, and the connection is borrowed: this class never closes or
		/// disposes it.
		/// </summary>
		private SQLDBFactory(SqlCeConnection connection)
		{
			m_dbConnection = connection;
		}

		private static void CreateDbFile(string connectionString)
		{
			using (SqlCeEngine dbEngine = new SqlCeEngine(connectionString))
			{
				dbEngine.CreateDatabase();
			}
		}

		/// <summary>
		/// Order matters: UpdateActions and DataContracts must exist before Entities, whose foreign
		/// keys reference them. Rows are inserted only after every table exists.
		/// </summary>
		private void DefineTables()
		{
			DefinePropertiesTable();

			DefineDataContractsTable();

			DefineUpdateActionsTable();

			DefineEntitiesTable();

			DefineNativeIdMapTable();

			DefineEntityDirectedGraphTable();


			// Now populate the dictionary-style tables with enumerations

			PopulateUpdateActionsTable();

			PopulateDataContractsTable();

			PopulatePropertiesTable();

		}

		/// <summary>
		/// Tag is the primary key, so each property name can be stored once.
		/// PopulatePropertiesTable adds the schema and current sequence rows.
		/// </summary>
		private void DefinePropertiesTable()
		{

			// Define the property table
			string createString = 
				@"CREATE TABLE [PropertiesInteger]
				(
					[Tag] [nvarchar](50) NOT NULL constraint [PK_Properties] PRIMARY KEY,
					[Value] [bigint] NOT NULL
				)";

			ExecuteTableCreateDdl(createString);
		}

		private void DefineDataContractsTable()
		{
			// Ids in this table are the KnownEntityContract values, 1 to 6, inserted by
			// PopulateDataContractsTable.
			string dictionaryString =
				@"CREATE TABLE [DataContracts]
				(
					[DataContractId] [smallint] CONSTRAINT [PK_DataContracts] PRIMARY KEY NOT NULL,
					[ContractSignature] [nvarchar](512) NOT NULL,
					[ImplementingQualifiedType] [nvarchar](1024) NOT NULL
				)";

			ExecuteTableCreateDdl(dictionaryString);

		}

		private void DefineUpdateActionsTable()
		{

			// Holds one row per UpdateAction enum value, with that value's name as Description.
			string updateActionString =
				@"CREATE TABLE [UpdateActions]
				(
					[UpdateAction] [smallint] CONSTRAINT [PK_UpdateActions] PRIMARY KEY NOT NULL,
					[Description] [nvarchar](50) NOT NULL
				)";

			ExecuteTableCreateDdl(updateActionString);
		}


		private void DefineEntitiesTable()
		{
			// Columns match the SerializedEntity mapping. A row can only carry an UpdateAction and
			// a DataContractId already present in the dictionary tables, while EntityBlob may be
			// null.
			string entitiesString = 
				@"CREATE TABLE [Entities]
				(
					[Id] [uniqueidentifier] constraint [PK_Entities] PRIMARY KEY NOT NULL ,
					[UpdateSequence] [bigint] NOT NULL,
					[Publisher] [uniqueidentifier] NOT NULL,
					[UpdateAction] [smallint] CONSTRAINT [FK_Entities_UpdateActions] REFERENCES [UpdateActions] ([UpdateAction]) NOT NULL,
					[EntityBlob] [image] NULL,
					[DataContractId] [smallint] CONSTRAINT [FK_Entities_DataContracts] REFERENCES [DataContracts] ([DataContractId]) NOT NULL
				)";

			ExecuteTableCreateDdl(entitiesString);
		}

		private void DefineNativeIdMapTable()
		{
			// The primary key lets each publisher map an entity to at most one native id. The
			// unique constraint lets each native id within a publisher name at most one entity, so
			// the map is one-to-one per publisher, while different publishers may reuse the same
			// native id.
			string mapTableString =
				@"CREATE TABLE [NativeIdMap]
				(
					[Publisher] [uniqueidentifier] NOT NULL,
					[EntityId] [uniqueidentifier] NOT NULL,
					[NativeId] [nvarchar](384) NOT NULL,
					CONSTRAINT [PK_NativeIdMap] PRIMARY KEY
					(
						[Publisher],
						[EntityId]
					),
					CONSTRAINT [IX_PublisherNativeId] UNIQUE
					(
						[Publisher],
						[NativeId]
					)
				)";

			ExecuteTableCreateDdl(mapTableString);
		}

		private void DefineEntityDirectedGraphTable()
		{

			// Edges get an identity key instead of a key on (SourceId, TargetId), so the same pair
			// can be stored more than once. The IX_SourceId index below serves lookups of a
			// source's edges.
			string graphTableString =
				@"CREATE TABLE [EntityDirectedGraph]
				(
					[SyntheticKey] [int] IDENTITY(1,1) NOT NULL,
					[SourceId]  [uniqueidentifier] NOT NULL,
					[TargetId]  [uniqueidentifier] NOT NULL,
					CONSTRAINT [PK_SyntheticKey] PRIMARY KEY
					(
						[SyntheticKey]
					)
				)";

			ExecuteTableCreateDdl(graphTableString);

			string indexString = 
				@"CREATE INDEX [IX_SourceId] ON [EntityDirectedGraph] 
				(
					[SourceId]
				)";

			ExecuteTableCreateDdl(indexString);

		}

		private void PopulateUpdateActionsTable()
		{
			string insertString = "insert into [UpdateActions] ([UpdateAction], [Description]) values (@action, @description)";

			using (SqlCeCommand insertCommand = new SqlCeCommand(insertString, m_dbConnection))
			{
				insertCommand.Parameters.Add("@action", SqlDbType.TinyInt);
				insertCommand.Parameters.Add("@description", SqlDbType.NVarChar);

				// Prepared once, then reused for every enum value with only the parameter values
				// changed.
				insertCommand.Prepare();

				foreach(UpdateAction code in Enum.GetValues(typeof(UpdateAction)))
				{
					insertCommand.Parameters["@action"].Value = (short)code;
					insertCommand.Parameters["@description"].Value = Enum.GetName(typeof(UpdateAction), code);

					insertCommand.ExecuteNonQuery();
				}

			}
		}

		private void PopulateDataContractsTable()
		{
			// Populate the entity type table
			string insertString = @"insert into [DataContracts]
				([DataContractId], [ContractSignature], [ImplementingQualifiedType])
				values
				(@id, @signature, @typeName)";

			using (SqlCeCommand insertCommand = new SqlCeCommand(insertString, m_dbConnection))
			{
				insertCommand.Parameters.Add("@id", SqlDbType.TinyInt);
				insertCommand.Parameters.Add("@signature", SqlDbType.NVarChar);
				insertCommand.Parameters.Add("@typeName", SqlDbType.NVarChar);

				insertCommand.Prepare();

				// Rows follow the enum. For Point the row gets id 1, with the signature and
				// assembly-qualified type name that DataContractTypeSignatures maps Point to.
				foreach(KnownEntityContract code in Enum.GetValues(typeof(KnownEntityContract)))
				{
					insertCommand.Parameters["@id"].Value = code;
					insertCommand.Parameters["@signature"].Value = DataContractTypeSignatures.MapKnownContractToSignature(code);
					insertCommand.Parameters["@typeName"].Value = DataContractTypeSignatures.MapKnownContractToType(code).AssemblyQualifiedName;

					insertCommand.ExecuteNonQuery();
				}

			}
		}

		private void PopulatePropertiesTable()
		{
			string insertString = "insert into [PropertiesInteger] ([Tag], [Value]) values (@tag, @value)";

			using (SqlCeCommand insertCommand = new SqlCeCommand(insertString, m_dbConnection))
			{
				insertCommand.Parameters.Add("@tag", SqlDbType.NVarChar);
				insertCommand.Parameters.Add("@value", SqlDbType.BigInt);

				insertCommand.Prepare();

				// The "schema" row holds the version ProjectSQLStorage requires and "current sequence" starts at 0.
				insertCommand.Parameters["@tag"].Value = "schema";
				// Reading the constant from ProjectSQLStorage keeps the stored schema version in
				// step with what that class requires.
				insertCommand.Parameters["@value"].Value = ProjectSQLStorage.c_RequiredSchema;

				insertCommand.ExecuteNonQuery();

				insertCommand.Parameters["@tag"].Value = "current sequence";
				insertCommand.Parameters["@value"].Value = 0;

				insertCommand.ExecuteNonQuery();
			}
		}

		private void ExecuteTableCreateDdl(string ddlCommand)
		{
			using(SqlCeCommand tableCreateCommand = new SqlCeCommand(ddlCommand, m_dbConnection))
			{
					int result = tableCreateCommand.ExecuteNonQuery();

					// ExecuteNonQuery returns -1 for DDL statements such as CREATE TABLE and
					// CREATE INDEX. Any other count counts as a failed definition and aborts
					// database creation.
					if (-1 != result)
					{
						throw new InvalidOperationException("Table creation DDL didn't create the expected table");
					}
			}
		}

		/// <summary>
		/// An open connection owned by the using block in Create; every command in the instance
		/// runs on it.
		/// </summary>
		private SqlCeConnection m_dbConnection;
	}
}
