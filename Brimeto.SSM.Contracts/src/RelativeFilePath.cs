/*
 * Entity that carries only a file path string, which must be present when deserialized.
 */
using System.Runtime.Serialization;

namespace Brimeto.SSM.Contracts
{
    [DataContract]
    public class RelativeFilePath : Entity
    {
        /// <summary>
        /// path to file
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Path { get; set; }
    }
}
