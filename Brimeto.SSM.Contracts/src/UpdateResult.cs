/*
 * One entry of the update log that the GetUpdates operations return, giving its sequence number,
 * entity, publisher, action and entity signature.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public struct UpdateResult
    {
        [DataMember(IsRequired = true)]
        public Int64 Sequence { get; set; }

        [DataMember(IsRequired=true)]
        public Guid EntityId { get; set; }

        [DataMember(IsRequired=true)]
        public Guid Publisher { get; set; }

        [DataMember(IsRequired=true)]
        public UpdateAction UpdateAction { get; set; }

        [DataMember(IsRequired = true)]
        public String EntitySignature {get; set;}


        /// <summary>
        /// This is the only member that is not required, so an entry may arrive without a native
        /// identifier.
        /// </summary>
        [DataMember]
        public NativeIdentifier CorrespondingNativeId { get; set; }
    }
}
