/*
 * Base data contract for the published entities, carrying a required EntityId; the known-type list
 * lets Point, Image, Station, StationSetup and RelativeFilePath travel wherever an Entity is
 * declared.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    [KnownType(typeof(Point))]
    [KnownType(typeof(Image))]
    [KnownType(typeof(Station))]
    [KnownType(typeof(StationSetup))]
    [KnownType(typeof(RelativeFilePath))]
    public class Entity : IExtensibleDataObject
    {
        [DataMember(IsRequired = true)]
        public Guid EntityId { get; set; }

        /// <summary>
        /// Explicit implementation keeps data members that this contract does not define, so they
        /// survive a round trip through serialization.
        /// </summary>
        System.Runtime.Serialization.ExtensionDataObject IExtensibleDataObject.ExtensionData
        {
            get;
            set;
        }
    }
}
