/*
 * Describes an administrator role as a set of per-area permission records, where each CRole holds
 * create, read, update, delete and visible flags for one ERole. SetHierarchy folds those flags
 * into one integer score stored in Hierarchy, so it must be rerun after Roles or any flag changes
 * or the stored score goes stale. Get looks up the record for one area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CAdminRole
	{
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string DomainGuid { get; set; }
        [DataMember]
        public ERoleType Type { get; set; }
        [DataMember]
        public EInstallType InstallType { get; set; }
        [DataMember]
        public int Hierarchy { get; set; }
        [DataMember]
        public bool IsSuperUser { get; set; }


        [DataMember]
        public List<CRole> Roles { get; set; }

        /// <summary>
        /// Roles must be non-null. For each CRole it counts the public bool properties that are
        /// true and weights that count by the numeric value of the role's Id. For example, a role
        /// whose Id converts to 3, after Set(true, true, false, false), has Read, Create and
        /// Visible true and adds 9.
        /// </summary>
        public void SetHierarchy()
        {
            int newHierachy = 0;
            foreach (CRole role in Roles)
            {
                int powRole = role.GetType().GetProperties().Count(u => u.GetValue(role) is bool && (bool)u.GetValue(role));
                newHierachy += powRole * (int)role.Id;
            }
            Hierarchy = newHierachy;
        }
        public CRole Get(ERole role)
        {
            // Returns the first matching record, or null when no entry has that Id.
            return Roles.FirstOrDefault(u => u.Id == role);
        }
	}
    public class CRole
    {
        [DataMember]
        public ERole Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool Read { get; set; }
        [DataMember]
        public bool Create { get; set; }
        [DataMember]
        public bool Update { get; set; }
        [DataMember]
        public bool Delete { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        public void SetAll(bool value)
        {
            Read = value;
            Create = value;
            Update = value;
            Delete = value;
            Visible = value;
        }
        public void Set(bool create, bool read, bool update, bool delete)
        {
            Read = read;
            Create = create;
            Update = update;
            Delete = delete;
            // Any granted right makes the area visible, so Visible is never set on its own here.
            Visible = create || read || update || delete;
        }
    }
}
