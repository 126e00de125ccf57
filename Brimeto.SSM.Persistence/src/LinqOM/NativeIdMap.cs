using System;
using System.Data.Linq.Mapping;

namespace Brimeto.SSM.Persistence.LinqOM
{
    /// <summary>
    /// A LINQ map from the NativeIdMap table to a class
    /// </summary>
    [Table(Name = "NativeIdMap")]
    internal class NativeIdMap
    {
        /// <summary>
        /// A 128 bit guid that identifes who is creating this entity
        /// </summary>
        [Column(DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
        public Guid Publisher;

        /// <summary>
        /// A 128 bit guid that uniquely idntifies an entities inside of a file
        /// </summary>
        [Column(DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
        public Guid EntityId;

        /// <summary>
        /// A string that uniquely identfies an entities in a file
        /// </summary>
        [Column(DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public String NativeId;

    }
}
