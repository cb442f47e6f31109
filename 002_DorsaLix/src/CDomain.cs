/*
 * Holds the MongoDB model of a domain, stored in the Admin database. CompanyGuid links the domain
 * to its company, and CDbCmd.ChooseDomain filters domains by that field.
 */
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CDomain
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember(EmitDefaultValue = false)]
        public string Guid { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CompanyGuid { get; set; }
    }
}
