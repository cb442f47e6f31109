/*
 * Container record that groups companies through their guids in CompaniesGuid, alongside a name
 * and a creation time. CCompany.ContainerGuid points back the other way as a separate field, so
 * both sides must be updated together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using TWS_Constants;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CContainer
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember(EmitDefaultValue = false)]
        public string Guid { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public List<string> CompaniesGuid { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime CreateOn { get; set; }
    }
}
