using System.Data.Linq.Mapping;

namespace Brimeto.SSM.Persistence.LinqOM
{
    /// <summary>
    /// Maps from the PropertiesInteger in the storage schema to the Linq Object Model
    /// </summary>
    [Table(Name = "PropertiesInteger")]
    internal class PropertiesInteger
    {
        /// <summary>
        /// Tag identifies the name of the property
        /// </summary>
        [Column(DbType = "NVarChar(50) NOT NULL", IsPrimaryKey = true)]
        public string Tag;

        /// <summary>
        /// Value represents a long integer value
        /// </summary>
        [Column]
        public long Value;
    }
}
