/*
 * Entity for a point whose location is a coordinate tagged with its system; only Name is optional.
 */
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public class Point : Entity
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember(IsRequired = true)]
        public SystemAndCoordinate Location { get; set; }
    }
}
