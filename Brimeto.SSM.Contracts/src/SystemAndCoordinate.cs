/*
 * Pairs a coordinate-system name with an X, Y, Z tuple, so each position carries the system it is
 * expressed in.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public class SystemAndCoordinate
    {
        [DataMember(IsRequired = true)]
        public String System { get; set; }

        [DataMember(IsRequired = true)]
        public Tuple3D Coordinates { get; set; }
    }
}
