using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Persistence
{
    /// <summary>
    /// A static class that provides translations from the base DataContract objects that represent the persisted state
    /// of the concrete model classes
    /// </summary>
    /// <remarks>
    /// When serializing a base Spatial Stakeout object to the underlying data store, it is necessary to serialize
    /// the KnownEntityContract which represents the type of the concrete class inheriting from the base class.  In this
    /// way, the data store knows how to convert the underlying stream back to the original instance.
    /// When serializing external types, a type reference (using the fully qualified type name via a calls to
    /// <see cref="System.Type.FullName"/>  property) is serialized instead and resolved during deserialization.  This
    /// policy allows for more extensibility, allowing user defined classes to be extend the original set of data
    /// contracts.
    /// For the boot-strapping objects, the policy is to create an explicit enumeration of the permissible types
    /// since these are known beforehand.
    /// </remarks>
    internal static class DataContractTypeSignatures
    {
        /// <summary>
        /// Dictionary map provides the mapping from the enum KnowEntityContract enum to a string data contract
        /// signature
        /// </summary>
        private static Dictionary<KnownEntityContract, string> s_knownContractMap;
        /// <summary>
        /// Dictionary map provides the mapping from data contract signature to the equivalent KnownEntityContract
        /// enum member
        /// </summary>
        private static Dictionary<string, KnownEntityContract> s_knownSignatureMap;
        /// <summary>
        /// Dictionary map provides the mapping from a <see cref="Type.TypeHandle"/> to a value of the
        /// KnownEntityContract enumeration.  Since we are comparing pointers, use the <see cref="Int64"/> key
        /// </summary>
        private static Dictionary<long, KnownEntityContract> s_knownTypeMap;

        static DataContractTypeSignatures()
        {
            // The enum length is only a capacity hint; every member must still have a case in
            // MapKnownContractToType, or the static constructor throws and the whole class becomes
            // unusable for the life of the process.
            int knlength = Enum.GetValues(typeof(KnownEntityContract)).Length;
            s_knownContractMap = new Dictionary<KnownEntityContract, string>(knlength);
            s_knownSignatureMap = new Dictionary<string, KnownEntityContract>(knlength);
            s_knownTypeMap = new Dictionary<long, KnownEntityContract>(knlength);

            // Loop over all enum members of known entity contract
            foreach (KnownEntityContract kec in Enum.GetValues(typeof(KnownEntityContract)))
            {
                Type type = MapKnownContractToType(kec);
                // Two contract types that yield the same signature would silently overwrite each
                // other in the signature map, so a reload would return the later enum member for
                // both.
                string signature = MapTypeToSignature(type);

                // add to the contract to signature map
                s_knownContractMap[kec] = signature;

                // add to the map from the signature to the known contract value
                s_knownSignatureMap[signature] = kec;

                // add to the map from the type signature (via it's TypeHandle) to the KnownEntityContract enum
                // TypeHandle.Value is a runtime pointer, so this key holds only within the current
                // process and must never be written to the store; the persisted form is the
                // signature string.
                s_knownTypeMap[type.TypeHandle.Value.ToInt64()] = kec;
            }
        }

        /// <summary>
        /// Map a well known entity contract id to a concrete type
        /// </summary>
        /// <param name="contractId">A member of the enum KnownEntityContract</param>
        /// <returns>A sytem type</returns>
        public static Type MapKnownContractToType(KnownEntityContract contractId)
        {
            switch (contractId)
            {
                case KnownEntityContract.Point:
                    return typeof(Contracts.Point);
                case KnownEntityContract.Station:
                    return typeof(Contracts.Station);
                case KnownEntityContract.StationSetup:
                    return typeof(Contracts.StationSetup);
                case KnownEntityContract.RelativeFilePath:
                    return typeof(Contracts.RelativeFilePath);
                case KnownEntityContract.TombStone:
                    return typeof(TombStoneEntity);
                case KnownEntityContract.Image:
                    return typeof(Contracts.Image);
                default:
                    // Reached for any enum member without a case here, including a newly added
                    // one, which then fails inside the static constructor.
                    throw new ArgumentOutOfRangeException("contractId", contractId,
                                                          "Value is not a member of the enum");
            }
        }

        /// <summary>
        /// Map a well-known entity contract to a string signature
        /// </summary>
        /// <param name="contractId">A member of the enum KnownEntityContract</param>
        /// <returns>A string data contract signature</returns>
        public static string MapKnownContractToSignature(KnownEntityContract contractId)
        {
            return s_knownContractMap[contractId];
        }

        /// <summary>
        /// Map a data contract signature to one of the known boot-store entity objects
        /// </summary>
        /// <param name="signature">A data contract signature string</param>
        /// <returns>A value from the enum KnownEntityContract</returns>
        public static KnownEntityContract MapSignatureToKnownContract(string signature)
        {
            // An unknown signature throws KeyNotFoundException rather than returning a default
            // member.
            return s_knownSignatureMap[signature];
        }

        /// <summary>
        /// Performs a reverse mapping from a system type to one of the members of the enum KnownEntityContract
        /// </summary>
        /// <param name="type">A system type</param>
        /// <returns>A member of the enum KnownEntityContract</returns>
        public static KnownEntityContract MapTypeToKnownContract(Type type)
        {
            // Only the exact types returned by MapKnownContractToType are keys here; a subclass or
            // any other type throws KeyNotFoundException.
            return s_knownTypeMap[type.TypeHandle.Value.ToInt64()];
        }

        /// <summary>
        /// Provides a data contract signature for a sytem type based on
        /// <see cref="DataContractAttribute"/> on the the class definition
        /// </summary>
        /// <remarks>
        /// The policy defines a sett of rules that are applied when creating
        /// a type signature
        /// If the type is marked as serializable through a call to the
        /// <see cref="DataContractAttribute"/> and the namespace and member properties
        /// of the attribute are not null, then the signature is the fully qualified type 
        /// signature. Namespace and member properties can be set using the
        /// DataContractAttribute constructor
        /// If the namespace is null, but the <see cref="DataContractAttribute.Name"/>
        /// property is not, then the result is the <see cref="DataContractAttribute.Name"/>
        /// property of the attribute
        /// If the type is not decorated with the DataContractAttribute, then use
        /// the fully qualified signature.  This signature is obtained by calling
        /// the FullName property on the system type.
        /// </remarks>
        /// <param name="type">A system type sthat may be decorated
        /// with the <see cref="DataContractAttribute"/></param>
        /// <returns>The signature of the type</returns>
        public static string MapTypeToSignature(Type type)
        {
            string signature = null;

            // Get the data contract attribute if defined
            DataContractAttribute attr = Attribute.GetCustomAttribute(type, typeof(DataContractAttribute)) as DataContractAttribute;
            if (attr != null)
            {
                string ns = attr.Namespace;
                string name = attr.Name;
                // A null Name means the attribute gives no usable contract name, so the full type
                // name is used even when Namespace is set.
                if (name != null)
                {
                    // Only use the contract when both name and namespace are valid - otherwise 
                    // rever to the default full name signature
                    if (ns != null)
                    {
                        // For example, namespace "A.B" and name "Pt" give "A.B.Pt".  A namespace
                        // that is already a URI is still joined with a dot.
                        signature = ns + "." + name;
                    }
                    else
                    {
                        signature = name;
                    }
                }
            }

            // If the type is not decoroated with the DataContractAttribute, or
            // the name is null, then revert to the full typename
            if (signature == null)
            {
                // Changing a class's namespace or name changes this signature, so records saved
                // under the old signature can no longer be mapped back.
                signature = type.FullName;
            }

            return signature;
        }
    }
}
