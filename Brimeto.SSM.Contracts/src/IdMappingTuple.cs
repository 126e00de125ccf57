/*
 * Serializable value that pairs a native identifier with an entity Guid, with value equality over
 * both fields so tuples compare and hash consistently.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public struct IdMappingTuple
    {
        [DataMember(IsRequired = true)]
        public NativeIdentifier NativeId { get; set; }

        [DataMember(IsRequired = true)]
        public Guid EntityId { get; set; }

        public override bool Equals(object rhs)
        {
            if (rhs == null)
            {
                return false;
            }

            // Only an exact IdMappingTuple can match, so a boxed value of any other type,
            // including NativeIdentifier, gives false.
            if (rhs.GetType() != this.GetType())
            {
                return false;
            }

            IdMappingTuple c = (IdMappingTuple)rhs;

            return (this.EntityId == c.EntityId) && (this.NativeId == c.NativeId);
        }

        public override int GetHashCode()
        {
            // XORs both hashes, so equal tuples always hash equally, since NativeIdentifier hashes
            // the same fields it compares.
            return this.EntityId.GetHashCode() ^ this.NativeId.GetHashCode();
        }

        /// <summary>
        /// Boxes the operands and defers to Equals, so == and != always agree with it.
        /// </summary>
        public static bool operator==(IdMappingTuple lhs, IdMappingTuple rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(IdMappingTuple lhs, IdMappingTuple rhs)
        {
            return !lhs.Equals(rhs);
        }

    }
}
