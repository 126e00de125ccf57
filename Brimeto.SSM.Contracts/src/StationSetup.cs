/*
 * Setup entity that links a station, by Guid, to a pitch, yaw and roll orientation; both members
 * are required.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public class StationSetup : Entity
    {
        [DataMember(IsRequired = true)]
        public Guid StationId { get; set; }

        [DataMember(IsRequired = true)]
        public Orientation Orientation { get; set; }
    }
}
