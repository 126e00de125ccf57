using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    /// <summary>
    /// used by StaionSetup referenced an IStationSetup in StationSetupInterface.h
    /// </summary>
    [DataContract]
    public class Orientation
    {
        /// <summary>
        /// Three rotation angles of the instrument; their units and rotation order are not fixed by
        /// this contract.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Double Pitch { get; set; }

        [DataMember(IsRequired = true)]
        public Double Yaw { get; set; }

        [DataMember(IsRequired = true)]
        public Double Roll { get; set; }
    }
}
