/*
 * Station entity that references a point by Guid and records an instrument height; both members
 * are required.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public class Station : Entity
    {
        [DataMember(IsRequired = true)]
        public Guid PointId { get; set; }

        [DataMember(IsRequired = true)]
        public double InstrumentHeight { get; set; }
    }
}
