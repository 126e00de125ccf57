/*
 * Stores entities in a SQL Server Compact database file as binary-encoded data contract blobs, one
 * row per entity id, and stamps every write with a counter kept in the PropertiesInteger table.
 * Callers poll for changes by passing the highest sequence they have seen to the GetUpdates
 * family. A second table maps a publisher's own string ids to entity GUIDs, and a third holds
 * observer-to-observed edges between entities. Instances come only from Create or Open, and the
 * constructor rejects a file whose schema property differs from c_RequiredSchema. Writes nest
 * IncrementSequence inside their own RepeatableRead TransactionScope, so the counter bump and the
 * row change commit or roll back together.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Transactions;
using System.Xml;
using Brimeto.SSM.Contracts;
using Brimeto.SSM.Persistence.LinqOM;

namespace Brimeto.SSM.Persistence
{
    /// <summary>
    /// The constructor is private, so Create and Open are the only ways to get an instance. Each
    /// public method opens a short-lived DataContext or SqlCeCommand on the pool's connection, so
    /// no LINQ state survives between calls.
    /// </summary>
    class ProjectSQLStorage : IProjectStorage
    {
        static TraceSwitch NativeIdMappingSwitch = new TraceSwitch("NativeIdMapping", "Log the mappings between native ids and entity ids");

        /// <summary>
        /// Verifies that internal key, currently a native ID with the finctional
        /// specification do not clobber.
        /// </summary>
        internal readonly Guid ImportIdGuid = new Guid("ab34dcb4-942f-4849-b027-c0e0e699721c");
        /// <summary>
        /// Value the "schema" row in PropertiesInteger must hold; checked both when an instance is
        /// built and by Validate.
        /// </summary>
        internal const long c_RequiredSchema = 4;
        /// <summary>
        /// Upper bound on native and import id lengths, compared with a strict greater-than: a
        /// 384-character name is accepted and a 385-character one throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        const uint c_MaxNativeIdLength = 384;

        /// <summary>
        /// Kept so the pool can be built from it right after assignment.
        /// </summary>
        private string m_ConnectionString;
        /// <summary>
        /// Owns the connections; nulled by Dispose(bool), after which ThreadSpecificConnection can
        /// no longer be used.
        /// </summary>
        private SqlCeConnectionPool m_dbConnectionPool;
        /// <summary>
        /// Every query and command in this class goes through this property, so they all share
        /// whatever connection the pool hands back.
        /// </summary>
        private SqlCeConnection ThreadSpecificConnection
        {
            get
            {
                return m_dbConnectionPool.Connection;
            }
        }

        /// <summary>
        /// The path is embedded in quotes as the data source. ssce:enlist=true lets the connection
        /// join an ambient TransactionScope, which the RepeatableRead scopes below rely on to roll
        /// back the sequence bump with the row change.
        /// </summary>
        private static string BuildConnectionString(string dbFilePath)
        {
            return String.Format(CultureInfo.InvariantCulture,
                "datasource='{0}';ssce:enlist=true;ssce:max database size=1024; LCID=1033;ssce:mode=Read Write", dbFilePath);
        }

        /// <summary>
        /// Creates a new project DB file and provides an interface to read
        /// and write entities stored in it.
        /// </summary>
        /// <param name="dbPath">path to file in which to store the data</param>
        /// <returns>a new contract instance for working with the file</returns>
        /// <exception cref="IOException">will throw if the dbPath currently refers to a file</exception>
        public static IProjectStorage Create(string dbPath)
        {
            // Resolving to a full path first makes the existence check and the connection string
            // refer to the same file, whatever the current directory is.
            var dbFilePath = Path.GetFullPath(dbPath);
            // Create never overwrites; an existing file means the caller wanted Open.
            if (File.Exists(dbFilePath))
            {
                throw new IOException(String.Format(CultureInfo.InvariantCulture,
                    "Can not create {0} because it already exists", dbFilePath));
            }

            string connectionString = BuildConnectionString(dbFilePath);
            // The constructor that follows reads the schema property from the new file and throws
            // unless it equals c_RequiredSchema, so the file must hold that row once this call
            // returns.
            SQLDBFactory.Create(connectionString);

            return new ProjectSQLStorage(connectionString);
        }

        /// <summary>
        /// opens an existing project DB file and provides an interface to read
        /// and write entities stored in it.
        /// </summary>
        /// <param name="dbPath">path to the file in which the data is stored</param>
        /// <returns>an new instance for meditating access to that file</returns>
        /// <exception cref="FileNotFoundException">will throw contract name is currently not a file</exception>
        /// <exception cref="InvalidDataException">will throw if the contract name doesn't contain an
        /// appropriate database</exception>
        public static IProjectStorage Open(string dbPath)
        {
            // Same path normalisation as Create, so Open and Create build identical connection
            // strings for the same file.
            var dbFilePath = Path.GetFullPath(dbPath);
            if (!File.Exists(dbFilePath))
            {
                throw new FileNotFoundException(String.Format(CultureInfo.InvariantCulture,
                    "{0} does not exist", dbFilePath));
            }

            // No schema check happens here; the constructor performs it and turns a wrong or
            // missing version into InvalidDataException.
            string connectionString = BuildConnectionString(dbFilePath);

            return new ProjectSQLStorage(connectionString);
        }

        /// <summary>
        /// constructs a new instance and attaches itsl to an exisitng database
        /// </summary>
        /// <param name="connectionString">connection string for accessing the database</param>
        /// <exception cref="InvalidDataException">on of the constructors if the name doesn't relate to some suitable database.</exception>
        private ProjectSQLStorage(string connectionString)
        {
            m_ConnectionString = connectionString;
            // The pool must exist before InitializeStateFromDbFile runs, because that method reads
            // through ThreadSpecificConnection.
            m_dbConnectionPool = new SqlCeConnectionPool(m_ConnectionString);

            // Throws InvalidDataException when the schema property is missing or does not equal
            // c_RequiredSchema; the pool is closed before the exception leaves.
            try
            {
                InitializeStateFromDbFile();
            }
            catch
            {
                m_dbConnectionPool.Dispose();
                // A bare throw rethrows the original InvalidDataException or other error with its
                // stack intact.
                throw;
            }
        }

        /// <summary>
        /// Only the disposing path does work. Nulling the pool makes a second Dispose a no-op, but
        /// any call that reaches ThreadSpecificConnection afterwards dereferences null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_dbConnectionPool != null)
                {
                    m_dbConnectionPool.Dispose();
                    m_dbConnectionPool = null;
                }
            }
        }

        /// <summary>
        /// extracts the initial state from the file after it has been opened and 
        /// saves it locally
        /// </summary>
        private void InitializeStateFromDbFile()
        {
            // Single inside ReadIntegerProperty throws InvalidOperationException when there is no
            // "schema" row, or more than one, and that is turned into InvalidDataException here.
            // Example: a file holding schema 3 fails below with "Expected schema version 4 found
            // version 3".
            long readSchema;
            try
            {
                readSchema = ReadIntegerProperty("schema");
            }
            catch (InvalidOperationException oe)
            {
                throw new InvalidDataException("Db doesn't define a schema version", oe);
            }

            if (readSchema != c_RequiredSchema)
            {
                throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture,
                    "Expected schema version {0} found version {1}", c_RequiredSchema, readSchema));
            }
        }

        /// <summary>
        /// get the value of an integer property from the propertiesInteger table
        /// </summary>
        /// <param name="tag">Name of the requested property</param>
        /// <returns>Value of the requested property</returns>
        private long ReadIntegerProperty(string tag)
        {
            long value;
            // The value is copied into a local before the context is disposed, so nothing returned
            // depends on the context staying alive.
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<PropertiesInteger> propertiesTable = context.GetTable<PropertiesInteger>();
                // Single throws InvalidOperationException for zero or for duplicate rows with this
                // tag; callers rely on that exception type to detect a missing property.
                PropertiesInteger readProperty =
                    propertiesTable.Where<PropertiesInteger>(propertyRecord => propertyRecord.Tag == tag).Single<PropertiesInteger>();
                value = readProperty.Value;
            }

            return value;
        }

        /// <summary>
        /// <see cref="IProjectStorage.Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize comes first; Dispose(true) then releases the pool.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// the current sequence refers to the highest update sequence stamp aware by this
        /// adapter. <see cref="IncrementSequence"/>.
        /// </summary>
        public long CurrentSequence
        {
            get
            {
                // Not cached: every access runs a query, so the value reflects writes made through
                // other instances on the same file. A missing row surfaces as InvalidDataException
                // from ReadSequence.
                return ReadSequence();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.UpdateEntity(Entity, Guid)"/>
        /// </summary>
        public long UpdateEntity(Entity entity, Guid publisherId)
        {
            // Serialization runs before any database work, so if it throws, no sequence is
            // consumed and no row is touched.
            Tuple<KnownEntityContract, byte[]> contract = BinarySerializeDataContract(entity);

            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                // RepeatableRead must match the options used by IncrementSequence, because a
                // nested Required scope that asks for a different isolation level than the ambient
                // transaction throws. A zero timeout means no scope timeout in
                // System.Transactions.
                TransactionOptions transactionOptions = new TransactionOptions()
                {
                    IsolationLevel = IsolationLevel.RepeatableRead,
                    Timeout = TimeSpan.Zero
                };
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    // IncrementSequence opens a Required scope and so joins this one. If anything
                    // below throws before Complete, the counter increment rolls back along with
                    // the entity row.
                    long newSequence = IncrementSequence();

                    Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                    // SingleOrDefault yields null when the id is new and throws if more than one
                    // row carries the id.
                    SerializedEntity existingRecord =
                        serializedEntityTable.Where<SerializedEntity>(serializedEntity => serializedEntity.Id == entity.EntityId).SingleOrDefault<SerializedEntity>();
                    if (null != existingRecord)
                    {
                        // this is an update to a known entity, make sure we're not going in reverse
                        if (existingRecord.UpdateSequence >= newSequence)
                        {
                            Trace.Fail(String.Format(CultureInfo.InvariantCulture,
                                "Entity {0} current sequence {2} >= update sequence {1}",
                                entity.EntityId, newSequence, existingRecord.UpdateSequence));
                        }
                        // sanity check that we don't try to change the entity type as well
                        if (existingRecord.DataContractId != (short)contract.Item1 && existingRecord.DataContractId != (short)KnownEntityContract.TombStone)
                        {
                            Trace.Fail(String.Format(CultureInfo.InvariantCulture,
                            "Entity {0} existing type {1} update type {2}",
                            entity.EntityId, existingRecord.DataContractId, contract.Item1));
                        }
                        // Every write through this method is recorded as Modify, including one
                        // that replaces a tombstone.
                        existingRecord.UpdateAction = (byte)UpdateAction.Modify;
                        existingRecord.UpdateSequence = newSequence;
                        existingRecord.Publisher = publisherId;
                        existingRecord.EntityBlob = contract.Item2;
                        existingRecord.DataContractId = (short)contract.Item1;
                    }
                    else
                    {
                        SerializedEntity newRecord = new SerializedEntity();
                        newRecord.Id = entity.EntityId;
                        newRecord.UpdateAction = (byte)UpdateAction.Modify;
                        newRecord.UpdateSequence = newSequence;
                        newRecord.Publisher = publisherId;
                        newRecord.EntityBlob = contract.Item2;
                        newRecord.DataContractId = (short)contract.Item1;

                        // A new id is inserted only when no row exists, so the table keeps exactly
                        // one row per entity holding its latest state and sequence.
                        serializedEntityTable.InsertOnSubmit(newRecord);
                    }

                    // Changes are flushed within the transaction; Complete marks the scope so
                    // disposing it at the end of the using block commits.
                    context.SubmitChanges();

                    transactionScope.Complete();

                    // Returned from inside the using blocks; the scope commits on disposal because
                    // Complete was already called.
                    return newSequence;
                }
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.UpdateEntity(NativeIdentifier, Entity, Guid)"/>
        /// </summary>
        public long UpdateEntity(NativeIdentifier nativeId, Entity entity, Guid publisherId)
        {
            // Checked before UpdateEntity so an over-long native id consumes no sequence and
            // writes nothing.
            if (nativeId.ApplicationSpecifiedName.Length > c_MaxNativeIdLength)
            {
                throw new ArgumentOutOfRangeException("nativeId", nativeId.ApplicationSpecifiedName.Length,
                    String.Format(CultureInfo.InvariantCulture, "Native id length of {0} excedes the allowed maximum length of {1}",
                    nativeId.ApplicationSpecifiedName.Length, c_MaxNativeIdLength));
            }

            // Without an ambient transaction from the caller, the entity write commits before the
            // mapping is attempted, so an exception from PublishNativeIdMapping does not undo the
            // update or its sequence.
            long newSequence = UpdateEntity(entity, publisherId);
            PublishNativeIdMapping(nativeId, entity.EntityId);
            return newSequence;
        }

        /// <summary>
        /// <see cref="IProjectStorage.DeleteEntity(Guid, Guid)"/>
        /// </summary>
        public long DeleteEntity(Guid entityId, Guid publisherId)
        {
            // A delete is stored as a TombStone entity blob instead of removing the row, so
            // pollers of GetUpdates still receive a Delete action at the new sequence.
            Tuple<KnownEntityContract, byte[]> contract = BinarySerializeDataContract(new TombStoneEntity() { EntityId = entityId });

            long newSequence;

            TransactionOptions transactionOptions = new TransactionOptions()
            {
                IsolationLevel = IsolationLevel.RepeatableRead,
                Timeout = TimeSpan.Zero
            };
            // Here the scope is opened before the DataContext; the sequence increment and the
            // tombstone write still share the one transaction.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                // The sequence is taken whether or not the entity exists, so deleting an unknown
                // id also consumes a sequence number.
                newSequence = IncrementSequence();

                using (DataContext context = new DataContext(ThreadSpecificConnection))
                {
                    Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                    SerializedEntity existingRecord =
                        serializedEntityTable.Where<SerializedEntity>(serializedEntity => serializedEntity.Id == entityId).SingleOrDefault<SerializedEntity>();
                    if (null != existingRecord)
                    {
                        // Unlike UpdateEntity, no sequence or type check is made; any existing
                        // row, tombstone or not, is overwritten with a new tombstone.
                        existingRecord.UpdateAction = (byte)UpdateAction.Delete;
                        existingRecord.UpdateSequence = newSequence;
                        existingRecord.Publisher = publisherId;
                        existingRecord.EntityBlob = contract.Item2;
                        existingRecord.DataContractId = (short)contract.Item1;
                    }
                    else
                    {
                        // An unknown id gets a tombstone row of its own, so a delete for an entity
                        // never seen here is still published to pollers.
                        SerializedEntity newRecord = new SerializedEntity();
                        newRecord.Id = entityId;
                        newRecord.UpdateAction = (byte)UpdateAction.Delete;
                        newRecord.UpdateSequence = newSequence;
                        newRecord.Publisher = publisherId;
                        newRecord.EntityBlob = contract.Item2;
                        newRecord.DataContractId = (short)contract.Item1;

                        serializedEntityTable.InsertOnSubmit(newRecord);
                    }

                    context.SubmitChanges();

                    transactionScope.Complete();
                }
            }

            // Read after the scope has been disposed and committed.
            return newSequence;
        }

        /// <summary>
        /// <see cref="IProjectStorage.DeleteEntity(NativeIdentifier)"/>
        /// </summary>
        public long DeleteEntity(NativeIdentifier nativeEntityId)
        {
            // LookupEntityId returns Guid.Empty when the pair has no mapping; that value is
            // treated as "not mapped" rather than as an id.
            Guid entityId = LookupEntityId(nativeEntityId);
            if (Guid.Empty == entityId)
            {
                throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture,
                    "Native entity {0} '{1}' can't be deleted because it isn't mapped to a entity id GUID.",
                    nativeEntityId.ApplicationIdentifier, nativeEntityId.ApplicationSpecifiedName));
            }

            // The native id's application identifier is recorded as the publisher of the delete.
            // The NativeIdMap row for this id is left in place.
            return DeleteEntity(entityId, nativeEntityId.ApplicationIdentifier);
        }

        /// <summary>
        /// <see cref="IProjectStorage.LookupEntity(Guid)"/>
        /// </summary>
        public Entity LookupEntity(Guid entityId)
        {
            Entity entity;
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                // Only the blob and contract id are projected, so the query does not materialise a
                // full tracked SerializedEntity.
                var selectedRecords = serializedEntityTable
                    .Where(serializedEntity => serializedEntity.Id == entityId)
                    .Select(serializedEntity => new { serializedEntity.EntityBlob, serializedEntity.DataContractId })
                    .SingleOrDefault();
                if (null != selectedRecords)
                {
                    Entity deserialized = BinaryDeserializeDataContract((KnownEntityContract)selectedRecords.DataContractId, selectedRecords.EntityBlob);
                    // A tombstone comes back as null, the same as an id that was never stored or a
                    // contract id with no known type, so callers cannot tell these cases apart.
                    entity = ((null != deserialized) && (deserialized is TombStoneEntity)) ? null : deserialized;
                }
                else
                {
                    entity = null;
                }
            }

            return entity;
        }

        /// <summary>
        /// <see cref="IProjectStorage.LookupEntity(NativeIdentifier)"/>
        /// </summary>
        public Entity LookupEntity(NativeIdentifier nativeEntityId)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                // Inner join: a mapping whose entity row does not exist yields no record and the
                // method returns null. SingleOrDefault throws if the pair matches more than one
                // mapping.
                var records =
                    from serializedEntity in context.GetTable<SerializedEntity>()
                    join idMap in context.GetTable<NativeIdMap>()
                    on serializedEntity.Id equals idMap.EntityId
                    where (idMap.Publisher == nativeEntityId.ApplicationIdentifier && idMap.NativeId == nativeEntityId.ApplicationSpecifiedName)
                    select new { serializedEntity.EntityBlob, serializedEntity.DataContractId };
                var selectedRecord = records.SingleOrDefault();
                if (null != selectedRecord)
                {
                    Entity deserialized = BinaryDeserializeDataContract((KnownEntityContract)selectedRecord.DataContractId, selectedRecord.EntityBlob);
                    // Same tombstone-to-null rule as LookupEntity(Guid).
                    return ((null != deserialized) && (deserialized is TombStoneEntity)) ? null : deserialized;
                }
            }

            return null;
        }

        /// <summary>
        /// <see cref="IProjectStorage.LookupPublisher(Guid)"/>
        /// </summary>
        public Guid LookupPublisher(Guid entityId)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                // For a deleted entity this is the publisher of the delete, since DeleteEntity
                // overwrites the Publisher column. An unknown id yields Guid.Empty.
                var records =
                    from serializedEntity in serializedEntityTable
                    where (serializedEntity.Id == entityId)
                    select serializedEntity.Publisher;
                return records.SingleOrDefault<Guid>();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.LookupPublisher(NativeIdentifier)"/>
        /// </summary>
        public Guid LookupPublisher(NativeIdentifier nativeEntityId)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                // Resolves through NativeIdMap first, then returns the publisher of the latest
                // write to that entity, which need not be the application that owns the native id.
                var records =
                    from serializedEntity in context.GetTable<SerializedEntity>()
                    join idMap in context.GetTable<NativeIdMap>()
                    on serializedEntity.Id equals idMap.EntityId
                    where (idMap.Publisher == nativeEntityId.ApplicationIdentifier && idMap.NativeId == nativeEntityId.ApplicationSpecifiedName)
                    select serializedEntity.Publisher;
                return records.SingleOrDefault<Guid>();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.GetUpdates(long)"/>
        /// </summary>
        public IList<UpdateResult> GetUpdates(long highestSeenSequence)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                // Each entity keeps one row whose sequence is overwritten on every write, so only
                // its latest change appears. Example: an entity written at 260 and again at 300
                // shows up once, at 300.
                var records =
                    from serializedEntity in serializedEntityTable
                    where (serializedEntity.UpdateSequence > highestSeenSequence)
                    orderby serializedEntity.UpdateSequence
                    select new UpdateResult
                    {
                        EntityId = serializedEntity.Id,
                        Sequence = serializedEntity.UpdateSequence,
                        Publisher = serializedEntity.Publisher,
                        UpdateAction = (UpdateAction)serializedEntity.UpdateAction,
                        EntitySignature = (UpdateAction)serializedEntity.UpdateAction == UpdateAction.Delete ? null :
                        DataContractTypeSignatures.MapKnownContractToSignature((KnownEntityContract)serializedEntity.DataContractId)
                    };
                // At most 100 rows per call, in ascending sequence order. Example: with
                // highestSeenSequence 250 and changes at 251 through 400, this returns 251 to 350,
                // and the caller passes 350 next time.
                return records.Take<UpdateResult>(100).ToList<UpdateResult>();
            }
        }

        /// <summary>
        /// Same polling contract as GetUpdates(long), limited to one contract type and also capped
        /// at 100 rows.
        /// </summary>
        public IList<UpdateResult> GetUpdatesToType(long highestSeenSequence, string entitySignature)
        {
            short typeFilter;
            try
            {
                // An unrecognised signature arrives as KeyNotFoundException and is rethrown as
                // InvalidOperationException so callers see one exception type for bad input.
                typeFilter = (short)DataContractTypeSignatures.MapSignatureToKnownContract(entitySignature);
            }
            catch (KeyNotFoundException ke)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                    "'{0}' doesn't represent a known data contract.", entitySignature), ke);
            }

            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                // DeleteEntity replaces the stored contract id with TombStone, so an entity of
                // this type that was later deleted no longer matches typeFilter and its delete is
                // not returned here.
                var records =
                    from serializedEntity in serializedEntityTable
                    where (serializedEntity.UpdateSequence > highestSeenSequence && serializedEntity.DataContractId == typeFilter)
                    orderby serializedEntity.UpdateSequence
                    select new UpdateResult
                    {
                        EntityId = serializedEntity.Id,
                        Sequence = serializedEntity.UpdateSequence,
                        Publisher = serializedEntity.Publisher,
                        UpdateAction = (UpdateAction)serializedEntity.UpdateAction,
                        EntitySignature = (UpdateAction)serializedEntity.UpdateAction == UpdateAction.Delete ? null :
                        DataContractTypeSignatures.MapKnownContractToSignature((KnownEntityContract)serializedEntity.DataContractId)
                    };
                return records.Take<UpdateResult>(100).ToList<UpdateResult>();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.GetUpdates(long, Guid)"/>
        /// </summary>
        public IList<UpdateResult> GetUpdates(long highestSeenSequence, Guid applicationIdentifier)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();
                // Unlike the overload without an application id, this query has no 100-row cap and
                // returns every change after highestSeenSequence.
                var records =
                    from serializedEntity in serializedEntityTable
                    where (serializedEntity.UpdateSequence > highestSeenSequence)
                    orderby serializedEntity.UpdateSequence
                    select new UpdateResult
                    {
                        EntityId = serializedEntity.Id,
                        Sequence = serializedEntity.UpdateSequence,
                        Publisher = serializedEntity.Publisher,
                        UpdateAction = (UpdateAction)serializedEntity.UpdateAction,
                        EntitySignature = (UpdateAction)serializedEntity.UpdateAction == UpdateAction.Delete ? null :
                        DataContractTypeSignatures.MapKnownContractToSignature((KnownEntityContract)serializedEntity.DataContractId),
                        CorrespondingNativeId = (from idMap in nativeIdMapTable
                                                 where (serializedEntity.Id == idMap.EntityId && idMap.Publisher == applicationIdentifier)
                                                 select new NativeIdentifier
                                                 {
                                                     ApplicationIdentifier = applicationIdentifier,
                                                     ApplicationSpecifiedName = idMap.NativeId
                                                 }).SingleOrDefault()
                    };
                return records.ToList();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.GetUpdatesToType(long, string, Guid)"/>
        /// </summary>
        public IList<UpdateResult> GetUpdatesToType(long highestSeenSequence, string entitySignature, Guid applicationIdentifier)
        {
            short typeFilter;
            try
            {
                // Same translation of an unknown signature into InvalidOperationException as the
                // two-argument overload.
                typeFilter = (short)DataContractTypeSignatures.MapSignatureToKnownContract(entitySignature);
            }
            catch (KeyNotFoundException ke)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                    "'{0}' doesn't represent a known data contract.", entitySignature), ke);
            }

            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<SerializedEntity> serializedEntityTable = context.GetTable<SerializedEntity>();
                Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();
                var records =
                    from serializedEntity in serializedEntityTable
                    where (serializedEntity.UpdateSequence > highestSeenSequence && serializedEntity.DataContractId == typeFilter)
                    orderby serializedEntity.UpdateSequence
                    select new UpdateResult
                    {
                        EntityId = serializedEntity.Id,
                        Sequence = serializedEntity.UpdateSequence,
                        Publisher = serializedEntity.Publisher,
                        UpdateAction = (UpdateAction)serializedEntity.UpdateAction,
                        EntitySignature = (UpdateAction)serializedEntity.UpdateAction == UpdateAction.Delete ? null :
                        DataContractTypeSignatures.MapKnownContractToSignature((KnownEntityContract)serializedEntity.DataContractId),
                        CorrespondingNativeId = (from idMap in nativeIdMapTable
                                                 where (serializedEntity.Id == idMap.EntityId && idMap.Publisher == applicationIdentifier)
                                                 select new NativeIdentifier
                                                 {
                                                     ApplicationIdentifier = applicationIdentifier,
                                                     ApplicationSpecifiedName = idMap.NativeId
                                                 }).SingleOrDefault()
                    };
                return records.ToList();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.FindImportEntityId(String)"/>
        /// </summary>
        public Guid FindImportEntityId(String nativeId)
        {
            // Import ids share the NativeIdMap table with application native ids but are kept
            // apart by the fixed ImportIdGuid publisher.
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();
                var records =
                    from idMap in nativeIdMapTable
                    where (idMap.Publisher == ImportIdGuid &&
                    idMap.NativeId == nativeId)
                    select idMap.EntityId;
                // Guid.Empty means the import id has not been published.
                return records.SingleOrDefault<Guid>();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.PublishImportedEntityId(String, Guid)"/>
        /// </summary>
        public void PublishImportedEntityId(String importId, Guid entityId)
        {
            // Same length limit as native ids, since import ids are stored in the same NativeId
            // column.
            if (importId.Length > c_MaxNativeIdLength)
            {
                throw new ArgumentOutOfRangeException("importId", importId.Length,
                    String.Format(CultureInfo.InvariantCulture, "Native id length of {0} excedes the allowed maximum length of {1}",
                    importId.Length, c_MaxNativeIdLength));
            }

            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();
                // No lookup precedes the insert; an existing row for this import id is expected to
                // make SubmitChanges fail.
                NativeIdMap newEntry = new NativeIdMap()
                {
                    Publisher = ImportIdGuid,
                    EntityId = entityId,
                    NativeId = importId
                };

                nativeIdMapTable.InsertOnSubmit(newEntry);
                try
                {
                    context.SubmitChanges();
                }
                catch (SqlCeException qe)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                        "NativeIdMap is already mapping native id '{0}' for publisher {1}", importId, ImportIdGuid), qe);
                }
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.Validate"/>
        /// </summary>
        public bool Validate()
        {
            // A missing or duplicated schema row makes Single throw InvalidOperationException,
            // reported as false; other exceptions propagate.
            try
            {
                long readSchema = ReadIntegerProperty("schema");
                return (c_RequiredSchema == readSchema);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.PublishNativeIdMapping(NativeIdentifier, Guid)"/>
        /// </summary>
        public void PublishNativeIdMapping(NativeIdentifier nativeId, Guid entityId)
        {
            // Checked before the transaction starts so nothing is read or written for an over-long
            // id.
            if (nativeId.ApplicationSpecifiedName.Length > c_MaxNativeIdLength)
            {
                throw new ArgumentOutOfRangeException("nativeId", nativeId.ApplicationSpecifiedName.Length,
                    String.Format(CultureInfo.InvariantCulture, "Native id length of {0} excedes the allowed maximum length of {1}",
                    nativeId.ApplicationSpecifiedName.Length, c_MaxNativeIdLength));
            }

            // We need to both delete and then insert so we need to make sure that it all happens atomically
            TransactionOptions transactionOptions = new TransactionOptions()
            {
                IsolationLevel = IsolationLevel.RepeatableRead,
                Timeout = TimeSpan.Zero
            };
            // Both lookups, the deletes and the insert share this transaction, so a failure in any
            // step leaves the previous mappings untouched.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                using (DataContext context = new DataContext(ThreadSpecificConnection))
                {
                    Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();

                    // look for mapping matching both sides of the equation
                    var providingNativeIdConflicts =
                        from idMap in nativeIdMapTable
                        where (idMap.Publisher == nativeId.ApplicationIdentifier &&
                        idMap.NativeId == nativeId.ApplicationSpecifiedName)
                        select idMap;
                    // The row, if any, that already maps this publisher and native name, to any
                    // entity.
                    NativeIdMap inWayConflict = providingNativeIdConflicts.SingleOrDefault();

                    if (null != inWayConflict)
                    {
                        // The exact mapping already exists: the scope is completed before
                        // returning, so the early exit commits an empty transaction.
                        if (inWayConflict.EntityId == entityId)
                        {
                            // the mapping already exists, there is no need to add another record
                            transactionScope.Complete();
                            return;
                        }

                        // The native name currently points at another entity, so that mapping is
                        // removed to free the name.
                        nativeIdMapTable.DeleteOnSubmit(inWayConflict);
                    }

                    // Any other native name this publisher has for the target entity. Removing it
                    // keeps at most one name per entity per publisher. Example: P maps "A" to E1
                    // and now publishes "B" to E1; the first query finds nothing for "B", this one
                    // finds "A" to E1 and deletes it, and "B" to E1 is inserted.
                    var existingRowsForId =
                        from idMap in nativeIdMapTable
                        where (idMap.Publisher == nativeId.ApplicationIdentifier &&
                        idMap.EntityId == entityId)
                        select idMap;
                    // This row cannot be the one deleted above, since a first match pointing at
                    // entityId already returned early.
                    inWayConflict = existingRowsForId.SingleOrDefault();
                    if (null != inWayConflict)
                    {
                        nativeIdMapTable.DeleteOnSubmit(inWayConflict);
                    }

                    // delete all conflicting mappings
                    try
                    {
                        // Deletes are flushed in their own SubmitChanges so the old rows are gone
                        // before the new row is inserted within the same transaction.
                        context.SubmitChanges();
                    }
                    catch (SqlCeException qe)
                    {
                        throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                            "Unable to submit deletes to NativeIdMap while mapping {0} {1} to {2}",
                            nativeId.ApplicationIdentifier, nativeId.ApplicationSpecifiedName, entityId), qe);
                    }

                    // publish the new mapping
                    try
                    {
                        // The variable is reused for the new row; the old conflict rows are
                        // already flushed.
                        inWayConflict = new NativeIdMap();
                        inWayConflict.NativeId = nativeId.ApplicationSpecifiedName;
                        inWayConflict.Publisher = nativeId.ApplicationIdentifier;
                        inWayConflict.EntityId = entityId;

                        nativeIdMapTable.InsertOnSubmit(inWayConflict);
                        context.SubmitChanges();
                    }
                    catch (SqlCeException qe)
                    {
                        throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                            "Unable to submit changes to NativeIdMap to map {0} {1} to {2}",
                            nativeId.ApplicationIdentifier, nativeId.ApplicationSpecifiedName, entityId), qe);
                    }
                }
                // Reached only if both submits succeed; an exception skips it, so disposing the
                // scope rolls back the deletes too.
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.LookupNativeId(Guid, Guid)"/>
        /// </summary>
        public NativeIdentifier LookupNativeId(Guid entityId, Guid nativeApplicationId)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();
                // Result comes from NativeIdMap only; the entity itself need not exist or may be a
                // tombstone.
                var records =
                    from idMap in nativeIdMapTable
                    where (idMap.Publisher == nativeApplicationId &&
                    idMap.EntityId == entityId)
                    select new NativeIdentifier
                    {
                        ApplicationSpecifiedName = idMap.NativeId,
                        ApplicationIdentifier = idMap.Publisher
                    };
                // The default comes back when this publisher has no name for the entity; more than
                // one row throws.
                return records.SingleOrDefault<NativeIdentifier>();
            }
        }
        /// <summary>
        /// Determines the entity type of an external Entity object relies internal mapping
        /// not the attributes of the object.
        /// </summary>
        /// <param name="entity">the entity to be serialized</param>
        protected static Tuple<KnownEntityContract, byte[]> BinarySerializeDataContract(Entity entity)
        {
            // The contract id comes from the runtime type through DataContractTypeSignatures, so a
            // subclass is stored under its own contract and not its declared parameter type.
            Type serializeType = entity.GetType();
            KnownEntityContract knownContract = DataContractTypeSignatures.MapTypeToKnownContract(serializeType);

            // common settings (e.g. KnownTypes collection) could be cached as well to avoid generating the
            // same intermediate structures over and over
            DataContractSerializer serializer = new DataContractSerializer(serializeType);

            using (MemoryStream serialized = new MemoryStream())
            {
                // Output uses the .NET binary XML encoding, which BinaryDeserializeDataContract
                // reads with the matching binary reader.
                using (XmlDictionaryWriter bodyWriter = XmlDictionaryWriter.CreateBinaryWriter(serialized))
                {
                    serializer.WriteObject(bodyWriter, entity);
                }

                // The writer is disposed first so its buffered output reaches the stream;
                // MemoryStream.ToArray still works even if disposing the writer closed the stream.
                return new Tuple<KnownEntityContract, byte[]>(knownContract, serialized.ToArray());
            }
        }

        /// <summary>
        /// Turns a blob back into an Entity instance
        /// </summary>
        /// <param name="knownContract">the contract name literal associated with this entity</param>
        /// <param name="bodyBlob">the blob as read back from the database</param>
        /// <returns>an Entity instance of the appropriate type given the contract name(null if the contract name is not valid)</returns>
        protected static Entity BinaryDeserializeDataContract(KnownEntityContract knownContract, byte[] bodyBlob)
        {
            Entity recorded;
            // The stored contract id decides the CLR type. A null type makes this method return
            // null, which the lookup methods pass on as "no entity".
            Type serializationType = DataContractTypeSignatures.MapKnownContractToType(knownContract);
            if (null != serializationType)
            {
                DataContractSerializer serializer = new DataContractSerializer(serializationType);
                // Max quotas remove the reader's size limits, so blobs of any length written here
                // can be read back.
                using (XmlDictionaryReader bodyReader = XmlDictionaryReader.CreateBinaryReader(bodyBlob, XmlDictionaryReaderQuotas.Max))
                {
                    // Passing false skips the check that the root element name matches the
                    // contract, so only the chosen type drives deserialization. A result that is
                    // not an Entity fails the cast.
                    recorded = (Entity)serializer.ReadObject(bodyReader, false);
                }
            }
            else
            {
                return null;
            }

            return recorded;
        }

        /// <summary>
        /// Atomically advances the current sequence stored in the PropertiesInteger table.
        /// </summary>
        /// <returns>the new value of the current sequence</returns>
        protected long IncrementSequence()
        {
            // Same isolation level as the callers' scopes; a nested Required scope with a
            // different one would throw when joining their transaction.
            TransactionOptions transactionOptions = new TransactionOptions()
            {
                IsolationLevel = IsolationLevel.RepeatableRead,
                Timeout = TimeSpan.Zero
            };
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                using (DataContext context = new DataContext(ThreadSpecificConnection))
                {
                    // The increment is done in SQL so the read-modify-write happens inside the
                    // database under this transaction. If the row is missing, no row is updated
                    // and ReadSequence below throws InvalidDataException, so nothing is committed.
                    context.ExecuteCommand("update [PropertiesInteger] set [Value] = [Value] + 1 where [Tag] = 'current sequence';");
                    // Read back on the same connection inside the same transaction. Example: a
                    // stored 41 becomes 42 and 42 is returned as the stamp for the caller's write.
                    long newSequence = ReadSequence();

                    transactionScope.Complete();

                    return newSequence;
                }
            }
        }

        /// <summary>
        /// Reads the current sequence from the PropertiesInteger table.
        /// </summary>
        /// <returns>the current sequence</returns>
        protected long ReadSequence()
        {
            try
            {
                // Single throws InvalidOperationException when the row is missing or duplicated;
                // that is reported as corrupt data instead.
                return ReadIntegerProperty("current sequence");
            }
            catch (InvalidOperationException oe)
            {
                throw new InvalidDataException("current sequence property is missing from the PropertiesInteger table", oe);
            }
        }

        /// <summary>
        /// Adds the entityId of the aggregate that an observer received as EntityIdentifier objects in
        /// its Aggregate collection to the directed graph.
        /// </summary>
        /// <param name="observer">the entityId of the aggregate for which per client Entity ID was received</param>
        /// <param name="observed">list of entity Guids.</param>
        public void AddObservedEntities(Guid observer, IList<Guid> observed)
        {
            // One prepared, parameterized statement is reused for every target, changing only the
            // parameter values.
            const String commandText = "INSERT INTO [EntityDirectedGraph] ([SourceId], [TargetId]) VALUES (@source, @target)";
            using (SqlCeCommand insertCommand = new SqlCeCommand(commandText, ThreadSpecificConnection))
            {
                insertCommand.Parameters.Add("@source", System.Data.SqlDbType.UniqueIdentifier);
                insertCommand.Parameters.Add("@target", System.Data.SqlDbType.UniqueIdentifier);
                insertCommand.Prepare();

                try
                {
                    // No transaction is opened here, so without an ambient one a failure part-way
                    // leaves the earlier edges stored. Existing edges are not checked, and an
                    // empty list inserts nothing.
                    foreach (Guid entityGuid in observed)
                    {
                        // The source value is constant but set on each pass together with the
                        // target.
                        insertCommand.Parameters["@source"].Value = observer;
                        insertCommand.Parameters["@target"].Value = entityGuid;
                        insertCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlCeException ce)
                {
                    throw new InvalidOperationException("Error recording observed entities", ce);
                }
            }
        }

        /// <summary>
        /// Remove all out edges for an entity from the directed graph.
        /// </summary>
        /// <param name="observer">the entityId of the aggregate for which per client Entity ID was received</param>
        public void ClearObserved(Guid observer)
        {
            // Removes every outgoing edge of the observer in one statement. SqlCeException is not
            // wrapped here, unlike in AddObservedEntities.
            const String commandText = "delete from [EntityDirectedGraph] where @observer = [SourceId]";
            using (SqlCeCommand deleteCommand = new SqlCeCommand(commandText, ThreadSpecificConnection))
            {
                deleteCommand.Parameters.Add("@observer", System.Data.SqlDbType.UniqueIdentifier);
                deleteCommand.Prepare();

                deleteCommand.Parameters["@observer"].Value = observer;
                deleteCommand.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns a list of GUIDs representing the current value of the aggregate for
        /// an aggregate client key.
        /// </summary>
        /// <param name="observer">the entityId of the aggregate for which per client Entity ID was received</param>
        /// <param name="skip">number of observations to skip in the ordered list of observed entities</param>
        /// <param name="take">maximum number of items to return</param>
        /// <returns>a list of observed enity ids</returns>
        public IList<Guid> GetObservedEntities(Guid observer, int skip, int take)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<EntityGraphEdge> graphEdgeTable = context.GetTable<EntityGraphEdge>();
                // Ordering by the synthetic key gives a repeatable order to page through.
                var records =
                    from edge in graphEdgeTable
                    where (edge.SourceId == observer)
                    orderby edge.SyntheticKey
                    select edge;

                // Skip and Take run in the query. Example: skip 20, take 10 returns the 21st
                // through 30th targets, or fewer near the end.
                return records.Skip(skip).Take(take).Select(edge => edge.TargetId).ToList<Guid>();
            }
        }
        /// <summary>
        /// <see cref="IProjectStorage.LookupEntityId(NativeIdentifier)"/>
        /// </summary>
        public Guid LookupEntityId(NativeIdentifier nativeEntityId)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<NativeIdMap> nativeIdMapTable = context.GetTable<NativeIdMap>();
                // Both parts of the native id must match, since the same name can exist under
                // different publishers.
                var records =
                    from idMap in nativeIdMapTable
                    where (idMap.Publisher == nativeEntityId.ApplicationIdentifier &&
                    idMap.NativeId == nativeEntityId.ApplicationSpecifiedName)
                    select idMap.EntityId;
                // Guid.Empty means unmapped; several callers test for it. Two matching rows make
                // SingleOrDefault throw.
                return records.SingleOrDefault<Guid>();
            }
        }

        /// <summary>
        /// <see cref="IProjectStorage.RetrieveApplicationMappingPage(Guid, Int32, Int32)"/>
        /// </summary>
        public IList<IdMappingTuple> RetrieveApplicationMappingPage(Guid nativeApplicationId, Int32 skip, Int32 take)
        {
            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<NativeIdMap> idMapTable = context.GetTable<NativeIdMap>();
                // Only this publisher's rows are paged, and the filter is applied before Skip and
                // Take.
                var pageOfIdMaps = idMapTable.Where(idMap => idMap.Publisher == nativeApplicationId).Skip(skip).Take(take);

                var results =
                    from idMap in pageOfIdMaps
                    select new IdMappingTuple
                    {
                        EntityId = idMap.EntityId,
                        NativeId = new NativeIdentifier() { ApplicationIdentifier = idMap.Publisher, ApplicationSpecifiedName = idMap.NativeId }
                    };

                return results.ToList();
            }
        }

        /// <summary>
        /// Adds the native ids of the aggregate that an observer received as NativeIdentifier objects in
        /// its Aggregate collection to the directed graph.
        /// </summary>
        /// <param name="observer">the native id of the aggregated observer is aggregating for</param>
        /// <param name="observed">the native ids of entities aggregated into observer's aggregate</param>
        /// <returns>the subset of observed for which no Entity id was assigned</returns>
        public IList<NativeIdentifier> AddObservedMapped(NativeIdentifier observer, IList<NativeIdentifier> observed)
        {
            // Guid.Empty is rejected up front; with it the mapping lookup could not identify a
            // publisher.
            if (observer.ApplicationIdentifier == Guid.Empty)
            {
                throw new ArgumentException("Guid.Empty is not an allowed ApplicationIdentifier", "observer");
            }
            // The observer must already be mapped, since edges are stored between entity GUIDs,
            // not native ids.
            Guid sourceId = LookupEntityId(observer);
            if (Guid.Empty == sourceId)
            {
                throw new ArgumentOutOfRangeException("observer", observer, "Not mapped to an entity id");
            }

            IList<NativeIdentifier> missingInventory = new List<NativeIdentifier>();
            IList<Guid> observedEntities = new List<Guid>();
            // Each observed id is resolved with its own query. Unmapped ones are collected instead
            // of failing the call. Example: a, b and c with only b unmapped adds edges to a and c
            // and returns [b].
            foreach (NativeIdentifier receivedObservation in observed)
            {
                Guid targetId = LookupEntityId(receivedObservation);
                if (Guid.Empty != targetId)
                {
                    observedEntities.Add(targetId);
                }
                else
                {
                    missingInventory.Add(receivedObservation);
                }
            }
            // Existing edges are not cleared first; callers that replace an aggregate need
            // ClearObserved beforehand.
            AddObservedEntities(sourceId, observedEntities);

            return missingInventory;
        }

        /// <summary>
        /// Returns a list of NativeIdentifiers representing the current value of the aggregate for
        /// an aggregate client key.
        /// </summary>
        /// <param name="observer">observer native id</param>
        /// <param name="skip">number of observations to skip in the ordered list of observed entities</param>
        /// <param name="take">maximum number of items to return</param>
        /// <param name="applicationIdentifier">specify this application identifier should be preserved in the results</param>
        /// <returns>a list of native identifier of entities observed by the identified observer</returns>
        /// <exception cref="ArgumentException">if the native observer id doesn't define the application id field in the native id structure</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the native entity id is not mapped to an entity id</exception>
        public IList<IdMappingTuple> GetObservedMapped(NativeIdentifier observer, Int32 skip, Int32 take, Guid applicationIdentifier)
        {
            // Same observer validation as AddObservedMapped, with the same exceptions.
            if (observer.ApplicationIdentifier == Guid.Empty)
            {
                throw new ArgumentException("Guid.Empty is not an allowed ApplicationIdentifier", "observer");
            }
            Guid sourceEntityId = LookupEntityId(observer);
            if (Guid.Empty == sourceEntityId)
            {
                throw new ArgumentOutOfRangeException("observer", observer, "Not mapped to an entity id");
            }

            using (DataContext context = new DataContext(ThreadSpecificConnection))
            {
                Table<EntityGraphEdge> graphEdgeTable = context.GetTable<EntityGraphEdge>();
                // Unlike GetObservedEntities, no ordering is applied before Skip and Take.
                var pageOfEdges = graphEdgeTable.Where(edge => edge.SourceId == sourceEntityId).Skip(skip).Take(take);

                var results =
                    from edge in pageOfEdges
                    select new IdMappingTuple
                    {
                        EntityId = edge.TargetId,
                        NativeId = LookupNativeId(edge.TargetId, applicationIdentifier)
                    };

                return results.ToList();
            }
        }
    }
}
