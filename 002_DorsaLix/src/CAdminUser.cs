/*
 * Administrator account stored as a BSON document keyed by Guid, with identity, contact details,
 * an enabled flag, an install type and a link to a role through RoleGuid and RoleName. The lists
 * of container and company guids are stored only when non-null. The CMiniData lists and the
 * CAdminRole object are never written to or read from MongoDB, so they must be filled in after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CAdminUser
	{
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember(EmitDefaultValue = false)]
        public string Guid { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Username { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Password { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Email { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Firstname { get; set; }
        [DataMember(EmitDefaultValue = false)]
		public string Lastname { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Company { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Starts true; because EmitDefaultValue is false, a disabled user's false is left out of
        /// data-contract output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsEnabled { get; set; } = true;
        [DataMember(EmitDefaultValue = false)]
        public EInstallType InstallType { get; set; } = EInstallType.None;
        [DataMember(EmitDefaultValue = false)]
        public string RoleGuid { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string RoleName { get; set; }
        /// <summary>
        /// Unlike its neighbours it has no DataMember attribute.
        /// </summary>
        [Obsolete("Not use in v5 => Use Role.IsSuperUser")]
        public bool IsSuperUser { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime? CreateOn { get; set; }
        // Authorization

        [BsonIgnoreIfNull()]
        public List<string> ContainersGuids { get; set; }
        [BsonIgnoreIfNull()]
        public List<string> CompaniesGuids { get; set; }

        // Ignore
        [BsonIgnore()]
        public List<CMiniData> CompaniesList { get; set; }
        [BsonIgnore()]
        public List<CMiniData> ContainersList { get; set; }
        [BsonIgnore()]
        public CAdminRole Role { get; set; }
    }
} 
