/*
 * Company record keyed by a generated Guid, holding a name, a TwsServer string, the guid of its
 * container and a creation time.
 */
using System;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using TWS_Constants;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CCompany
    {
        [BsonId(IdGenerator=typeof(CGuidGenerator))]
        [DataMember(EmitDefaultValue = false)]
        public string Guid { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string TwsServer { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ContainerGuid { get; set; }
        /// <summary>
        /// The type is not nullable, so an unset value is DateTime.MinValue, which EmitDefaultValue
        /// false then drops from data-contract output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime CreateOn { get; set; }
    }
}
