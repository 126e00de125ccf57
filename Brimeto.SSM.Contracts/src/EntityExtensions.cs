using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    /// <summary>
    /// 2-Tuple, in C++, vector2d is the type
    /// </summary>
    [DataContract]
    public class Tuple2D
    {
        /// <summary>
        /// Plain X and Y pair; its units depend on where it is used, such as image coordinates for
        /// OpticalCenter.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Double X { get; set; }

        [DataMember(IsRequired = true)]
        public Double Y { get; set; }
    }

    /// <summary>
    /// 3-Tuple, in C++, vector3d is the type
    /// </summary>
    [DataContract]
    public class Tuple3D
    {
        /// <summary>
        /// Plain X, Y and Z triple; its meaning comes from the coordinate system named beside it in
        /// SystemAndCoordinate.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Double X { get; set; }

        [DataMember(IsRequired = true)]
        public Double Y { get; set; }

        [DataMember(IsRequired = true)]
        public Double Z { get; set; }
    }
}
