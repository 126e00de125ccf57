using System;
using System.Data.Linq.Mapping;

namespace Brimeto.SSM.Persistence.LinqOM
{
    /// <summary>
    /// Maps from the EntityDirectedGraph in the storage schema to the Linq Object Model
    /// </summary>
    /// <remarks>
    /// Within the SQL CE store, we keep a table that defines the edges of the entity
    /// graph.  Since we are using LINQ to SQL (and not LINQ to Entities), it is not
    /// possible to define this many to many relationship between source and target
    /// edges in a single table.  Instead we create a "synthetic" entity, and use
    /// a separate table to contain only the edges of the directed graph.
    /// </remarks>
    [Table(Name = "EntityDirectedGraph")]
    internal class EntityGraphEdge
    {
        /// <summary>
        /// An increment synthetic key
        /// </summary>
        [Column(DbType = "Int NOT NULL", IsPrimaryKey = true, IsDbGenerated = true)]
        public int SyntheticKey;

        /// <summary>
        /// A 128 bit Guid that uniquely identifies the source node in the graph.
        /// </summary>
        [Column(DbType = "UniqueIdentifier NOT NULL")]
        public Guid SourceId;

        /// <summary>
        /// A 128 bit Guid that uniquely identifies the target node in the graph
        /// </summary>
        [Column(DbType = "UniqueIdentifier NOT NULL")]
        public Guid TargetId;
    }
}
