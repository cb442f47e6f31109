/*
 * Session record whose Token is its BSON id; because the class has no Guid property,
 * CGuidGenerator finds nothing to reuse and gives each empty Token a fresh lowercase Guid, with
 * the admin user embedded.
 */
using System;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CAdminSession
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember(EmitDefaultValue = false)]
		public string Token { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public CAdminUser AdminUser { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime Start { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime LastActivity { get; set; }
    }
}
