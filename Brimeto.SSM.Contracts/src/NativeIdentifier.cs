using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    /// <summary>
    /// An abstract identifier for any object. The key here is that once registered an identifier is immutable.
    /// The identifier to object is not, however, one to one.
    /// 
    /// I.e., The single object can have or many names. Whereas, the single identifier always refers to one entitiy.
    /// Naming an entity Bob or naming an entity Alice does not create the object a different object. But naming an
    /// object Bob and later calling it Chuck is not possible under this system.
    /// 
    /// Example: An application identified by the Guid 123E4567-E89B-12D3-A456-426655440000 creates a point
    /// that it identifies by profile number 10, on station 11. The same application can refer to a different
    /// point, station 11, profile number 10 and the true identity is revised. However, application scope identifiers
    /// never alias one another; so insertion of the above point followed by deletion of the point with identity
    /// 10, on station, 11 means that there is no point 10 on station 11 in the system. Even if another application 
    /// attempted to reference the deleted point that point can never be resurrected.
    /// 
    /// Example: An application identified by the Guid 123E4567-E89B-12D3-A456-426655440000 creates an entity named
    /// Alice an another named Bob. The it receives a request to change the name of Alice to Bob and to change the name
    /// of Bob to Alice. It deletes both objects from the published store informs other applications of the change in
    /// names and the removal of these objects. It then reinserts the two objects back into the store with their internally
    /// known aliases changed. Thus, the object with name Alice with index 1234567, changes it name to Bob, and publishes
    /// that Bob has been inserted with identity 1234567. Meanwhile, the object Bob with identifier 7654321 changes its name
    /// to Alice and publishes that it has inserted Alice with identity 7654321. If later this application must be taken down,
    /// and later restarted. If it preserves a history of which entity had which identifier it will be able to return to its
    /// operational state even though swapping of these identifiers could not otherwise be ordered.
    /// 
    /// Note: The above is not a naming service. This service does not track name changes (nor does it forbid if they are not
    /// verified at other layers). An applications intent when recording entities is the only way to determine object identity.
    /// </summary>
    [DataContract]
    public struct NativeIdentifier
    {
        /// <summary>
        /// Scopes the name, so two applications may use the same name for unrelated entities.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid ApplicationIdentifier { get; set; }

        /// <summary>
        /// Free text chosen by the application; it may be null, and GetHashCode allows for that.
        /// </summary>
        [DataMember(IsRequired = true)]
        public String ApplicationSpecifiedName { get; set; }

        /// <summary>
        /// Only a boxed NativeIdentifier can compare equal; null or another type is always false.
        /// </summary>
        public override bool Equals(object rhs)
        {
            if (rhs == null)
            {
                return false;
            }

            if (rhs.GetType() != this.GetType())
            {
                return false;
            }

            NativeIdentifier c = (NativeIdentifier)rhs;

            // Uses ordinal string equality, so names differing only in case or whitespace are
            // different identifiers, and two null names are equal.
            return (this.ApplicationIdentifier == c.ApplicationIdentifier) && (this.ApplicationSpecifiedName == c.ApplicationSpecifiedName);
        }

        public override int GetHashCode()
        {
            // Starts from the application id so a null name still hashes consistently with Equals.
            int hash = this.ApplicationIdentifier.GetHashCode();

            // Skipping a null name keeps GetHashCode from throwing on a default struct, where the
            // name is null.
            if (this.ApplicationSpecifiedName != null)
            {
                hash = hash ^ this.ApplicationSpecifiedName.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Struct operators call Equals so == and != agree with dictionary lookups.
        /// </summary>
        public static bool operator==(NativeIdentifier lhs, NativeIdentifier rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator!=(NativeIdentifier lhs, NativeIdentifier rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
